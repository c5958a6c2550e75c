using System;
using System.ComponentModel;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics {
  /// <summary>
  /// Module for generating Complex objects.
  /// </summary>
  [PortInfo("Complex", "Resulting Complex")]
  public class ComplexSource : Module {

    /// <summary>
    /// Holds the last produced value so a skipped run can resend it.
    /// </summary>
    Complex output;
    double real = 0, imag = 0;

    /// <summary>
    /// Real part of Complex number.
    /// </summary>
    [Description("Real part of complex number that will be used as output of the module")]
    public double Real {
      get {
        return real;
      }
      set {
        real = value;
      }
    }

    /// <summary>
    /// Imaginary part of Complex number.
    /// </summary>
    [Description("Imaginary part of complex number that will be used as output of the module")]
    public double Imag {
      get {
        return imag;
      }
      set {
        imag = value;
      }
    }

    /// <summary>
    /// when true, random values will be used instead of setting in GUI.
    /// </summary>
    [Description("Generate random Integer")]
    [Category("Random")]
    public bool Randomize {
      get {
        return randomize;
      }
      set {
        randomize = value;
      }
    }

    /// <summary>
    /// The actual random number generator to be used.
    /// </summary>
    Random r = new Random();

    /// <summary>
    /// if random < 0, then random generator is initialized based on current time.
    /// thus, generated numbers will be random.
    /// if random seed is >= 0, sequence is repeatable.
    /// </summary>
    [Category("Random")]
    [Description("Random seed")]
    public int RandomSeed {
      get {
        return randomSeed;
      }
      set {
        randomSeed = value;
        // A negative seed gives a time-seeded generator; zero or more gives a repeatable sequence.
        // Assigning any seed restarts the sequence.
        if(randomSeed < 0)
          r = new Random();
        else
          r = new Random(randomSeed);
      }
    }

    private bool randomize = false;
    /// <summary>
    /// Until RandomSeed is assigned, the generator field stays time-seeded even though this shows
    /// 0.
    /// </summary>
    private int randomSeed = 0;


    /// <summary>
    /// This property specify, whether module recalculates output, when output is up-to-date and nothing in the
    /// parameters of the module or input has changed.
    /// </summary>
    [Category("Execution")]
    [Description("Force execution when nothing changed.")]
    public bool ForceExecution {
      get {
        return forceExecution;
      }
      set {
        forceExecution = value;
      }
    }
    bool forceExecution = false;

    /// <summary>
    /// The only ComplexSource constructor. Adds one output port.
    /// </summary>
    public ComplexSource() {
      AddOutPort("Complex", typeof(Complex));
    }


    /// <summary>
    /// Provides output information and processes random number generation.
    /// </summary>
    public override void Execute() {
      // Skipping depends only on user settings, so a random source repeats its last value unless
      // ForceExecution is set.
      if(IsAllUserSettingsSame() && !forceExecution) {
        WriteDebug("Skip execution", "nothing changed");
        ProgressInfo(1);
        SetOutput("Complex", output, true);
        return;
      }
      if(randomize) {
        // Both parts are drawn from [0, 1), with the real part drawn first.
        output = new Complex(r.NextDouble(), r.NextDouble());
        ProgressInfo(1);
        SetOutput("Complex", output);
      } else {
        output = new Complex(real, imag);
        ProgressInfo(1);
        SetOutput("Complex", output);
      }
    }

  }
}
