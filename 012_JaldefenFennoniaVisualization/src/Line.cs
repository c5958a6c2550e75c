/*
 * Stores a line cell as two integer vertex indices, V1 and V2, held directly in a value type.
 * Unoriented construction puts the smaller index first. Equals and GetHashCode compare the fields
 * in order, so two unoriented lines over the same vertices are equal. ReadData and WriteData share
 * one space-separated text form, so a written line reads back unchanged.
 */
using Jaldefen.Fennonia.Core;
using System.Xml;
using System;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Two point simplex made up by two points, Line
    /// </summary>
    public struct Line : ICell
    {
        /// <summary>
        /// Vertex indices into a point list held elsewhere; CheckConsistence treats a negative
        /// value as an error.
        /// </summary>
        public int V1;
        public int V2;

        /// <summary>
        /// Keeps the given order, as the oriented overload does when oriented is true.
        /// </summary>
        public Line(int V1, int V2)
        {
            this.V1 = V1;
            this.V2 = V2;
        }

        /// <summary>
        /// Create new Line primitive.
        /// </summary>
        /// <param name="oriented">If true points order defines orientation.</param>
        public Line(int V1, int V2, bool oriented)
        {
            if (oriented)
            {
                this.V1 = V1;
                this.V2 = V2;
            }
            else
            {
                // Unoriented lines are kept in canonical form with the smaller index first, e.g.
                // (7, 3) becomes V1 = 3, V2 = 7, so Equals matches it against (3, 7).
                if (V1 < V2)
                {
                    this.V1 = V1;
                    this.V2 = V2;
                }
                else
                {
                    this.V1 = V2;
                    this.V2 = V1;
                }
            }
        }

        [Obsolete("This access is not efficient. Use V1, V2 instead.")]
        public int[] Points
        {
            get
            {
                // Each read builds a new two-element array, which is why direct field access is
                // preferred.
                int[] aux = new int[2];
                aux[0] = V1;
                aux[1] = V2;
                return aux;
            }
        }

        public int PointCount
        {
            get { return 2; }
        }

        [Obsolete("This access is not efficient. Use V1, V2 instead.")]
        public int GetPoint(int index)
        {
            switch (index)
            {
                case 0: return V1;
                case 1: return V2;
                default: throw new FennoniaException(this, "Index out of range. Line have only have vertices.");
            }
        }

        [Obsolete("This access is not efficient. Use V1, V2 instead.")]
        public int this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return V1;
                    case 1: return V2;
                    default: throw new FennoniaException(this, "Index out of range. Line have only two vertices.");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: V1 = value; break;
                    case 1: V2 = value; break;
                    default: throw new FennoniaException(this, "Index out of range. Line have only two vertices.");
                }
            }
        }

        #region IDataObject Members

        public void ReadData(System.Xml.XmlTextReader xmlTextReader)
        {
            string data = xmlTextReader.ReadString().Trim();
            // Separators are single characters, so two spaces in a row yield an empty token and
            // the count check fails, as does any text with other than two numbers; int.Parse
            // throws on a non-numeric token.
            string[] buffer = data.Split(new char[2] { ' ', '\t' });

            if (buffer.Length != 2)
                throw new FennoniaException(this, "Incorect number of vertices in line.");

            V1 = int.Parse(buffer[0].Trim());
            V2 = int.Parse(buffer[1].Trim());
        }

        public void WriteData(System.Xml.XmlTextWriter xmlTextWriter)
        {
            // Writes the exact form ReadData splits, e.g. V1 = 3, V2 = 7 gives "3 7".
            xmlTextWriter.WriteString(V1 + " " + V2);
        }

        public IDataObject DeepCopy()
        {
            // The copy is boxed when returned as IDataObject, so later changes to it do not touch
            // this line.
            return new Line(V1, V2);
        }

        public bool CheckConsistence()
        {
            bool ok = true;

            if (V1 < 0 || V2 < 0)
            {
                Console.WriteLine("Error! " + this.GetType().Name + " has negative index.");
                ok = false;
            }

            // A repeated index only prints a warning and does not make the result false.
            if (V1 == V2)
            {
                Console.WriteLine("Warning! " + this.GetType().Name + " Line deformation: points have identical index.");
            }

            return ok;
        }

        #endregion

        public override string ToString()
        {
            return string.Format("Line: [{0}, {1}]", V1, V2);
        }

        public string[] LibNames
        {
            get
            {
                string[] names = new string[1];
                names[0] = Globals.GetLibraryName(this.GetType());
                return names;
            }
        }
      
        public override bool Equals(object obj)
        {
            if (obj is Line)
            {
                Line l = (Line)obj;
                if (l.V1 == this.V1 && l.V2 == this.V2) return true;
                else return false;
            }
            else
                return false;
        }
        public override int GetHashCode()
        {
            // Multiplying V1 by 1000 separates the fields before the XOR, e.g. (2, 5) gives 2000 ^
            // 5 = 2005; lines equal by Equals always get equal hashes.
            return (V1 * 1000) ^ V2;
        }
    }
}
