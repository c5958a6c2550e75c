/*
 * A mutable three-coordinate value that serves both as a point and as a vector. Coordinates are
 * read and written through X, Y and Z or the 0-2 indexer; the arithmetic operators return new
 * values; DotProduct, CrossProduct and Abs give the usual vector results. Equality compares each
 * coordinate within the shared static Epsilon rather than exactly, and ==, != and the Equals
 * override all go through one static comparison. ReadData and WriteData keep the three numbers as
 * one space-separated text node in en-US number format, and explicit casts convert to and from the
 * library's other point and vector types.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Represents a 3D point defined by three coordinates - X, Y and Z.
    /// </summary>
    [Core.DataObject("Represents a 3D point defined by three coordinates - X, Y and Z.")]
    [TypeConverter(typeof(Point3DConverter))]
    public struct Point3D : IPoint, IVector, IDataObject
    {
        /// <summary>
        /// This field defines "equality" region of two double variables.
        /// </summary>
        public static double Epsilon = Globals.EpsilonDoubleImplicit;

        /// <summary>
        /// The coordinates live directly in the struct, so assigning a Point3D copies them and a
        /// setter called on a copy leaves the original unchanged.
        /// </summary>
        double x, y, z;

        public Point3D(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        #region Properties

        /// <summary>
        /// First coordinate
        /// </summary>
        public double X
        {
            get { return x; }
            set { x = value; }
        }

        /// <summary>
        /// Second coordinate
        /// </summary>
        public double Y
        {
            get { return y; }
            set { y = value; }
        }

        /// <summary>
        /// Third coordinate
        /// </summary>
        public double Z
        {
            get { return z; }
            set { z = value; }
        }

        /// <summary>
        /// Accesses the coordinates by index 0, 1, 2.
        /// </summary>
        public double this[int index]
        {
            get
            {
                // Index 0 maps to x, 1 to y and 2 to z; any other index, negative ones included,
                // throws with the type's full name in the message.
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    default: throw new IndexOutOfRangeException(GetType().FullName + ": Dimension exceeded.");
                }
            }
            set
            {
                // Uses the same 0-2 mapping as the getter, so an out-of-range index throws and no
                // coordinate changes.
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    default: throw new IndexOutOfRangeException(GetType().FullName + ": Dimension exceeded.");
                }
            }
        }

        /// <summary>
        /// Dimension of the point
        /// </summary>
        [Browsable(false)]
        public int Length
        {
            // The dimension is fixed at 3, whatever the coordinate values are.
            get { return 3; }
        }

        /// <summary>
        /// Libraries where is this object defined.
        /// </summary>
        [Browsable(false)]
        public string[] LibNames
        {
            // A new one-element array is built on every call, so callers may change it without
            // affecting the point.
            get { return new string[] { Globals.GetLibraryName(this.GetType()) }; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the distance of the point from the origin.
        /// </summary>
        public double Abs()
        {
            // This is the Euclidean norm: for (1, 2, 2) it is sqrt(1 + 4 + 4) = 3.
            return Math.Sqrt(x * x + y * y + z * z);
        }

        public double DotProduct(Point3D p)
        {
            // Sum of the component products: (1, 2, 3)·(4, 5, 6) = 4 + 10 + 18 = 32.
            return x * p.x + y * p.y + z * p.z;
        }

        public Point3D CrossProduct(Point3D p)
        {
            // Right-handed cross product: (1, 0, 0) × (0, 1, 0) gives (0·0 − 0·1, 0·0 − 1·0, 1·1 −
            // 0·0) = (0, 0, 1).
            return new Point3D(y * p.z - z * p.y, z * p.x - x * p.z, x * p.y - y * p.x);
        }

        #endregion

        #region IDataObject Members

        public void ReadData(XmlTextReader xmlTextReader)
        {
            // A fixed en-US format with user overrides turned off makes '.' the decimal separator
            // on every machine, so text written by WriteData reads back the same anywhere.
            NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
            // The text must hold the numbers separated by single spaces; tokens past the third are
            // ignored, fewer than three throw IndexOutOfRangeException, and a token that is not a
            // number throws FormatException.
            string[] arr = xmlTextReader.ReadString().Trim().Split(' ');
            x = double.Parse(arr[0], nfi);
            y = double.Parse(arr[1], nfi);
            z = double.Parse(arr[2], nfi);
        }

        public void WriteData(XmlTextWriter xmlTextWriter)
        {
            NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
            // The "R" round-trip format writes enough digits for ReadData to recover each double
            // exactly, for example "1.5 -2 0.25".
            xmlTextWriter.WriteString(x.ToString("R", nfi) + " " + y.ToString("R", nfi) + " " + z.ToString("R", nfi));
        }

        public IDataObject DeepCopy()
        {
            // Because Point3D is a value type, the copy shares nothing with this instance once it
            // is boxed into the interface.
            return new Point3D(x, y, z);
        }

        public bool CheckConsistence()
        {
            // A Point3D carries no constraints, so every value counts as consistent.
            return true;
        }

        #endregion

        #region Object Members

        public override string ToString()
        {
            // Unlike WriteData, this uses the current culture's number format, so the decimal
            // separator can differ from machine to machine.
            return "Point3D: [" + x + "; " + y + "; " + z + "]";
        }

        /// <summary>
        /// Hides object.Equals(object, object). It returns false unless both arguments are boxed
        /// Point3D values, and otherwise treats each coordinate as equal when the two values differ
        /// by at most Epsilon; (0, 0, 0) and (Epsilon/2, 0, 0) compare equal.
        /// </summary>
        public static new bool Equals(object a, object b)
        {
            if (!(a is Point3D) || !(b is Point3D))
                return false;
            Point3D p = (Point3D)a;
            Point3D q = (Point3D)b;
            return Math.Abs(p.x - q.x) <= Epsilon && Math.Abs(p.y - q.y) <= Epsilon && Math.Abs(p.z - q.z) <= Epsilon;
        }

        public override bool Equals(object obj)
        {
            // Inside the struct this call resolves to the static two-argument overload, so it
            // returns false for any obj that is not a Point3D.
            return Equals(this, obj);
        }

        public override int GetHashCode()
        {
            // Multiplying by 31 and 961 (31²) before XOR-ing keeps points with permuted
            // coordinates, such as (1, 2, 3) and (3, 2, 1), from always sharing a hash.
            return x.GetHashCode() ^ (y.GetHashCode() * 31) ^ (z.GetHashCode() * 961);
        }

        #endregion

        #region Operators

        public static bool operator ==(Point3D a, Point3D b)
        {
            // Boxes both operands and uses the Epsilon tolerance, so == is not an exact
            // comparison.
            return Equals(a, b);
        }

        public static bool operator !=(Point3D a, Point3D b)
        {
            return !(a == b);
        }

        public static Point3D operator +(Point3D a, Point3D b)
        {
            // The sum is taken per component: (1, 2, 3) + (4, 5, 6) = (5, 7, 9).
            return new Point3D(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Point3D operator -(Point3D a, Point3D b)
        {
            return new Point3D(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Point3D operator *(double c, Point3D a)
        {
            // Each coordinate is scaled, so 2 × (1, −1, 0.5) = (2, −2, 1); the other operand order
            // below gives the same result.
            return new Point3D(c * a.x, c * a.y, c * a.z);
        }

        public static Point3D operator *(Point3D a, double c)
        {
            return new Point3D(c * a.x, c * a.y, c * a.z);
        }

        public static Point3D operator /(Point3D a, double c)
        {
            // Plain IEEE division per component, so c = 0 yields infinite or NaN coordinates
            // instead of an exception.
            return new Point3D(a.x / c, a.y / c, a.z / c);
        }

        #endregion

        #region Explicit casts

        /// <summary>
        /// Takes the first three coordinates; missing ones become 0.
        /// </summary>
        public static explicit operator Point3D(PointND p)
        {
            // Missing coordinates become 0: a 1-D point (5) gives (5, 0, 0), and a 4-D point (1,
            // 2, 3, 4) gives (1, 2, 3) with the fourth value dropped.
            return new Point3D(p.Length > 0 ? p[0] : 0.0, p.Length > 1 ? p[1] : 0.0, p.Length > 2 ? p[2] : 0.0);
        }

        public static explicit operator Point3D(Point2D p)
        {
            // A 2D point is lifted into the z = 0 plane.
            return new Point3D(p.X, p.Y, 0.0);
        }

        public static explicit operator Point3D(Vector3D v)
        {
            return new Point3D(v.X, v.Y, v.Z);
        }

        public static explicit operator Vector3D(Point3D p)
        {
            return new Vector3D(p.x, p.y, p.z);
        }

        public static explicit operator Vector2D(Point3D p)
        {
            // Z is dropped, so (1, 2, 3) becomes the 2D vector (1, 2).
            return new Vector2D(p.x, p.y);
        }

        #endregion
    }
}
