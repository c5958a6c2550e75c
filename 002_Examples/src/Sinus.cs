using System;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Examples
{
    /// <summary>
    /// Modul počítající sinus ze zadané hodnoty. Vstup a výstup je skalární hodnota (reálné číslo).
    /// </summary>
    [PortInfo("in", "Independent variable"),
    PortInfo("out", "Dependent variable")
    ]
    public class Sinus : Module
    {
        private Scalar y = new Scalar();

        public Sinus()
        {
            // pojmenované porty
            this.AddInPort("in", typeof(Scalar));
            this.AddOutPort("out", typeof(Scalar));
        }

        /// <summary>
        /// Recomputes on every call and reuses the same Scalar instance as output, so consumers see
        /// the value change in place.
        /// </summary>
        public override void Execute()
        {
            Scalar x = (Scalar)this.GetInput("in");
            // Input is taken as radians, since Math.Sin is used.
            y.Value = Math.Sin(x.Value);        // samotný výpočet, není nic složitého
            this.SetOutput("out", y);
        }
    }
}
