/*
 * Value type for a texture coordinate: U and V plus the index of the texture to use. ReadData and
 * WriteData exchange it as XML text in the form "U V TextureID" with en-US number formatting, so
 * written values can be read back. CheckConsistence reports negative U or V as invalid.
 */
#region Using
using System;
using System.Xml;
using System.Globalization;
using Jaldefen.Fennonia.Core;
#endregion

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Class represents a texture coordinate (UV coordinate with index of texture to be used)
    /// </summary>
    public struct TextureCoord : IAttribute, IDataObject
    {
        public float U;
        public float V;
        public int TextureID;

        public TextureCoord(float u, float v, int TextureID)
        {
            this.U = u;
            this.V = v;
            this.TextureID = TextureID;
        }


        #region IAttribute Members

        /// <summary>
        /// Read data from xmlTextReader to the attribute.
        /// </summary>
        /// <param name="xmlTextReader">Opened XmlTextReader</param>
        public void ReadData(XmlTextReader xmlTextReader)
        {
            // A fixed en-US format keeps '.' as the decimal point regardless of the machine's
            // culture, for example "0.5 0.25 3".
            System.Globalization.NumberFormatInfo numberFormatInfo = new CultureInfo("en-US", false).NumberFormat;

            string str = xmlTextReader.ReadString().Trim();
            // Splitting on single spaces means the text needs exactly one space between fields.
            // Extra spaces create empty entries that the parsers reject, and fewer than three
            // fields fail on indexing.
            string[] rows = str.Split(' ');

            this.U = float.Parse(rows[0], numberFormatInfo);
            this.V = float.Parse(rows[1], numberFormatInfo);
            this.TextureID = int.Parse(rows[2]);
        }

        /// <summary>
        /// Write the attribute to xmlTextWriter.
        /// </summary>
        /// <param name="xmlTextWriter">Opened XmlTextWriter.</param>
        public void WriteData(XmlTextWriter xmlTextWriter)
        {
            System.Globalization.NumberFormatInfo numberFormatInfo = new CultureInfo("en-US", false).NumberFormat;

            // Produces the same space-separated layout that ReadData expects. TextureID is an
            // integer, so it is appended without a format.
            xmlTextWriter.WriteString(
                this.U.ToString(numberFormatInfo) + " "
                + this.V.ToString(numberFormatInfo) + " " + this.TextureID);
        }

        public IDataObject DeepCopy()
        {
            // Returns a new struct with the same three fields, boxed as IDataObject.
            return new TextureCoord(this.U, this.V, this.TextureID);
        }

        public bool CheckConsistence()
        {
            // Only U and V are checked. A negative TextureID still passes, and a failure is
            // printed to the console as well as returned as false.
            if (this.U < 0 || this.V < 0)
            {
                System.Console.WriteLine("Error! " + this.GetType().Name + ": index cannot be negative.");
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Gets string representation of the coordinate.
        /// </summary>
        /// <returns>A string containing all the data.</returns>
        public override string ToString()
        {
            return "TextureCoord: U = " + U + ", V = " + V + ", TextureID = " + TextureID;
        }

        #region IDataObject Members

        public string[] LibNames
        {
            get
            {
                string[] names = new string[1];
                names[0] = Core.Globals.GetLibraryName(this.GetType());
                return names;

            }
        }

        #endregion
    }
}
