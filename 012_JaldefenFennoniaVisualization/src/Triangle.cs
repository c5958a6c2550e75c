/*
 * A value-type triangle cell that stores three point indices into a separate coordinate array. It
 * is saved to XML as three whitespace-separated integers and loaded back from that form. Equality
 * and hashing depend on the order of V1, V2 and V3.
 */
using System;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Triangular cell holding three point indices into a separate coordinate array.
    /// </summary>
    public struct Triangle : ICell, IDataObject
    {
        /// <summary>
        /// Indices into the coordinate array that holds the points. The order matters, because
        /// Equals and GetHashCode compare the fields position by position.
        /// </summary>
        public int V1, V2, V3;

        public Triangle(int V1, int V2, int V3)
        {
            this.V1 = V1;
            this.V2 = V2;
            this.V3 = V3;
        }

        public int PointCount { get { return 3; } }

        /// <summary>
        /// Index 0 maps to V1, 1 to V2 and 2 to V3. Any other index throws in both get and set.
        /// </summary>
        [Obsolete("This access is not efficient. Use V1, V2, V3 instead.")]
        public int this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return V1;
                    case 1:
                        return V2;
                    case 2:
                        return V3;
                    default:
                        throw new FennoniaException(this, "Index out of range. Triangle have only three vertices.");
                }
            }
            set
            {
                switch (index)
                {
                    case 0:
                        V1 = value;
                        break;
                    case 1:
                        V2 = value;
                        break;
                    case 2:
                        V3 = value;
                        break;
                    default:
                        throw new FennoniaException(this, "Index out of range. Triangle have only three vertices.");
                }
            }
        }

        #region IDataObject Members
        /// <summary>
        /// Initializes this IDataObject with data from xmlTextReader.
        /// Assume that xmlTextReader is positioned to proper element.
        /// </summary>
        /// <param name="xmlTextReader"></param>
        public void ReadData(XmlTextReader xmlTextReader)
        {
            string tmp = xmlTextReader.ReadString().Trim();
            // Each separator splits on its own, so two spaces or tabs in a row produce an empty
            // entry. The count check then fails and the method throws.
            string[] vertices = tmp.Split(' ', '\t');
            if (vertices.Length != 3)
            {
                throw new FennoniaException(this, "Incorect number of vertices in triangle.");
            }

            // Parsing happens only after exactly three parts are found. A part that is not an
            // integer makes int.Parse throw.
            this.V1 = int.Parse(vertices[0].Trim());
            this.V2 = int.Parse(vertices[1].Trim());
            this.V3 = int.Parse(vertices[2].Trim());
        }

        /// <summary>
        /// Stores this IDataObject into xmlTextWriter.
        /// </summary>
        /// <param name="xmlTextWriter"></param>
        public void WriteData(XmlTextWriter xmlTextWriter)
        {
            // Writes single spaces between the values, which is the form ReadData accepts.
            xmlTextWriter.WriteString(V1 + " " + V2 + " " + V3);
        }

        /// <summary>
        /// Returns deep copy of this DataObject.
        /// </summary>
        /// <returns></returns>
        public IDataObject DeepCopy()
        {
            // A new struct with the same three indices, so nothing is shared with the original.
            return new Triangle(this.V1, this.V2, this.V3);
        }
        #endregion

        /// <summary>
        /// Negative indices make the cell invalid; repeated indices only print a warning.
        /// </summary>
        public bool CheckConsistence()
        {
            // A negative index makes the cell invalid, and the method returns false after printing
            // an error.
            if (V1 < 0 || V2 < 0 || V3 < 0)
            {
                Console.WriteLine("Error! " + this.GetType().Name + " has negative index.");
                return false;
            }

            // Repeated indices, such as (4, 4, 7), only print a warning. The cell still counts as
            // consistent.
            if (V1 == V2 || V1 == V3 || V2 == V3)
            {
                Console.WriteLine("Warning! " + this.GetType().Name + " deformation: " + "some 2 points have identical index.");
            }

            return true;
        }

        public override string ToString()
        {
            return string.Format("Triangle: [{0}, {1}, {2}]", V1, V2, V3);
        }

        public string[] LibNames
        {
            get { return new string[] { Globals.GetLibraryName(this.GetType()) }; }
        }

        /// <summary>
        /// The comparison is positional, so (1, 2, 3) and (2, 3, 1) are not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Triangle)
            {
                Triangle t = (Triangle)obj;
                return t.V1 == V1 && t.V2 == V2 && t.V3 == V3;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Equal triangles always get equal hashes because the same fields feed the hash. The
            // products wrap without an exception in unchecked arithmetic, for example for V3 above
            // 2147.
            return V1 ^ (V2 * 1000) ^ (V3 * 1000000);
        }
    }
}
