using System.ComponentModel;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// A source of a translation transform matrix.
    /// </summary>
    [ModuleInfo("Alex Sample", "A source of a translation transform matrix.")]
    [PortInfo("X", "Scalar value of the translation in the X axis")]
    [PortInfo("Y", "Scalar value of the translation in the Y axis")]
    [PortInfo("Z", "Scalar value of the translation in the Z axis")]
    [PortInfo("Transform", "Resulting transformation matrix.")]
    class TransformTranslationSource : Module
    {
        #region Configuration variables

        private double x = 0.0;

        /// <summary>
        /// Translation in the X direction
        /// </summary>
        [Description("Translation coefficient in the X direction. Only works when nothing is connected to the X input port.")]
        public double X
        {
            get { return x; }
            set { x = value; }
        }

        private double y = 0.0;

        /// <summary>
        /// Translation in the Y direction
        /// </summary>
        [Description("Translation coefficient in the Y direction. Only works when nothing is connected to the Y input port.")]
        public double Y
        {
            get { return y; }
            set { y = value; }
        }

        private double z = 0.0;

        /// <summary>
        /// Translation in the Z direction
        /// </summary>
        [Description("Translation coefficient in the Z direction. Only works when nothing is connected to the Z input port.")]
        public double Z
        {
            get { return z; }
            set { z = value; }
        }
        #endregion

        private Transform3D result;
        /// <summary>
        /// This starts true so the first Execute builds a matrix even when no ports are linked.
        /// </summary>
        bool paramsChanged = true;

        public TransformTranslationSource()
        {
            AddInPort("X", typeof(Scalar));
            AddInPort("Y", typeof(Scalar));
            AddInPort("Z", typeof(Scalar));
            AddOutPort("Transform", typeof(Transform3D));
        }

        public override void Execute()
        {
            // A linked port overwrites the stored coordinate. After unlinking, that value stays in
            // place, not the earlier property value.
            if (GetInPort("X").Link != null && !IsDataSame("X"))
            {
                x = ((Scalar)GetInput("X")).Value;
                paramsChanged = true;
            }
            if (GetInPort("Y").Link != null && !IsDataSame("Y"))
            {
                y = ((Scalar)GetInput("Y")).Value;
                paramsChanged = true;
            }
            if (GetInPort("Z").Link != null && !IsDataSame("Z"))
            {
                z = ((Scalar)GetInput("Z")).Value;
                paramsChanged = true;
            }

            // Setting X, Y or Z through the properties does not set paramsChanged. Once a result
            // exists, such a change is not picked up until a linked input changes.
            if (paramsChanged || (result == null))
            {
                result = new Transform3D();
                result.SetTranslation((float)x, (float)y, (float)z);
                SetOutput("Transform", result);
                paramsChanged = false;
            }
            else SetOutput("Transform", result, true);
        }
    }
}
