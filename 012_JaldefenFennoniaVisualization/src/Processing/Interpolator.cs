/*
 * Serves as the base for interpolators that sample grid data at arbitrary 3D points. Subclasses
 * implement IsOut, InterpolateAtPoint and Compute, and the protected helpers blend neighbouring
 * samples of one data type, either linearly or cubically. Every helper casts its IDataObject
 * arguments to one concrete type, so passing a mix of types makes a cast throw. The 2DTo3D
 * variants lift 2D vectors into the XZ plane with Y set to zero, which is the same axis mapping
 * the stream tracer uses for 2D grids.
 */
using System.Diagnostics.CodeAnalysis;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;



namespace Jaldefen.Fennonia.Visualization.Processing
{
  /// <summary>
  /// Instances can only be built through subclasses because the constructor is protected; the
  /// stream tracer creates Interpolator2D and Interpolator3D objects and uses them through this
  /// type.
  /// </summary>
  [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
  internal abstract class Interpolator
  {
    #region Protected Delegates

    /// <summary>
    /// Has the same signature as the Cubic* helpers: four consecutive samples, plus a parameter
    /// that gives b at 0 and c at 1.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
    protected delegate IDataObject Cubic(IDataObject a,
      IDataObject b, IDataObject c, IDataObject d, double dif);

    [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
    protected delegate IDataObject InterpolateAt(Point3D point);

    /// <summary>
    /// Has the same signature as the Lerp* helpers, where d = 0 yields first and d = 1 yields
    /// second.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
    protected delegate IDataObject Lerp(IDataObject first,
      IDataObject second, double d);

    #endregion Protected Delegates
    #region Public Methods

    /// <summary>
    /// The stream tracer ends a tracing direction as soon as this returns true for a newly stepped
    /// point.
    /// </summary>
    public abstract bool IsOut(Point3D point);

    public abstract IDataObject InterpolateAtPoint(Point3D point);

    public abstract UniformDataArray Compute(UniformDataArray points);
    #endregion Public Methods
    #region Protected Methods

    protected IDataObject LerpScalar(IDataObject first, 
      IDataObject second, double d)
    {
      return (Scalar)((Scalar)first + ((Scalar)second - (Scalar)first) * (Scalar)d);
    }

    protected IDataObject LerpInteger(IDataObject first, 
      IDataObject second, double d)
    {
      // Only the scaled difference is cast to int before it is added to first. When that product
      // is a double, the cast truncates toward zero: first 2, second 5 and d 0.5 give 2 + (int)1.5
      // = 3.
      return (Integer)(((Integer)first) + (int)(((Integer)second - (Integer)first) * d));
    }

    protected IDataObject LerpPoint2D(IDataObject first, 
      IDataObject second, double d)
    {
      return ((Point2D)first + ((Point2D)second - (Point2D)first) * d);
    }

    protected IDataObject LerpPoint3D(IDataObject first, 
      IDataObject second, double d)
    {
      return ((Point3D)first + ((Point3D)second - (Point3D)first) * d);
    }

    protected IDataObject LerpVector2D(IDataObject first, 
      IDataObject second, double d)
    {
      Vector2D start = (Vector2D)first;
      Vector2D end = (Vector2D)second;
      return new Vector2D(
        start.X + (end.X - start.X) * d,
        start.Y + (end.Y - start.Y) * d);
    }

    protected IDataObject LerpVector2DTo3D(IDataObject first, 
      IDataObject second, double d)
    {
      // The 3D path is taken only when both arguments are Vector3D. Otherwise both are cast to
      // Vector2D, and the 2D Y becomes the 3D Z.
      if (first is Vector3D && second is Vector3D)
      {
        return LerpVector3D(first, second, d);
      }
      Vector2D start = (Vector2D)first;
      Vector2D end = (Vector2D)second;
      return new Vector3D(
        start.X + (end.X - start.X) * d,
        0.0,
        start.Y + (end.Y - start.Y) * d);
    }

    protected IDataObject LerpVector3D(IDataObject first, 
      IDataObject second, double d)
    {
      Vector3D start = (Vector3D)first;
      Vector3D end = (Vector3D)second;
      return new Vector3D(
        start.X + (end.X - start.X) * d,
        start.Y + (end.Y - start.Y) * d,
        start.Z + (end.Z - start.Z) * d);
    }

    /// <summary>
    /// Evaluates q·diff³ + r·diff² + s·diff + t, a cubic that equals b at diff 0 and c at diff 1,
    /// because q + r + s + t reduces to a2. Example: samples 0, 1, 2, 3 give q = 2, r = -3, s = 2
    /// and t = 1, so diff 0.5 yields 0.25 - 0.75 + 1 + 1 = 1.5, and evenly spaced data stays
    /// linear.
    /// </summary>
    protected IDataObject CubicScalar(IDataObject a, 
      IDataObject b, IDataObject c, IDataObject d, double diff)
    {
      double a0 = (double)(Scalar)a;
      double a1 = (double)(Scalar)b;
      double a2 = (double)(Scalar)c;
      double a3 = (double)(Scalar)d;
      double diffsq = diff * diff;
      double q = ((a3 - a2) - a0) + a1;
      double r = ((a0 - a1) - q);
      double s = a2 - a0;
      double t = a1;
      return (Scalar)((q * diff * diffsq) + (r * diffsq) + (s * diff) + t);
    }

    protected IDataObject CubicInteger(IDataObject a,
      IDataObject b, IDataObject c, IDataObject d, double diff)
    {
      int a0 = (int)(Integer)a;
      int a1 = (int)(Integer)b;
      int a2 = (int)(Integer)c;
      int a3 = (int)(Integer)d;
      double diffsq = diff * diff;
      // The four coefficients are whole numbers. Only the final sum is a double, and the int cast
      // truncates it toward zero.
      int q = ((a3 - a2) - a0) + a1;
      int r = ((a0 - a1) - q);
      int s = a2 - a0;
      int t = a1;
      return (Integer)(int)((q * diff * diffsq) + (r * diffsq) + (s * diff) + t);
    }

    protected IDataObject CubicPoint2D(IDataObject a, 
      IDataObject b, IDataObject c, IDataObject d, double diff)
    {
      Point2D a0 = (Point2D)a;
      Point2D a1 = (Point2D)b;
      Point2D a2 = (Point2D)c;
      Point2D a3 = (Point2D)d;
      double diffsq = diff * diff;
      Point2D q = ((a3 - a2) - a0) + a1;
      Point2D r = ((a0 - a1) - q);
      Point2D s = a2 - a0;
      Point2D t = a1;
      return ((q * diff * diffsq) + (r * diffsq) + (s * diff) + t);
    }

    protected IDataObject CubicPoint3D(IDataObject a, 
      IDataObject b, IDataObject c, IDataObject d, double diff)
    {
      Point3D a0 = (Point3D)a;
      Point3D a1 = (Point3D)b;
      Point3D a2 = (Point3D)c;
      Point3D a3 = (Point3D)d;
      double diffsq = diff * diff;
      Point3D q = ((a3 - a2) - a0) + a1;
      Point3D r = ((a0 - a1) - q);
      Point3D s = a2 - a0;
      Point3D t = a1;
      return ((q * diff * diffsq) + (r * diffsq) + (s * diff) + t);
    }

    protected IDataObject CubicVector2D(IDataObject a, 
      IDataObject b, IDataObject c, IDataObject d, double diff)
    {
      // The vectors are converted to Point2D so point arithmetic can be reused, and the result is
      // converted back to Vector2D.
      Point2D a0 = (Point2D)(Vector2D)a;
      Point2D a1 = (Point2D)(Vector2D)b;
      Point2D a2 = (Point2D)(Vector2D)c;
      Point2D a3 = (Point2D)(Vector2D)d;
      double diffsq = diff * diff;
      Point2D q = ((a3 - a2) - a0) + a1;
      Point2D r = ((a0 - a1) - q);
      Point2D s = a2 - a0;
      Point2D t = a1;
      return (Vector2D)((q * diff * diffsq) + (r * diffsq) + (s * diff) + t);
    }

    protected IDataObject CubicVector2DTo3D(IDataObject a, 
      IDataObject b, IDataObject c, IDataObject d, double diff)
    {
      // Only a is checked here; b, c and d must match its type, or their casts throw.
      if (a is Vector3D)
      {
        return CubicVector3D(a, b, c, d, diff);
      }
      Vector2D v = (Vector2D)CubicVector2D(a, b, c, d, diff);
      return new Vector3D(v.X, 0, v.Y);
    }

    protected IDataObject CubicVector3D(IDataObject a, 
      IDataObject b, IDataObject c, IDataObject d, double diff)
    {
      Point3D a0 = (Point3D)(Vector3D)a;
      Point3D a1 = (Point3D)(Vector3D)b;
      Point3D a2 = (Point3D)(Vector3D)c;
      Point3D a3 = (Point3D)(Vector3D)d;
      double diffsq = diff * diff;
      Point3D q = ((a3 - a2) - a0) + a1;
      Point3D r = ((a0 - a1) - q);
      Point3D s = a2 - a0;
      Point3D t = a1;
      return (Vector3D)((q * diff * diffsq) + (r * diffsq) + (s * diff) + t);
    }
    #endregion Protected Methods
    #region Construction

    protected Interpolator()
    {
    }
    #endregion Construction
  }
}
