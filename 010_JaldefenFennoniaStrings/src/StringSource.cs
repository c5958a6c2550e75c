using System;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Strings
{
    [PortInfo("String", "Output FennoniaString.")]
    public class StringSource : Module
    {

#region String

        private string str;

        [System.ComponentModel.Description("String value that will appear as output. Should not contain the ]]> sequence as it cannot be exported to XML.")]
        public string Value
        {
            get
            {
                return str;
            }
            set
            {
                str = value;
                // Forces the next Execute to build a fresh FennoniaString instead of reporting the
                // cached output as unchanged.
                paramsChanged = true;
            }
        }


#endregion

#region Methods of Module

        /// <summary>
        /// Starts as true so the first Execute always publishes output.
        /// </summary>
        private bool paramsChanged = true;

        public StringSource()
		{
            AddOutPort("String", typeof(FennoniaString));
        }


        private FennoniaString output;
        
        public override void Execute()
        {
            // A new FennoniaString is only made when Value changed. Otherwise the same object is
            // re-sent and flagged as unchanged.
            if (paramsChanged)
            {
                output = new FennoniaString(str);
                SetOutput("String", output, false);
                paramsChanged = false;
            }
            else
                SetOutput("String", output, true);
        }

#endregion
       
    }
}
