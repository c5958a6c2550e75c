/*
 * Holds a two-component normal as doubles and stores it in XML as two space-separated numbers.
 * Writing uses the en-US number format with the round-trip "R" format, and reading parses with the
 * same format. As a result, values survive a write and read exactly, whatever the thread culture.
 * The explicit casts to and from Vector2D copy the components as they are, without normalising.
 */
using System;
using System.Globalization;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Represents a 2D normal defined by two elements - Nx and Ny.
    /// </summary>
    [DataObject("Represents a 2D normal defined by two elements - Nx and Ny.")]
    public struct Normal2D : INormal, IAttribute, IDataObject
    {
        double nx, ny;

        public Normal2D(double nx, double ny)
        {
            this.nx = nx;
            this.ny = ny;
        }

        public double Nx
        {
            get { return nx; }
            set { nx = value; }
        }

        public double Ny
        {
            get { return ny; }
            set { ny = value; }
        }

        public string[] LibNames
        {
            get { return new string[] { Globals.GetLibraryName(this.GetType()) }; }
        }

        #region IDataObject Members

        public void ReadData(XmlTextReader xmlTextReader)
        {
            NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
            // Expects nx then ny, split by one space. Fewer than two tokens throw
            // IndexOutOfRangeException, and text that is not a number makes double.Parse throw.
            string[] arr = xmlTextReader.ReadString().Trim().Split(' ');
            nx = double.Parse(arr[0], nfi);
            ny = double.Parse(arr[1], nfi);
        }

        public void WriteData(XmlTextWriter xmlTextWriter)
        {
            NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
            // The "R" format writes enough digits for ReadData to parse back the identical double.
            xmlTextWriter.WriteString(nx.ToString("R", nfi) + " " + ny.ToString("R", nfi));
        }

        public IDataObject DeepCopy()
        {
            return new Normal2D(nx, ny);
        }

        public bool CheckConsistence()
        {
            return true;
        }

        #endregion

        public override string ToString()
        {
            return "Normal2D: [" + nx + "; " + ny + "]";
        }

        #region Explicit casts

        public static explicit operator Normal2D(Vector2D v)
        {
            return new Normal2D(v.X, v.Y);
        }

        public static explicit operator Vector2D(Normal2D n)
        {
            return new Vector2D(n.nx, n.ny);
        }

        #endregion
    }
}
