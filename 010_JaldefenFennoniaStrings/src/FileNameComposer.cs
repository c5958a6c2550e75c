/*
 * Builds a file name from a Prefix string, an optional number and a Suffix string, optionally
 * padding the number with zeros to NumberLength digits. Setting either property raises
 * paramsChanged, which, like changed input data, makes Execute rebuild the name; otherwise the
 * cached output is re-sent flagged as unchanged.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Strings
{
    [PortInfo("Prefix","An FennoniaString port that determines the first part of the resulting filename.")]
    [PortInfo("Number","An FennoniaInt port that determines the number that will appear in the middle of the resulting filename.")]
    [PortInfo("Filename","An FennoniaString port that exposes the composed filename")]
    [PortInfo("Suffix","An FennoniaString port that determines the last part of the resulting filename.")]
	public class FileNameComposer : Module
	{

        private FennoniaString output;

#region Parameters

        /// <summary>
        /// Starts true so the first Execute always composes a name even if the inputs report no
        /// change.
        /// </summary>
        private bool paramsChanged = true;
        
        private bool addLeadingZeros = false;
        [System.ComponentModel.Description("Sets whether or not leading zeros should be added to the beginning of the number")]
        public bool AddLeadingZeros
        {
            get { return addLeadingZeros; }
            set { addLeadingZeros = value; paramsChanged = true; }
        }

        private int numberLength = 3;
        [System.ComponentModel.Description("Sets the total length of the number part of the filename. If AddLeadingZeros is set to true, then leading zeros will be added to each number so that the set length is matched, otherwise has no effect.")]
        public int NumberLength
        {
            get { return numberLength; }
            set { 
                // Rejects values below one before storing, so an invalid length leaves both the
                // previous value and paramsChanged untouched.
                if(value < 1)
            {
                throw new FennoniaException(this,"Number length must be greater or equal to one for the FileNameComposer module!");
            }
            numberLength = value; paramsChanged = true; }
        }
        #endregion

        public FileNameComposer()
        {
            AddInPort("Prefix", typeof(FennoniaString));
            AddInPort("Number", typeof(Integer),false);
            AddInPort("Suffix", typeof(FennoniaString));
            AddOutPort("Filename", typeof(FennoniaString));
        }

        public override void Execute()
        {
            if (paramsChanged || !IsAllDataSame())
            {
                FennoniaString prefix = (FennoniaString)GetInput("Prefix");
                FennoniaString suffix = (FennoniaString)GetInput("Suffix");
                bool num_conn = false; 
                Integer num = (Integer)0;
                // The Number port may be left unlinked; then no digits are written and the 0 in
                // num is never used.
                if (GetInPort("Number").Link != null)
                {
                    num = (Integer)GetInput("Number");
                    num_conn = true; 
                }
                string res = "";
            
                //first add prefix
                res += prefix.Value;

                //now if number is connected, compose the string representation of it
                string num_repr = ""; 
                if (num_conn) num_repr = num.Value.ToString();
                //add leading zeros if requested
                if (addLeadingZeros)
                {
                    int len = num_repr.Length;
                    string leadZeros = "";
                    // Pads up to numberLength characters: 7 with length 3 gives "007", while 1234
                    // gets no zeros and is not cut. With Number unlinked num_repr is empty, so the
                    // name gets numberLength zeros, e.g. "img" + "000" + ".png".
                    for (int i = 0; i < numberLength - len; i++)
                        leadZeros += "0";
                    res += leadZeros;
                }

                //add number representation
                res += num_repr;

                //add suffix
                res += suffix.Value;

                output = new FennoniaString(res);
                SetOutput("Filename", output, false);
                // Cleared only after the output is set, so the next Execute with the same data and
                // settings reuses output.
                paramsChanged = false;
            }
            else
                SetOutput("Filename", output, true);


        }
    }
}
