/*
 * A three-component value type that carries a 3D vector between modules. It writes itself to XML
 * as three space-separated en-US numbers, exposes its components through indices 0 to 2, and
 * compares with a per-component tolerance held in the shared static Epsilon. The TypeConverter
 * attribute connects it to Vector3DConverter for conversions in designers and property grids. It
 * converts implicitly to VectorND, but only explicitly to Vector2D, because that conversion loses
 * Z.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Globalization;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics {
  /// <summary>
  /// This structure represents a 3D vector defined by three elements - X, Y and Z.
  /// </summary>
  [Core.DataObject("This structure represents a 3D vector defined by three elements - X, Y and Z.")]
  [TypeConverter(typeof(Vector3DConverter))]
  public struct Vector3D : IVector, IDataObject {

    /// <summary>
    /// This field defines "equality" region of two double variables.
    /// </summary>
    public static double Epsilon = Globals.EpsilonDoubleImplicit;

    double x, y, z;

    /// <summary>
    /// First element
    /// </summary>
    public double X {
      get {
        return x;
      }
      set {
        x = value;
      }
    }

    /// <summary>
    /// Second element
    /// </summary>
    public double Y {
      get {
        return y;
      }
      set {
        y = value;
      }
    }

    /// <summary>
    /// Third element
    /// </summary>
    public double Z {
      get {
        return z;
      }
      set {
        z = value;
      }
    }

    public Vector3D(double vx, double vy, double vz) {
      x = vx;
      y = vy;
      z = vz;
    }

    #region IDataObject impl.

    /// <summary>
    /// Parses the text "X Y Z" with the en-US format, so '.' must be the decimal separator. The
    /// text is split on single spaces, and tokens after the third are ignored. Example: "1 2.5 -3"
    /// gives (1, 2.5, -3).
    /// </summary>
    public void ReadData(XmlTextReader xmlTextReader) {
      NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
      string text = xmlTextReader.ReadString().Trim();
      string[] arr = text.Split(" ".ToCharArray());
      X = Double.Parse(arr[0], nfi);
      Y = Double.Parse(arr[1], nfi);
      Z = Double.Parse(arr[2], nfi);
    }

    /// <summary>
    /// Writes the same layout that ReadData expects, so the written text can be read back. Example:
    /// (1, 2.5, -3) is written as "1 2.5 -3".
    /// </summary>
    public void WriteData(XmlTextWriter xmlTextWriter) {
      NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
      xmlTextWriter.WriteString(X.ToString(nfi) + " " + Y.ToString(nfi) + " " + Z.ToString(nfi));
    }

    public IDataObject DeepCopy() {
      return new Vector3D(X, Y, Z);
    }

    public bool CheckConsistence() {
      return true;
    }

    #endregion

    #region IVector impl.

    public double Abs() {
      return Math.Sqrt(X * X + Y * Y + Z * Z);
    }

    /// <summary>
    /// Index 0 maps to X, 1 to Y and 2 to Z. Any other index throws IndexOutOfRangeException, both
    /// when reading and when writing.
    /// </summary>
    public double this[int index] {
      get {
        switch(index) {
          case 0:
            return this.X;
          case 1:
            return this.Y;
          case 2:
            return this.Z;
          default:
            throw new IndexOutOfRangeException(GetType().FullName + ": Dimension exceeded.");
        }
      }
      set {
        switch(index) {
          case 0:
            this.X = value;
            break;
          case 1:
            this.Y = value;
            break;
          case 2:
            this.Z = value;
            break;
          default:
            throw new IndexOutOfRangeException(GetType().FullName + ": Dimension exceeded.");
        }
      }
    }


    /// <summary>
    /// Dimension of vector
    /// </summary>
    [Browsable(false)]
    public int Length {
      get {
        return 3;
      }
    }

    /// <summary>
    /// Libraries where is this object defined.
    /// </summary>
    [Browsable(false)]
    public string[] LibNames {
      get {
        return new string[] { Globals.GetLibraryName(this.GetType()) };
      }
    }
    #endregion

    #region Equals

    /// <summary>
    /// Modifies inherited method
    /// </summary>
    /// <returns></returns>
    public override string ToString() {
      return "Vector3D: [" + X + "; " + Y + "; " + Z + "]";
    }

    /// <summary>
    /// Equal only when both arguments are boxed Vector3D and every component lies within Epsilon of
    /// its counterpart. A null or any other type, including Vector2D, gives false.
    /// </summary>
    public static bool Equals(object a, object b) {
      if(a == null || b == null)
        return false;
      if(a.GetType() != typeof(Vector3D) || b.GetType() != typeof(Vector3D))
        return false;
      return Math.Abs(((Vector3D)a).X - ((Vector3D)b).X) <= Epsilon
        && Math.Abs(((Vector3D)a).Y - ((Vector3D)b).Y) <= Epsilon
        && Math.Abs(((Vector3D)a).Z - ((Vector3D)b).Z) <= Epsilon;
    }

    public override bool Equals(object obj) {
      return Equals(this, obj);
    }

    /// <summary>
    /// XOR of the exact component hashes, so vectors whose components are permutations of each
    /// other, such as (1, 2, 3) and (3, 2, 1), hash the same.
    /// </summary>
    public override int GetHashCode() {
      return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
    }

    /// <summary>
    /// Explicit because it drops Z. Example: (1, 2, 3) becomes (1, 2).
    /// </summary>
    public static explicit operator Vector2D(Vector3D v) {
      return new Vector2D(v.X, v.Y);
    }

    /// <summary>
    /// Copies the components in the order X, Y, Z into a three-element VectorND.
    /// </summary>
    public static implicit operator VectorND(Vector3D v) {
      return new VectorND(new double[] { v.X, v.Y, v.Z });
    }

    public static Boolean operator ==(Vector3D a, Vector3D b) {
      return Equals(a, b);
    }

    public static Boolean operator !=(Vector3D a, Vector3D b) {
      return !(a == b);
    }


    #endregion
  }

}
