/*
 * Produces a translation Transform3D from X, Y and Z offsets, each taken from its input port when
 * that port is linked and has new data, or else from the matching property. Property setters and
 * new port data raise paramsChanged, and Execute builds a new matrix only then or on the first
 * run, otherwise sending the cached matrix again.
 */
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
            // Any assignment marks the matrix stale, even one that repeats the current value.
            set { x = value; paramsChanged = true; }
        }

        private double y = 0.0;

        /// <summary>
        /// Translation in the Y direction
        /// </summary>
        [Description("Translation coefficient in the Y direction. Only works when nothing is connected to the Y input port.")]
        public double Y
        {
            get { return y; }
            set { y = value; paramsChanged = true; }
        }

        private double z = 0.0;

        /// <summary>
        /// Translation in the Z direction
        /// </summary>
        [Description("Translation coefficient in the Z direction. Only works when nothing is connected to the Z input port.")]
        public double Z
        {
            get { return z; }
            set { z = value; paramsChanged = true; }
        }
        #endregion

        private Transform3D result;
        /// <summary>
        /// Starts true so the first Execute builds a matrix.
        /// </summary>
        bool paramsChanged = true;

        public TransformTranslationSource()
        {
            AddInPort("X", typeof(Scalar), false);
            AddInPort("Y", typeof(Scalar), false);
            AddInPort("Z", typeof(Scalar), false);
            AddOutPort("Transform", typeof(Transform3D));
        }

        public override void Execute()
        {
            // New port data overwrites the stored field itself, so after the link is removed the
            // last received value stays in use until the property is set.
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

            // Each rebuild creates a fresh Transform3D rather than editing the cached one; the
            // unchanged case sends the same instance again with the true flag.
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
