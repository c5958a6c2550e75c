/*
 * Adds two scalar inputs: the constructor registers in-ports a and b and out-port c, and Execute
 * reads both, writes their sum into field c and sends it out on port c.
 */
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics
{
    [ModuleInfo("Jan Novak",
    "Provede součet dvou čísel a a b. (c = a + b)")]
    [PortInfo("a", "sčítanec")]
    [PortInfo("b", "sčítanec")]
    [PortInfo("c", "výsledek")]
    public class Summation : Module
    {   
        #pragma warning disable 169
        private Scalar c;
        #pragma warning restore 169

        public Summation()
        {
            this.AddInPort("a", typeof(Scalar));
            this.AddInPort("b", typeof(Scalar));
            this.AddOutPort("c",typeof(Scalar));
        }

        public override void Execute()
        {
            // The casts assume both inputs hold Scalar values, matching the types registered in
            // the constructor.
            Scalar a =(Scalar) this.GetInput("a");
            Scalar b =(Scalar) this.GetInput("b");
            c.Value = a.Value + b.Value;
            this.SetOutput("c", c);
        }
    }
}
