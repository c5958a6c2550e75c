/*
 * Appends one Scalar as a new last coordinate to an IPoint and outputs the resulting PointND. The
 * point is rebuilt only when IsAllDataSame returns false or nothing is cached yet; otherwise the
 * cached point is sent again.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;


namespace Jaldefen.Fennonia.Visualization {
    internal class CoordinateAdder : Module {
        private PointND result;
        public CoordinateAdder() {
            AddInPort("Point", typeof(IPoint));
            AddInPort("New Coordinate", typeof(Scalar));

            AddOutPort("Enlarged Point", typeof(PointND));
        }

        public override void Execute() {
            if (!IsAllDataSame() || result == (PointND)null) {
                IPoint p = (IPoint)GetInput("Point");

                result = new PointND(p.Length + 1);
                for (int i = 0; i < p.Length; i++) {
                    result[i] = p[i];
                }
                Scalar c = (Scalar)GetInput("New Coordinate");
                // The new coordinate goes at index p.Length, so (1, 2) with 5 becomes (1, 2, 5).
                result[result.Length - 1] = c.Value;

                SetOutput("Enlarged Point", result);
            } else {
                SetOutput("Enlarged Point", result);
            }
        }
    }
}
