/*
 * An n-dimensional point kept as a reference-type DataObject, holding its coordinates in one
 * double array whose length is the dimension. The constructors, the indexer setter and ReadData
 * all call UpdateModificationTime after changing the array. The arithmetic operators build new
 * points and never touch their operands. Equality needs the same dimension and each coordinate
 * within the static Epsilon, and == handles null operands before delegating to Equals. XML storage
 * writes the coordinates as one space-separated en-US text node and reads the dimension back from
 * the token count.
 */
using System;
using System.Globalization;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Represents a n-dimensional point defined by N coordinates.
    /// </summary>
    [DataObject("Represents a n-dimensional point defined by N coordinates.")]
    public class PointND : DataObject, IPoint, IVector
    {
        /// <summary>
        /// Epsilon used by Equals.
        /// </summary>
        public static double Epsilon = Globals.EpsilonDoubleImplicit;

        /// <summary>
        /// Its length is the dimension. Writes through the Values array change it without calling
        /// UpdateModificationTime, unlike the indexer setter.
        /// </summary>
        double[] values;

        #region Constructors

        /// <summary>
        /// Constructs a point without coordinates (ReadData fills them).
        /// </summary>
        public PointND()
        {
            // A zero-length array, so Length is 0 until ReadData replaces it.
            values = new double[0];
            UpdateModificationTime();
        }

        /// <summary>
        /// Constructs the origin of the given dimension.
        /// </summary>
        public PointND(int n)
        {
            // Every coordinate starts at 0.0; a negative n throws OverflowException when the array
            // is allocated.
            values = new double[n];
            UpdateModificationTime();
        }

        /// <summary>
        /// Constructs a point and copies coordinates.
        /// </summary>
        public PointND(params double[] values)
        {
            // The array is cloned, so later changes to the caller's array do not reach this point.
            this.values = (double[])values.Clone();
            UpdateModificationTime();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Accesses the coordinates as an array (not a copy).
        /// </summary>
        public double[] Values
        {
            get { return values; }
        }

        /// <summary>
        /// Dimension of the point.
        /// </summary>
        public int Length
        {
            get { return values.Length; }
        }

        public double this[int index]
        {
            get { return values[index]; }
            set
            {
                // Indices outside 0..Length−1 throw IndexOutOfRangeException from the array before
                // the modification time is touched.
                values[index] = value;
                // Only changes made through this indexer update the modification time; changes
                // made through Values do not.
                UpdateModificationTime();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the distance of the point from the origin.
        /// </summary>
        public double Abs()
        {
            // The square root of the point's dot product with itself, i.e. its Euclidean length:
            // (3, 4) gives 5.
            return Math.Sqrt(dotProduct(this));
        }

        /// <summary>
        /// Returns the length of the point taken as a vector.
        /// </summary>
        public double Size()
        {
            return Abs();
        }

        public double dotProduct(PointND p)
        {
            // The sum runs over this point's length, so p needs at least that many coordinates;
            // extra ones in p are ignored, and fewer throw IndexOutOfRangeException.
            double s = 0;
            for (int i = 0; i < values.Length; i++)
                s += values[i] * p.values[i];
            return s;
        }

        /// <summary>
        /// Cross product of three 4D vectors: the vector orthogonal to all three.
        /// </summary>
        public static PointND crossProduct(PointND a, PointND b, PointND c)
        {
            // The 4D analogue of the cross product. Each component is a signed 3×3 minor of the
            // matrix with rows a, b and c, so the result is orthogonal to all three. For a = e0, b
            // = e1, c = e2 only the minor for i = 3 is non-zero (det = 1), and its odd sign gives
            // (0, 0, 0, −1). Only the first four coordinates of each input are read.
            PointND n = new PointND(4);
            for (int i = 0; i < 4; i++)
            {
                // Columns of the 3x3 minor without column i.
                int[] col = new int[3];
                // Fills col with the three column numbers other than i, in ascending order; for i
                // = 1 that is {0, 2, 3}.
                for (int j = 0, k = 0; j < 4; j++)
                    if (j != i)
                        col[k++] = j;
                // The determinant is expanded along row a.
                double det = a[col[0]] * (b[col[1]] * c[col[2]] - b[col[2]] * c[col[1]])
                    - a[col[1]] * (b[col[0]] * c[col[2]] - b[col[2]] * c[col[0]])
                    + a[col[2]] * (b[col[0]] * c[col[1]] - b[col[1]] * c[col[0]]);
                // The signs alternate +, −, +, − as in a cofactor expansion along the row of unit
                // vectors.
                n[i] = (i % 2 == 0) ? det : -det;
            }
            return n;
        }

        public bool Equals(PointND p)
        {
            // A null point or a different dimension is never equal, so a 3-D point never equals a
            // 4-D one, even when the extra coordinate is 0.
            if ((object)p == null || p.Length != Length)
                return false;
            // Stops at the first coordinate that differs by more than Epsilon.
            for (int i = 0; i < Length; i++)
                if (Math.Abs(values[i] - p.values[i]) > Epsilon)
                    return false;
            return true;
        }

        #endregion

        #region IDataObject members

        public override void ReadData(XmlTextReader xmlTextReader)
        {
            NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
            // One token per coordinate; the new dimension is the token count, so "1 2 3" yields a
            // 3-D point whatever the point held before.
            string[] s = xmlTextReader.ReadString().Trim().Split(' ');
            values = new double[s.Length];
            for (int i = 0; i < s.Length; i++)
                values[i] = double.Parse(s[i], nfi);
            UpdateModificationTime();
        }

        public override void WriteData(XmlTextWriter xmlTextWriter)
        {
            NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
            string[] s = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
                s[i] = values[i].ToString("R", nfi);
            // A single space between values matches the ' ' split in ReadData.
            xmlTextWriter.WriteString(string.Join(" ", s));
        }

        public override IDataObject DeepCopy()
        {
            // Passing values through the params constructor clones them, so the copy owns its own
            // array.
            return new PointND(values);
        }

        public override bool CheckConsistence()
        {
            return true;
        }

        #endregion

        #region Object members

        public override string ToString()
        {
            // Numbers are formatted with the current culture here, unlike WriteData.
            return "PointND (" + values.Length + " dimensions): [" + string.Join("; ", Array.ConvertAll(values, v => v.ToString())) + "]";
        }

        public override bool Equals(object obj)
        {
            // For anything that is not a PointND, the cast yields null, which the typed Equals
            // answers with false.
            return Equals(obj as PointND);
        }

        public override int GetHashCode()
        {
            // Order matters: the running hash is multiplied by 31 before each value is XOR-ed in,
            // so {1, 2} and {2, 1} usually differ.
            int hashCode = 0;
            foreach (double v in values)
                hashCode = hashCode * 31 ^ v.GetHashCode();
            return hashCode;
        }

        #endregion

        #region Operators

        public static bool operator ==(PointND a, PointND b)
        {
            // Two null operands are equal, and a null on just one side is not; when a is non-null,
            // a null b is caught inside Equals.
            if ((object)a == null)
                return (object)b == null;
            return a.Equals(b);
        }

        public static bool operator !=(PointND a, PointND b)
        {
            return !(a == b);
        }

        public static PointND operator +(PointND a, PointND b)
        {
            // The result takes a's dimension, so b needs at least a.Length coordinates; its extra
            // ones are ignored.
            PointND r = new PointND(a.Length);
            for (int i = 0; i < a.Length; i++)
                r.values[i] = a.values[i] + b.values[i];
            return r;
        }

        public static PointND operator -(PointND a, PointND b)
        {
            PointND r = new PointND(a.Length);
            for (int i = 0; i < a.Length; i++)
                r.values[i] = a.values[i] - b.values[i];
            return r;
        }

        public static PointND operator *(PointND a, double c)
        {
            PointND r = new PointND(a.Length);
            for (int i = 0; i < a.Length; i++)
                r.values[i] = a.values[i] * c;
            return r;
        }

        public static PointND operator *(double c, PointND a)
        {
            // Multiplication is commutative, so this delegates to the point-first operator.
            return a * c;
        }

        #endregion

        #region Explicit casts

        public static explicit operator VectorND(PointND p)
        {
            // The clone keeps the vector from sharing the point's array.
            return new VectorND((double[])p.values.Clone());
        }

        public static explicit operator PointND(VectorND v)
        {
            // The params constructor clones the array it receives.
            return new PointND(v.Values);
        }

        #endregion
    }
}
