using System;

using System.Collections.Generic;
using Jaldefen.Fennonia.Core;
using System.Xml;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Specialization of UnstrGrid. Class represents set of slices. Only Slice can be a topological element.  
    /// </summary>
    [DataObject("Specialization of UnstrGrid. Class represents set of slices. Only Slice can be a topological element.")]
    public class SliceSet : UnstrGridEigCell
    {
        public SliceSet()
        {
            // Registers Slice as the only allowed cell type, with no added data.
            eigCells.Add(typeof(Slice), null);

            // Sets the modification time so that a newly built set counts as changed.
            UpdateModificationTime();
        }
    }

    /// <summary>
    /// Represents a polygon in UnstrGrid.
    /// </summary>
    public struct Polygon : ICell, IDataObject
    {
        /// <summary>
        /// Null only in a default-constructed polygon; PointCount handles this, but the indexer and
        /// DeepCopy need an array.
        /// </summary>
        int[] Points;

        public Polygon(params int[] points)
        {
            // Copies the array, so later changes to the caller's array do not affect the polygon.
            Points = (int[])points.Clone();
        }

        #region ICell Members

        public int PointCount
        {
            get
            {
                if (Points == null)
                    return 0;
                return Points.Length;
            }
        }

        public int GetPoint(int index)
        {
            return this[index];
        }

        #endregion

        #region Public methods

        public int this[int index]//implicit property
        {
            get
            {
                if (index < Points.Length && index >= 0)
                    return Points[index];

                throw new FennoniaException(this, "Index " + index + " is out of range <0, " + (PointCount - 1) + ">");
            }
            set
            {
                if (index < Points.Length && index >= 0)
                    Points[index] = value;
                else
                    throw new FennoniaException(this, "Index " + index + " is out of range <0, " + (PointCount - 1) + ">");
            }
        }

        #endregion

        #region IDataObject Members

        public void ReadData(XmlTextReader xmlTextReader)
        {
            // Indices are separated by spaces or tabs; two separators in a row give an empty item,
            // which is dropped.
            string data = xmlTextReader.ReadString().Trim();
            string[] s = data.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            Points = new int[s.Length];
            
            for(int i = 0; i < s.Length; i++)
                Points[i] = int.Parse(s[i].Trim());
        }

        public void WriteData(XmlTextWriter xmlTextWriter)
        {
            string s = "";

            for (int i = 0; i < PointCount; i++)
                s += Points[i].ToString() + " ";

            // Drops the trailing space; with no points the string stays empty.
            if (s.Length > 0)
                s = s.Substring(0, s.Length - 1);

            xmlTextWriter.WriteString(s);
        }

        public IDataObject DeepCopy()
        {
            Polygon cell = new Polygon();
            // Clones so the copy and the original share no array, which struct copying alone would
            // do.
            cell.Points = (int[])Points.Clone();
            
            return cell;
        }

        /// <summary>
        /// Rejects an empty polygon or one with a negative index; it does not check the upper bound
        /// against the grid's point count.
        /// </summary>
        public bool CheckConsistence()
        {
            if (PointCount == 0)
            {
                Console.WriteLine("Error! {0}: contains no indices.", this.GetType().Name);
                return false;
            }

            for (int i = 0; i < PointCount; i++)
            {
                if (this[i] < 0)
                {
                    Console.WriteLine("Error! {0}: point No. {1} has negative index.", this.GetType().Name, i);
                    return false;
                }
            }
            return true;
        }

        public string[] LibNames
        {
            get { return new string[] { Globals.GetLibraryName(this.GetType()) }; }
        }

        #endregion

        #region Object members

        public override string ToString()
        {
            string s = "Polygon (" + PointCount + " points): {";
            
            if(PointCount == 0)
                return s += "}";

            foreach (int p in Points)
                s += p + ", ";
            s = s.Substring(0, s.Length - 2); 

            return s + "}";
        }
        #endregion
    }

    /// <summary>
    /// Represents a n-dimensional normal defined by N elements.
    /// </summary>
    [DataObject("Represents a n-dimensional normal defined by N elements.")]
    public struct NormalND : INormal, IAttribute, Numerics.IVector, IDataObject
    {
        #region Static members

        /// <summary>
        /// Epsilon used by Equals.
        /// </summary>
        public static double Epsilon = Core.Globals.EpsilonDoubleImplicit;

        /// <summary>
        /// Tolerance on the length for CheckConsistence, far looser than Epsilon, which is used for
        /// equality.
        /// </summary>
        public static double EPSILON = 0.1;

        #endregion

        #region Private members

        double[] values;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a vector and copies coordinates.
        /// </summary>
        /// <param name="values">Array of values (copied).</param>
        public NormalND(params double[] values)
        {
            // Copies the array, so the normal does not share storage with the caller.
            this.values = (double[])values.Clone();
        }

        #endregion

        #region IDataObject members

        public void ReadData(XmlTextReader xmlTextReader)
        {
            // Fixed en-US format so '.' is always the decimal separator, whatever the system
            // culture.
            System.Globalization.CultureInfo sv = new System.Globalization.CultureInfo("en-US", false);
            System.Globalization.NumberFormatInfo format = sv.NumberFormat;

            string data = xmlTextReader.ReadString().Trim();
            // Splits only on single spaces, unlike Polygon; tabs or double spaces make
            // double.Parse fail.
            string[] s = data.Split(' ');
            values = new double[s.Length];

            for(int i = 0; i < s.Length; i++)
                values[i] = double.Parse(s[i], format);
        }


        public void WriteData(System.Xml.XmlTextWriter xmlTextWriter)
        {
            string s = "";
            System.Globalization.CultureInfo sv = new System.Globalization.CultureInfo("en-US", false);
            System.Globalization.NumberFormatInfo format = sv.NumberFormat;

            for (int i = 0; i < values.Length; i++)
                s += values[i].ToString(format) + " ";

            s = s.Substring(0, s.Length - 1);
            xmlTextWriter.WriteString(s);
        }

        public IDataObject DeepCopy()
        {
            double[] copy = new double[this.values.Length];
            this.values.CopyTo(copy, 0);

            NormalND nd = new NormalND(copy);
            return nd;
        }

        /// <summary>
        /// Checks consistence of the normal and normalizes it if needed.
        /// </summary>
        /// <returns>Always true.</returns>
        public bool CheckConsistence()
        {
            double abs = AbsValue(values);

            // Normalizes only when the length is outside [0.9, 1.1]; a length of 0.95 is accepted
            // as it is.
            if (abs < 1 - EPSILON || abs > 1 + EPSILON)
            {
                System.Console.Write("Warning! " + this.ToString() + " was normalized -> ");
                Normalize();
                System.Console.WriteLine(this.ToString());
            }

            return true;
        }
        #endregion

        #region INormal Members

        /// <summary>
        /// Accesses normal values as with an array. 
        /// </summary>
        public double[] Values
        {
            // Returns the inner array itself, so writes through it change this normal.
            get { return values; }
        }

        #endregion

        #region IVector Members

        /// <summary>
        /// Gets size of the vector.
        /// </summary>
        public int Length
        {
            get
            {
                return values.Length;
            }
        }

        /// <summary>
        /// Accesses vector values as with an array. Provides direct access to the vector.
        /// </summary>
        public double this[int index]//implicit property
        {
            get
            {
                if (index < values.Length && index >= 0)
                    return values[index];

                throw new FennoniaException(this, "Index " + index + " is out of range <0, " + (values.Length - 1) + ">");
            }
            set
            {
                if (index < values.Length && index >= 0)
                    values[index] = value;
                else
                    throw new FennoniaException(this, "Index " + index + " is out of range <0, " + (values.Length - 1) + ">");
            }
        }

        /// <summary>
        /// Returns absolute value of the vector.
        /// </summary>
        /// <returns>Absolute value of the vector.</returns>
        public double Abs()
        {
            double val = 0;

            foreach (double v in values)
                val += Math.Pow(v, 2);

            return Math.Sqrt(val);
        }

        public void Normalize()
        {
            // A zero vector gives a length of 0, and every part becomes NaN.
            double abs = AbsValue(values);

            for (int i = 0; i < values.Length; i++)
                values[i] /= abs;
        }

        /// <summary>
        /// Counts absolute value of a given vector.
        /// </summary>
        /// <param name="values">Values to count from.</param>
        /// <returns>Absolute value of the vector.</returns>
        public static double AbsValue(params double[] values)
        {
            double val = 0;

            foreach (double v in values)
                val += Math.Pow(v, 2);

            return Math.Sqrt(val);
        }

        #endregion

        #region IMVEObject Members

        public string[] LibNames
        {
            get { return new string[] { Globals.GetLibraryName(this.GetType()) }; }
        }

        #endregion

        #region Object Members

        /// <summary>
        /// Returns a string that represents a vector.
        /// </summary>
        /// <returns>String represenation of the vector.</returns>
        public override string ToString()
        {
            string s = "NormalND (" + values.Length + " dimensions): [";
            foreach (double v in values)
                s += v + "; ";
            // Drops the trailing "; "; with no values the string is too short and Substring
            // throws.
            s = s.Substring(0, s.Length - 2);
            return s + "]";
        }

        /// <summary>
        /// Indicates whether two specified objects are equal normals.
        /// </summary>
        /// <param name="a">An instance of NormalND to compare with b.</param>
        /// <param name="b">An instance of NormalND to compare with a.</param>
        /// <returns>True if a and b are equal, false otherwise.</returns>
        public static new bool Equals(object a, object b)
        {
            // Two nulls are equal; a null and a non-null object are not.
            if (a == null || b == null) return a == b;
            if (a.GetType() != typeof(NormalND) || b.GetType() != typeof(NormalND))
                return false;

            NormalND n1 = (NormalND)a;
            NormalND n2 = (NormalND)b;

            if (n1.Length != n2.Length)
                return false;

            for (int i = 0; i < n1.Length; i++)
                if (Math.Abs(n1[i] - n2[i]) > Epsilon)
                    return false;

            return true;
        }

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <param name="obj">An instance of NormalND to compare with this instance.</param>
        /// <returns>True if this instance and obj are equal, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            return Equals(this, obj);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>Hash code for this instance.</returns>
        /// <remarks>Values sizes 0 and 1 have optimized hashcode.</remarks>
        public override int GetHashCode()
        {
            // XOR of the parts' hashes; normals equal only within Epsilon can still have different
            // hash codes.
            if (Length == 0)
                return 0;

            if (Length == 1)
                return this[0].GetHashCode();

            int hashCode = this[0].GetHashCode();
            for (int i = 1; i < this.Length; i++)
                hashCode ^= this[i].GetHashCode();

            return hashCode;
        }

        #endregion

        #region Explicit cast

        public static explicit operator Normal2D(NormalND n)
        {
            // Extra parts are dropped and missing ones become 0; an empty normal throws.
            return (n.values.Length == 1) ? new Normal2D(n.values[0], 0.0) :
                new Normal2D(n.values[0], n.values[1]);
        }

        public static explicit operator Normal3D(NormalND n)
        {
            return (n.values.Length == 1) ? new Normal3D(n.values[0], 0.0, 0.0) :
                ((n.values.Length == 2) ? new Normal3D(n.values[0], n.values[1], 0.0) :
                new Normal3D(n.values[0], n.values[1], n.values[2]));
        }

        public static explicit operator Numerics.Vector2D(NormalND n)
        {
            return (n.values.Length == 1) ? new Numerics.Vector2D(n.values[0], 0.0) :
                new Numerics.Vector2D(n.values[0], n.values[1]);
        }

        public static explicit operator Numerics.Vector3D(NormalND n)
        {
            return (n.values.Length == 1) ? new Numerics.Vector3D(n.values[0], 0.0, 0.0) :
                ((n.values.Length == 2) ? new Numerics.Vector3D(n.values[0], n.values[1], 0.0) :
                new Numerics.Vector3D(n.values[0], n.values[1], n.values[2]));
        }

        public static implicit operator Numerics.VectorND(NormalND n)
        {
            // Goes through DeepCopy so the vector does not share the normal's array.
            return new Numerics.VectorND(((NormalND)(n.DeepCopy())).values);
            
        }
        #endregion

        #region Explicit cast from Vector

        public static explicit operator NormalND(Numerics.Vector2D v)
        {
            Normal2D n = (Normal2D)v;
            return new NormalND(n.Nx,n.Ny);
        }

        public static explicit operator NormalND(Numerics.Vector3D v)
        {
            Normal3D n = (Normal3D)v;
            return new NormalND(n.Nx,n.Ny,n.Nz);
        }

        /// <summary>
        /// Scales the given vector to length 1; a zero vector gives NaN parts.
        /// </summary>
        public static explicit operator NormalND(Numerics.VectorND v)
        {
            //normalizovat, protoze se nevi, zda se jedna normalu!
            double val = 0;
            foreach (double vVal in v.Values)
                val += Math.Pow(vVal, 2);
            val = Math.Sqrt(val);

            NormalND n = new NormalND(((Numerics.VectorND)(v.DeepCopy())).Values);
            for (int i = 0; i < n.Values.Length; i++)
                n.Values[i] = n.Values[i] / val;
            
            return n;
        }
        #endregion

        #region Operator ==, !=

        public static bool operator ==(NormalND a, NormalND b)
        {
            return Equals(a, b);
        }

        public static bool operator !=(NormalND a, NormalND b)
        {
            return !(a == b);
        }

        #endregion
    }
}
