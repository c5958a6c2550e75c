/*
 * Holds a three-component normal as doubles. It can be used as a three-element vector through the
 * indexer and Length, and as an XML attribute through ReadData and WriteData. Abs gives the
 * Euclidean length, and Normalize divides every component by it in place. XML text is three
 * space-separated numbers in en-US round-trip form. The casts to and from Vector3D copy components
 * unchanged.
 */
using System;
using System.Globalization;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Represents a 3D normal defined by three elements - Nx, Ny and Nz.
    /// </summary>
    [DataObject("Represents a 3D normal defined by three elements - Nx, Ny and Nz.")]
    public struct Normal3D : INormal, IAttribute, IVector, IDataObject
    {
        double nx, ny, nz;

        public Normal3D(double nx, double ny, double nz)
        {
            this.nx = nx;
            this.ny = ny;
            this.nz = nz;
        }

        #region Properties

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

        public double Nz
        {
            get { return nz; }
            set { nz = value; }
        }

        public double this[int index]
        {
            get
            {
                // Index order 0, 1, 2 matches Nx, Ny, Nz and the XML text order. Any other index
                // throws, on get and set alike.
                switch (index)
                {
                    case 0: return nx;
                    case 1: return ny;
                    case 2: return nz;
                    default: throw new IndexOutOfRangeException(GetType().FullName + ": Dimension exceeded.");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: nx = value; break;
                    case 1: ny = value; break;
                    case 2: nz = value; break;
                    default: throw new IndexOutOfRangeException(GetType().FullName + ": Dimension exceeded.");
                }
            }
        }

        public int Length
        {
            get { return 3; }
        }

        public string[] LibNames
        {
            get { return new string[] { Globals.GetLibraryName(this.GetType()) }; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the length of the normal.
        /// </summary>
        public double Abs()
        {
            // Euclidean length: (3, 4, 12) gives sqrt(9 + 16 + 144) = 13.
            return Math.Sqrt(nx * nx + ny * ny + nz * nz);
        }

        /// <summary>
        /// Scales the normal to length 1.
        /// </summary>
        public void Normalize()
        {
            // The length is computed once, before any component changes, so all three are divided
            // by the same value: (3, 4, 12) becomes (3/13, 4/13, 12/13). A zero normal gives NaN
            // in every component, since 0/0 is NaN for doubles.
            double abs = Abs();
            nx /= abs;
            ny /= abs;
            nz /= abs;
        }

        #endregion

        #region IDataObject Members

        public void ReadData(XmlTextReader xmlTextReader)
        {
            NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
            // Splits on single spaces and reads the three tokens as nx, ny and nz. Missing tokens
            // throw IndexOutOfRangeException.
            string[] arr = xmlTextReader.ReadString().Trim().Split(' ');
            nx = double.Parse(arr[0], nfi);
            ny = double.Parse(arr[1], nfi);
            nz = double.Parse(arr[2], nfi);
        }

        public void WriteData(XmlTextWriter xmlTextWriter)
        {
            NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
            // The "R" format writes enough digits for double.Parse in ReadData to give back the
            // same value.
            xmlTextWriter.WriteString(nx.ToString("R", nfi) + " " + ny.ToString("R", nfi) + " " + nz.ToString("R", nfi));
        }

        public IDataObject DeepCopy()
        {
            return new Normal3D(nx, ny, nz);
        }

        public bool CheckConsistence()
        {
            return true;
        }

        #endregion

        public override string ToString()
        {
            return "Normal3D: [" + nx + "; " + ny + "; " + nz + "]";
        }

        #region Explicit casts

        public static explicit operator Normal3D(Vector3D v)
        {
            return new Normal3D(v.X, v.Y, v.Z);
        }

        public static explicit operator Vector3D(Normal3D n)
        {
            return new Vector3D(n.nx, n.ny, n.nz);
        }

        #endregion
    }
}
