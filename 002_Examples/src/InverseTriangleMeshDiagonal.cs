/*
 * Outputs the reciprocal of the input mesh's bounding-box MaxDiag as a Scalar. The value is cached
 * in result. It is recomputed when IsAllDataSame reports false or nothing has been computed yet.
 * Otherwise the cached Scalar is re-sent with SetOutput's extra true flag.
 */
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Core;

namespace Examples
{
    [PortInfo("Mesh","Input mesh that will be used."),
    PortInfo("Inverse diagonal","A scalar value that is equal to 1/(length of body diagonal) of the input mesh")]
    internal class InverseTriangleMeshDiagonal : Module
    {
        private Scalar result;

        /// <summary>
        /// Forces the first Execute to compute, because result is still null then.
        /// </summary>
        private bool resultSet=false;

		public InverseTriangleMeshDiagonal()
        {
            this.AddInPort("Mesh", typeof(TriangleMesh));
            this.AddOutPort("Inverse diagonal", typeof(Scalar));
        }

        public override void Execute()
        {
            if (!IsAllDataSame()|| !resultSet)
            {
				TriangleMesh input =
				 (TriangleMesh)this.GetInput("Mesh");
                BoundingBox bBox = input.BoundingBox;
                double length = bBox.MaxDiag;
                // Example: a MaxDiag of 4.0 gives 0.25; a MaxDiag of zero gives infinity in double
                // arithmetic.
                length = 1.0 / length;
                result = new Scalar(length);
                this.SetOutput("Inverse diagonal", result);
                resultSet = true;
            }
            else
            {
                this.SetOutput("Inverse diagonal", result, true);
            }
        }
    }
}
