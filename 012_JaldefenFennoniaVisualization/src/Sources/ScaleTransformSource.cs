using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization.Sources {
    /// <summary>
    /// Constructs the simple transformation matrix that only scales by the specified value. 
    /// </summary>
    [PortInfo("Transform matrix", "The resulting transform matrix (Transform3D).")]
    [PortInfo("Scale factor", "A scalar value taht will be used as the uniform scale factor.")]
    internal class ScaleTransformSource : Module {
        
        Transform3D result;

        bool resultSet;

        /// <summary>
        /// Default constructor. Creates the ports. 
        /// </summary>
        public ScaleTransformSource() {            
            AddInPort("Scale factor", typeof(Scalar));
            AddOutPort("Transform matrix", typeof(Transform3D));
        }         

        /// <summary>
        /// Performs computation of the module. It must use GetInput method to retireve the
        /// data on the input port and it should only use SetOutput method to set output. 
        /// </summary>
        /// <exception cref="FennoniaException">Something gone wrong during the execution. </exception>
        public override void Execute() {
            // The transform is rebuilt when the input data changed or no result exists yet.
            // Otherwise the cached matrix is sent again with the extra flag set to true.
            if (!IsAllDataSame() || !resultSet) {
                Scalar scale = (Scalar)GetInput("Scale factor");

                result = new Transform3D();
                // A uniform scale uses the same factor on all three axes. For example, a scale of
                // 2 doubles every coordinate.
                result.SetScale((double)scale, (double)scale, (double)scale);

                SetOutput("Transform matrix", result);
                resultSet = true;
            }
            else {
                SetOutput("Transform matrix", result, true);
            }
        }
    }
}
