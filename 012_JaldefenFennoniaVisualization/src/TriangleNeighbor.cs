/*
 * Stores the indices of the triangles across each edge of one triangle, read from and written to
 * XML as space-separated integers. A default value has a null array until ReadData runs.
 */
using System;
using System.Globalization;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Represents the three neighbors of a triangle (indices of the triangles across its edges).
    /// </summary>
    public struct TriangleNeighbor : INeighbor
    {
        private int[] neighbors;

        public TriangleNeighbor(int n1, int n2, int n3)
        {
            neighbors = new int[] { n1, n2, n3 };
        }

        /// <summary>
        /// int [] array of indexes (not a copy).
        /// </summary>
        public int[] Neighbors
        {
            // Returns the stored array itself, so writes through it change this value and every
            // struct copy that shares the array.
            get { return neighbors; }
        }

        public void ReadData(XmlTextReader xmlTextReader)
        {
            NumberFormatInfo numberFormat = new CultureInfo("en-US", false).NumberFormat;
            string[] values = xmlTextReader.ReadString().Trim().Split(' ');
            // The array takes the length of the parsed list, while WriteData, DeepCopy and
            // ToString use only indices 0 to 2.
            neighbors = new int[values.Length];
            for (int i = 0; i < values.Length; i++)
                neighbors[i] = Int32.Parse(values[i], numberFormat);
        }

        public void WriteData(XmlTextWriter xmlTextWriter)
        {
            xmlTextWriter.WriteString(neighbors[0] + " " + neighbors[1] + " " + neighbors[2]);
        }

        public IDataObject DeepCopy()
        {
            // Builds a new array from the first three values, so the copy shares nothing with this
            // one.
            return new TriangleNeighbor(neighbors[0], neighbors[1], neighbors[2]);
        }

        public bool CheckConsistence()
        {
            return true;
        }

        public string[] LibNames
        {
            get { return new string[] { Globals.GetLibraryName(this.GetType()) }; }
        }

        public override string ToString()
        {
            return "TriangleNeighbor: [" + neighbors[0] + "; " + neighbors[1] + "; " + neighbors[2] + "]";
        }
    }
}
