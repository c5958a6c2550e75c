/*
 * A two-component value type that carries a 2D vector between modules. It writes itself to XML as
 * two space-separated numbers, exposes its components through indices 0 and 1, and compares with a
 * per-component tolerance held in the shared static Epsilon. Implicit conversions widen it to
 * Vector3D (with Z = 0) or to VectorND, so code written for those types also accepts a Vector2D.
 * Because it is a struct, both assignment and DeepCopy produce independent copies.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Globalization;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics {
  /// <summary>
  /// This structure represents a 2D vector defined by two elements - X and Y.
  /// </summary>
  [Core.DataObject("This structure represents a 2D vector defined by two elements - X and Y.")]
  public struct Vector2D : IVector, IDataObject {

    /// <summary>
    /// This field defines "equality" region of two double variables.
    /// </summary>
    public static double Epsilon = Globals.EpsilonDoubleImplicit;

    double x, y;

    /// <summary>
    /// First element X (component)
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
    /// Second element Y (component)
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
    /// Constructor which allows to directly specify vector elements.
    /// </summary>
    /// <param name="vx">First element X.</param>
    /// <param name="vy">Second element Y.</param>
    public Vector2D(double vx, double vy) {
      x = vx;
      y = vy;
    }

    #region IDataObject impl.

    /// <summary>
    /// Reads the element's text as "X Y". The text is split on single spaces, and only the first
    /// two tokens are used.
    /// </summary>
    public void ReadData(XmlTextReader xmlTextReader) {
      string text = xmlTextReader.ReadString().Trim();
      string[] arr = text.Split(" ".ToCharArray());
      X = Double.Parse(arr[0], Globals.nfi);
      Y = Double.Parse(arr[1], Globals.nfi);
    }

    /// <summary>
    /// The en-US format always writes '.' as the decimal separator, whatever the current culture.
    /// Example: (1.5, -2) is written as "1.5 -2".
    /// </summary>
    public void WriteData(XmlTextWriter xmlTextWriter) {
      NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
      xmlTextWriter.WriteString(X.ToString(nfi) + " " + Y.ToString(nfi));
    }

    public IDataObject DeepCopy() {
      return new Vector2D(X, Y);
    }

    public bool CheckConsistence() {
      return true;
    }

    #endregion

    #region IVector impl.

    public double Abs() {
      return Math.Sqrt(X * X + Y * Y);
    }

    /// <summary>
    /// Index 0 maps to X and index 1 maps to Y. Any other index, for example 2 or -1, throws
    /// IndexOutOfRangeException, both when reading and when writing.
    /// </summary>
    public double this[int index] {
      get {
        switch(index) {
          case 0:
            return this.X;
          case 1:
            return this.Y;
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
        return 2;
      }
    }

    /// <summary>
    /// Libraries where this object is defined.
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
    /// modifies inherited function.
    /// </summary>
    /// <returns></returns>
    public override string ToString() {
      return "Vector2D: [" + X + "; " + Y + "]";
    }

    /// <summary>
    /// Two values are equal only when both are boxed Vector2D and each component differs by at most
    /// Epsilon. Example: (1, 2) equals (1, 2 + Epsilon), but a null or any other type gives false.
    /// </summary>
    public static bool Equals(object a, object b) {
      if(a == null || b == null)
        return false;
      // The exact type check means a Vector2D never equals a Vector3D, even one with Z = 0.
      if(a.GetType() != typeof(Vector2D) || b.GetType() != typeof(Vector2D))
        return false;
      return Math.Abs(((Vector2D)a).X - ((Vector2D)b).X) <= Epsilon
        && Math.Abs(((Vector2D)a).Y - ((Vector2D)b).Y) <= Epsilon;
    }

    public override bool Equals(object obj) {
      return Equals(this, obj);
    }

    /// <summary>
    /// Combines the exact bit-level hashes of X and Y with XOR, so the components' order does not
    /// affect the result. For example, (1, 2) and (2, 1) hash the same.
    /// </summary>
    public override int GetHashCode() {
      return X.GetHashCode() ^ Y.GetHashCode();
    }

    /// <summary>
    /// Widening conversion: the new Z component is set to 0.
    /// </summary>
    public static implicit operator Vector3D(Vector2D v) {
      return new Vector3D(v.X, v.Y, 0);
    }

    public static implicit operator VectorND(Vector2D v) {
      return new VectorND(new double[] { v.X, v.Y });
    }

    /// <summary>
    /// Goes through the static Equals, so == uses the Epsilon tolerance rather than exact equality,
    /// and != is its negation.
    /// </summary>
    public static Boolean operator ==(Vector2D a, Vector2D b) {
      return Equals(a, b);
    }

    public static Boolean operator !=(Vector2D a, Vector2D b) {
      return !(a == b);
    }

    #endregion
  }

}
