/*
 * Turns an Integer input into a Scalar output as Value * A + B. The last result is cached, and
 * Execute recomputes it only when A or B changed or the input data differs; otherwise it re-sends
 * the cached value flagged as unchanged.
 */
using System.ComponentModel;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics {
  [PortInfo("Output", "Output Scalar value")]
  [PortInfo("Input", "Input FennoniaInt value")]
  public class LinearTransform : Module {

    double result = 0;
    /// <summary>
    /// Starts true so the first Execute always computes; either setter sets it again, and a
    /// successful computation clears it.
    /// </summary>
    bool paramsChanged = true;
    double a = 1;
    double b = 0;

    /// <summary>
    /// The multiplier value
    /// </summary>
    [Description("Specifies the multiplier in the linear transform")]
    public double A {
      get {
        return a;
      }
      set {
        this.a = value;
        paramsChanged = true;
      }
    }

    /// <summary>
    /// The absolute part value
    /// </summary>
    [Description("Specifies the absolute part of the linear transform")]
    public double B {
      get {
        return b;
      }
      set {
        this.b = value;
        paramsChanged = true;
      }
    }

    public LinearTransform() {
      AddInPort("Input", typeof(Integer));
      AddOutPort("Output", typeof(Scalar));
    }

    public override void Execute() {
      if(!paramsChanged && IsAllDataSame()) {
        SetOutput("Output", new Scalar(result), true);
        return;
      } else {
        Integer data = (Integer)GetInput("Input");
        // Example: input Value 3 with A = 2 and B = 1 gives 3 * 2 + 1 = 7.
        result = data.Value * a + b;
        SetOutput("Output", new Scalar(result));
        paramsChanged = false;
      }
    }

  }
}
