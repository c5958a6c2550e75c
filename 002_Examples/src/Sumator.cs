/*
 * Adds the values of scalar inputs A and B and publishes the sum, reusing the last result when
 * neither input changed.
 */
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Examples
{
    [ModuleInfo("Casey Lane", "Sample module. It sums two input numbers.", 
        Category="Example", IconName="Sumator.ico")]
    
    [PortInfo("A", "Input number A")]
    [PortInfo("B", "Input number B")]
    [PortInfo("Sum","Sum of numbers A + B")]
    public class Sumator : Module
    {
        /// <summary>
        /// A single Scalar instance is created in the constructor; each recompute overwrites its
        /// Value, so Sum always refers to the same object.
        /// </summary>
        Scalar sum;

        /// <summary>
        /// Konstruktor modulu
        /// </summary>
        public Sumator()
            : base()
        {
            // Vstupni porty
            AddInPort("A", typeof(Scalar));
            AddInPort("B", typeof(Scalar));

            // Vystupni porty
            AddOutPort("Sum", typeof(Scalar));


            sum = new Scalar();
        }



        /// <summary>
        /// Hlavni vypocetni metoda
        /// </summary>
        public override void Execute()
        {
            // Ziskani vstupnich dat
            Scalar a = (Scalar)GetInput("A");
            Scalar b = (Scalar)GetInput("B");

            // Prints the trace flag on every Execute, whether or not a recompute happens.
            Console.WriteLine("Globals.useTrace = " + Globals.useTrace);

            // Recomputes when either input changed. Otherwise it sends the stored sum with true,
            // marking it as the previous round's result.
            if (IsDataSame("A") && IsDataSame("B"))
            {

                // nepocita se, pouzije se minule vypocitany vystup
                SetOutput("Sum", sum, true);
            }
            else
            {
                sum.Value = a.Value + b.Value;
                SetOutput("Sum", sum, false);
            }
        }
    }
}
