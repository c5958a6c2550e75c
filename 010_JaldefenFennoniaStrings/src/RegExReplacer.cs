/*
 * Applies a regular-expression replacement to the input string, replacing MatchPattern matches
 * with ReplacePattern. The compiled Regex in _regex is swapped only when a new pattern compiles,
 * and the last result in _res is re-sent as unchanged while input and settings stay the same.
 */
using System;
using Jaldefen.Fennonia.Core;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Strings
{
    [PortInfo("InString","The input string.")]
    [PortInfo("OutString", "The replaced string.")]
    public class RegExReplacer : Module
    {
		
#region Methods Of Module

		public RegExReplacer() 
		{
            AddInPort("InString", typeof(FennoniaString),true);
            AddOutPort("OutString", typeof(FennoniaString));
            // Field initializers run before this body, so _inPat already holds "(.*)"; with "$1"
            // each match is replaced by its own first group.
            _regex = new Regex(_inPat,RegexOptions.Compiled);
        }
        private FennoniaString _res = null;

        public override void Execute()
        {
            if (_res != null && IsAllDataSame() && IsAllUserSettingsSame())
            {
                SetOutput("OutString", _res, true);
            }
            else
            {
                string input = ((string)(FennoniaString)GetInput("InString"));
                _res = (FennoniaString)_regex.Replace(input, _outPat);
                SetOutput("OutString", _res, false);
            }
            
        }
#endregion

#region MatchPattern and ReplacePattern fields
        private string _inPat = "(.*)";
        public string MatchPattern
        {
            get { return _inPat; }
            set
            {
                CheckAssignRegex(value);
            }
        }
		
        private string _outPat = "$1";
        public string ReplacePattern
        {
            get { return _outPat; }
            set
            {
                _outPat = value;
            }
        }

#endregion

#region Rest
        /// <summary>
        /// An invalid pattern shows an error box and leaves both _regex and _inPat as they were, so
        /// the setter does not throw.
        /// </summary>
        private void CheckAssignRegex(string value)
        {
            try
            {
                Regex temp = new Regex(value, RegexOptions.Compiled);
                _regex = temp;
                _inPat = value;
            }
            catch (System.ArgumentException)
            { MessageBox.Show("The specified match pattern cannot be compiled!", Name, MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }


        private Regex _regex;
#endregion
    }
}
