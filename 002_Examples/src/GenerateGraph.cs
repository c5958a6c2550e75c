/*
 * Samples a dependent value numSamps times and emits all samples as one VectorND on "graph". For
 * each index it publishes the index on "Sample number", pulls a new "y" through UpdateInput and
 * reads it. The index must be set before "y" is updated so that the value read belongs to that
 * index.
 */
using System.ComponentModel;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Core;

namespace Examples
{
    [PortInfo("y", "Input dependent variable."),
    PortInfo("graph", "Output generated graph."),
    PortInfo("x", "Output indepenedent variable.")]
    public class GenerateGraph : Module
    {
        int numSamps = 100;
        [Description("Number of asked samples.")]
        public int NumSamps
        {
            get { return numSamps; }
            // Zero or negative counts throw and leave the previous count in place.
            set { if (value > 0) numSamps = value; else throw new FennoniaException(this, "Number of samples must be positive."); }
        }
        
        public GenerateGraph()
        {
            this.AddOutPort("graph", typeof(VectorND));
            this.AddOutPort("Sample number", typeof(Integer), false);
            this.AddInPort("y",typeof(Scalar),true,false);
        }

        public override void Execute()
        {
            // Sized anew on each run, so a changed NumSamps takes effect on the next Execute.
            VectorND graph = new VectorND(new double[numSamps]);
            Integer number;
            // One Integer is mutated and re-sent on each iteration instead of being allocated per
            // sample.
            number = new Integer();
            Scalar y;

            for (int i = 0; i < numSamps; i++)
            {
                number.Value = i;
                this.SetOutput("Sample number",number);
                this.UpdateInput("y");
                y = (Scalar)this.GetInput("y");
                graph[i] = y.Value;
                
            }
            this.SetOutput("graph", graph);
        }



    }
}
