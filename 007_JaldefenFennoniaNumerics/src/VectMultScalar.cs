/*
 * Multiplies each component of a Vector2D input by a Scalar input. When neither input changed, the
 * previously computed result is re-sent with the unchanged flag instead of being recomputed.
 */
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics {
  [PortInfo("result", "result")]
  [PortInfo("vector", "vektor")]
  [PortInfo("scalar", "scalar value")]
  public class VectMultScalar : Module {

    Vector2D result = new Vector2D();

    public VectMultScalar() {
      AddInPort("scalar", typeof(Scalar));
      AddInPort("vector", typeof(Vector2D));
      AddOutPort("result", typeof(Vector2D));
    }

    public override void Execute() {   
      if(IsAllDataSame()) {
        SetOutput("result", result, true);
      } else {
        Scalar s = (Scalar)GetInput("scalar");
        Vector2D v = (Vector2D)GetInput("vector");
        // Example: vector (2, -1) times scalar 3 gives (6, -3).
        result.X = v.X * s.Value;
        result.Y = v.Y * s.Value;
        SetOutput("result", result);
      }
    }

  }
}
