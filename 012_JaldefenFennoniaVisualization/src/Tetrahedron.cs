/*
 * Holds a tetrahedral cell as four vertex indices into a separate point array, with XML text
 * reading and writing, a consistency check and a point-inside test. ReadData and WriteData share
 * one format: the four indices separated by spaces. ContainsPoint3D looks the indices up in a
 * caller-supplied UniformDataArray of Point3D and compares signed volumes computed by det. Equals
 * and GetHashCode both depend on the indices in order.
 */
using System;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
    public struct Tetrahedron : ICell, IDataObject
    {
        public int V1, V2, V3, V4;

        public Tetrahedron(int V1, int V2, int V3, int V4)
        {
            this.V1 = V1;
            this.V2 = V2;
            this.V3 = V3;
            this.V4 = V4;
        }

        /// <summary>
        /// Allocates a new array on each access; writing to it does not change the cell.
        /// </summary>
        [Obsolete("This access is not efficient. Use V1, V2, V3, V4 instead.")]
        public int[] PointArray { get { return new int[] { V1, V2, V3, V4 }; } }

        public int PointCount { get { return 4; } }

        /// <summary>
        /// Index 0 to 3 maps to V1 to V4; any other index throws.
        /// </summary>
        [Obsolete("This access is not efficient. Use V1, V2, V3, V4 instead.")]
        public int GetPoint(int index)
        {
            switch (index)
            {
                case 0:
                    return V1;
                case 1:
                    return V2;
                case 2:
                    return V3;
                case 3:
                    return V4;
                default:
                    throw new FennoniaException(this, "Index out of range. Tetrahedron has only four vertices.");
            }
        }

        [Obsolete("This access is not efficient. Use V1, V2, V3, V4 instead.")]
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
                    case 3:
                        return V4;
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
                    case 3:
                        V4 = value;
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
            // Splitting on single spaces or tabs turns repeated separators into empty entries, so
            // "0  1 2 3" with two spaces fails the count check, while "0 1 2 3" sets V1 to 0 and
            // V4 to 3.
            string[] vertices = tmp.Split(' ', '\t');
            if (vertices.Length != 4)
            {
                throw new FennoniaException(this, "Incorect number of vertices in tetrahedron.");
            }

            this.V1 = int.Parse(vertices[0].Trim());
            this.V2 = int.Parse(vertices[1].Trim());
            this.V3 = int.Parse(vertices[2].Trim());
            this.V4 = int.Parse(vertices[3].Trim());
        }

        /// <summary>
        /// Stores this IDataObject into xmlTextWriter.
        /// </summary>
        /// <param name="xmlTextWriter"></param>
        public void WriteData(XmlTextWriter xmlTextWriter)
        {
            xmlTextWriter.WriteString(V1 + " " + V2 + " " + V3 + " " + V4);
        }

        /// <summary>
        /// Returns deep copy of this DataObject.
        /// </summary>
        /// <returns></returns>
        public IDataObject DeepCopy()
        {
            return new Tetrahedron(this.V1, this.V2, this.V3, this.V4);
        }
        #endregion

        /// <summary>
        /// Only negative indices make the check fail; repeated indices print a warning and still
        /// return true.
        /// </summary>
        public bool CheckConsistence()
        {
            if (V1 < 0 || V2 < 0 || V3 < 0 || V4 < 0)
            {
                Console.WriteLine("Error! " + this.GetType().Name + " has negative index.");
                return false;
            }

            // The branches run from most to least severe, so one warning at most is printed: (2,
            // 2, 2, 5) reports three identical indices, not two.
            if (V1 == V2 && V2 == V3 && V3 == V4)
            {
                Console.WriteLine("Warning! " + this.GetType().Name + " deformation: " + "all 4 points have identical index.");
            }
            else if ((V1 == V2 && V2 == V3) || (V1 == V2 && V2 == V4) ||
                (V1 == V3 && V3 == V4) || (V2 == V3 && V3 == V4))
            {
                Console.WriteLine("Warning! " + this.GetType().Name + " deformation: " + "some 3 points have identical index.");
            }
            else if (V1 == V2 || V1 == V3 || V1 == V4 || V2 == V3
                || V2 == V4 || V3 == V4)
            {
                Console.WriteLine("Warning! " + this.GetType().Name + " deformation: " + "some 2 points have identical index.");
            }

            return true;
        }

        public override string ToString()
        {
            return string.Format("Triangle: [{0}, {1}, {2}, {3}]", V1, V2, V3, V4);
        }

        #region IDataObject Members

        /// <summary>
        /// One-element array naming the library that defines this type, as given by
        /// Globals.GetLibraryName.
        /// </summary>
        public string[] LibNames
        {
            get
            {
                string[] libs = new string[1];
                libs[0] = Globals.GetLibraryName(this.GetType());
                return libs;
            }
        }

        #endregion

        /// <summary>
        /// Expands the determinant of the 4×4 matrix whose rows are (X, Y, Z, 1) for the four
        /// points, which is six times the signed volume they span, its sign depending on point
        /// order.
        /// </summary>
        double det(Point3D p1, Point3D p2, Point3D p3, Point3D p4)
        {
            double det3 = 0;

            det3 += p1.X * p2.Y * p3.Z - p1.X * p2.Y * p4.Z + p1.X * p2.Z * p4.Y - p1.X * p2.Z * p3.Y
                + p1.X * p3.Y * p4.Z - p1.X * p3.Z * p4.Y;
            det3 += -p1.Y * p2.Z * p4.X + p1.Y * p2.Z * p3.X - p1.Y * p3.X * p4.Z + p1.Y * p3.Z * p4.X
                - p1.Y * p2.X * p3.Z + p1.Y * p2.X * p4.Z;
            det3 += p1.Z * p3.X * p4.Y - p1.Z * p3.Y * p4.X + p1.Z * p2.X * p3.Y - p1.Z * p2.X * p4.Y
                + p1.Z * p2.Y * p4.X - p1.Z * p2.Y * p3.X;
            det3 += -p2.X * p3.Y * p4.Z + p2.X * p3.Z * p4.Y - p2.Y * p3.Z * p4.X + p2.Y * p3.X * p4.Z
                - p2.Z * p3.X * p4.Y + p2.Z * p3.Y * p4.X;
            return det3;
        }

        public bool ContainsPoint3D(Point3D p, UniformDataArray pointsCoordinates)
        {
            Point3D a = (Point3D)pointsCoordinates[V1];
            Point3D b = (Point3D)pointsCoordinates[V2];
            Point3D c = (Point3D)pointsCoordinates[V3];
            Point3D d = (Point3D)pointsCoordinates[V4];
            // Each of da to dd replaces one vertex by p; a positive ratio to det3 means p lies on
            // the same side of that face as the replaced vertex.
            double det3 = det(a, b, c, d);
            double da, db, dc, dd;
            da = det(p, b, c, d);
            db = det(a, p, c, d);
            dc = det(a, b, p, d);
            dd = det(a, b, c, p);
            // All four ratios must be strictly positive, so a point on a face or edge returns
            // false. For a = (0,0,0), b = (1,0,0), c = (0,1,0), d = (0,0,1) and p = (0.1, 0.1,
            // 0.1), all four subvolumes share the sign of det3 and the result is true.
            if ((da / det3 > 0) && (db / det3 > 0) && (dc / det3 > 0) && (dd / det3 > 0))
                return true;
            return false;
        }

        public override bool Equals(object obj)
        {
            // Vertex order matters: (0, 1, 2, 3) and (1, 0, 2, 3) are unequal.
            if (obj is Tetrahedron)
            {
                Tetrahedron helptetra = (Tetrahedron)obj;
                if ((helptetra.V1 == V1) && (helptetra.V2 == V2) && (helptetra.V3 == V3) && (helptetra.V4 == V4))
                { return true; }
            }
            return false;
        }

        public override int GetHashCode()
        {
            int a;
            // Each index is scaled by a different power of 100 before the XOR, so cells that
            // Equals treats as equal get equal hashes.
            a = ((V1)) ^ ((V2) * 100) ^ ((V3) * 10000) ^ ((V4) * 1000000);
            return a;
        }
    }
}
