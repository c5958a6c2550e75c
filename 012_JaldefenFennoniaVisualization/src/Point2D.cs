/*
 * Holds a two-coordinate point as doubles, with vector-style arithmetic, indexed access for code
 * that works on any IPoint, and text conversion for XML. Equality is approximate: two points are
 * equal when each coordinate differs by at most the shared static Epsilon. The instance Equals
 * routes to the static one. The operators build new points and never change their operands, and
 * multiplication and division by another point work coordinate by coordinate. ReadData and
 * WriteData use en-US round-trip text, so values survive storage exactly.
 */
using System;
using System.Globalization;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Represents a 2D point defined by two coordinates - X and Y.
    /// </summary>
    [DataObject("Represents a 2D point defined by two coordinates - X and Y.")]
    public struct Point2D : IPoint, IVector, IDataObject
    {
        /// <summary>
        /// This field defines "equality" region of two double variables.
        /// </summary>
        public static double Epsilon = Globals.EpsilonDoubleImplicit;

        double x, y;

        public Point2D(double x, double y)
        {
            this.x = x;
            this.y = y;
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
        /// Accesses the coordinates by index 0, 1.
        /// </summary>
        public double this[int index]
        {
            get
            {
                // Index 0 is x and index 1 is y, matching Length of 2 so loops up to Length stay
                // in range. Other indexes throw.
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    default: throw new IndexOutOfRangeException(GetType().FullName + ": Dimension exceeded.");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    default: throw new IndexOutOfRangeException(GetType().FullName + ": Dimension exceeded.");
                }
            }
        }

        /// <summary>
        /// Dimension of the point
        /// </summary>
        public int Length
        {
            get { return 2; }
        }

        public string[] LibNames
        {
            get { return new string[] { Globals.GetLibraryName(this.GetType()) }; }
        }

        #endregion

        /// <summary>
        /// Returns the distance of the point from the origin.
        /// </summary>
        public double Abs()
        {
            // Euclidean distance from the origin: (3, 4) gives 5.
            return Math.Sqrt(x * x + y * y);
        }

        #region IDataObject Members

        public void ReadData(XmlTextReader xmlTextReader)
        {
            NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
            // Expects x then y, split by one space. Fewer tokens throw IndexOutOfRangeException,
            // and non-numeric text makes double.Parse throw.
            string[] arr = xmlTextReader.ReadString().Trim().Split(' ');
            x = double.Parse(arr[0], nfi);
            y = double.Parse(arr[1], nfi);
        }

        public void WriteData(XmlTextWriter xmlTextWriter)
        {
            NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
            xmlTextWriter.WriteString(x.ToString("R", nfi) + " " + y.ToString("R", nfi));
        }

        public IDataObject DeepCopy()
        {
            return new Point2D(x, y);
        }

        public bool CheckConsistence()
        {
            return true;
        }

        #endregion

        #region Object Members

        public override string ToString()
        {
            return "Point2D: [" + x + "; " + y + "]";
        }

        /// <summary>
        /// The new modifier hides object.Equals(object, object) for calls made through Point2D.
        /// Anything that is not a boxed Point2D, including null, compares unequal. Each coordinate
        /// is tested on its own, so the accepted region is a square of side 2*Epsilon around the
        /// point, not a circle.
        /// </summary>
        public static new bool Equals(object a, object b)
        {
            if (!(a is Point2D) || !(b is Point2D))
                return false;
            Point2D p = (Point2D)a;
            Point2D q = (Point2D)b;
            return Math.Abs(p.x - q.x) <= Epsilon && Math.Abs(p.y - q.y) <= Epsilon;
        }

        public override bool Equals(object obj)
        {
            // Inside the struct this call binds to the static Equals above, so the same tolerance
            // rule applies.
            return Equals(this, obj);
        }

        public override int GetHashCode()
        {
            // The hash of y is multiplied by 31 before the XOR. A plain XOR of the two hashes
            // would be symmetric, giving (a, b) and (b, a) the same hash every time.
            return x.GetHashCode() ^ (y.GetHashCode() * 31);
        }

        #endregion

        #region Operators

        public static Point2D operator +(Point2D a, Point2D b)
        {
            return new Point2D(a.x + b.x, a.y + b.y);
        }

        public static Point2D operator -(Point2D a, Point2D b)
        {
            return new Point2D(a.x - b.x, a.y - b.y);
        }

        /// <summary>
        /// Multiplies coordinate by coordinate.
        /// </summary>
        public static Point2D operator *(Point2D a, Point2D b)
        {
            // (2, 3) * (4, 5) gives (8, 15); this is not a dot product.
            return new Point2D(a.x * b.x, a.y * b.y);
        }

        /// <summary>
        /// Divides coordinate by coordinate.
        /// </summary>
        public static Point2D operator /(Point2D a, Point2D b)
        {
            // (8, 15) / (4, 5) gives (2, 3). A zero coordinate in b gives infinity or NaN in that
            // coordinate, as double division does.
            return new Point2D(a.x / b.x, a.y / b.y);
        }

        public static Point2D operator *(double c, Point2D a)
        {
            return new Point2D(c * a.x, c * a.y);
        }

        public static Point2D operator *(Point2D a, double c)
        {
            // Same result as c * a, so scaling works with the factor on either side.
            return new Point2D(c * a.x, c * a.y);
        }

        public static Point2D operator /(Point2D a, double c)
        {
            return new Point2D(a.x / c, a.y / c);
        }

        #endregion

        #region Explicit casts

        public static explicit operator Point2D(Vector2D v)
        {
            return new Point2D(v.X, v.Y);
        }

        public static explicit operator Vector2D(Point2D p)
        {
            return new Vector2D(p.x, p.y);
        }

        #endregion
    }
}
