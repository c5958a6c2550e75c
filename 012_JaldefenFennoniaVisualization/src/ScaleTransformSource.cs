//****************************************************************************
//* VisScaleTransformSource.cs
//*
//* Creates a stadnard Transform3D and fills it with a scale.
//****************************************************************************
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization
{
	/// <summary>
	/// A module that represents a source of a uniform scale matrix. The scale coefficient
	/// will be read from the Scale factor input.
	/// </summary>
    [ModuleInfo("Jan Novak", "A module that represents a source of a uniform scale matrix. The scale coefficient "+
    "will be read from the Scale factor input.")]
    [PortInfo("Scale factor", "A scalar value taht will be used as the uniform scale factor.")]
    [PortInfo("Transform matrix", "The resulting transform matrix (Transform3D).")]
    class ScaleTransformSource:Module {
        private Transform3D result;
        /// <summary>
        /// The flag forces the first build, since IsAllDataSame alone cannot tell that no result
        /// exists yet.
        /// </summary>
        private bool resultSet = false;
        
        public ScaleTransformSource()
        {
            AddInPort("Scale factor", typeof(Scalar));
            AddOutPort("Transform matrix", typeof(Transform3D));
        }

        public override void Execute()
        {
            if (!IsAllDataSame() || !resultSet) {
                Scalar factor = (Scalar)GetInput("Scale factor");
                result = new Transform3D();
                // The same factor is used on all three axes. It is converted to float for
                // SetScale.
                result.SetScale((float)factor, (float)factor, (float)factor);
                SetOutput("Transform matrix", result);
                resultSet = true;
            } else {
                SetOutput("Transform matrix", result, true);
            }
        }
    }
}
