/*
 * Produces a Transform3D translation by X, Y and Z. Each value comes from its linked port when
 * that port's data changed, and otherwise from the matching property. The transform is rebuilt
 * only when some value changed or none exists yet; otherwise the previous object is resent.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization.Sources
{
    [PortInfo("Y", "Scalar value of the translation in the Y axis")]
    [PortInfo("Z", "Scalar value of the translation in the Z axis")]
    [PortInfo("Transform", "Resulting transformation matrix.")]
    [PortInfo("X", "Scalar value of the translation in the X axis")]
	internal class TransformTranslationSource : Module
    {
        /// <summary>
        /// These hold the last value taken from either a port or a property, so a stored port value
        /// persists until the port or property supplies a new one.
        /// </summary>
        double x, y, z;
        Transform3D result;
        [System.ComponentModel.Description("Translation coefficient in the X direction." +
            " Only works when nothing is connected to the X input port.")]
        public double X 
        {
            get { return this.x; }
            set { this.x = value; paramsChanged = true; }

        }

        [System.ComponentModel.Description("Translation coefficient in the Y direction." +
            " Only works when nothing is connected to the Y input port.")]
        public double Y 
        {
            get { return this.y; }
            set { this.y = value; paramsChanged = true; }
        }

        [System.ComponentModel.Description("Translation coefficient in the Z direction." +
            " Only works when nothing is connected to the Z input port.")]
        public double Z 
        {
            get { return this.z; }
            set { this.z = value; paramsChanged = true; }
        }
        
        /// <summary>
        /// Starts true so that the first Execute builds a transform even though no value was set.
        /// </summary>
        bool paramsChanged = true;

        public TransformTranslationSource():base()
        {
            this.AddInPort("X", typeof(Scalar));
            this.AddInPort("Y", typeof(Scalar));
            this.AddInPort("Z", typeof(Scalar));

            this.AddOutPort("Transform", typeof(Transform3D));
        }

        public override void Execute()
        {
            // A port overrides only when it is linked and its data differs from last time. An
            // unchanged port leaves whatever value the property may have set since.
            if (this.GetInPort("X").Link != null && !this.IsDataSame("X"))
            {
                this.x = ((Scalar)this.GetInput("X")).Value;
                paramsChanged = true;
            }
            if(this.GetInPort("Y").Link != null && !this.IsDataSame("Y"))
            {
                this.y = ((Scalar)this.GetInput("Y")).Value;
                paramsChanged = true;
            }
            if (this.GetInPort("Z").Link != null && !this.IsDataSame("Z"))
            {
                this.z = ((Scalar)this.GetInput("Z")).Value;
                paramsChanged = true;
            }
            // Changing a property sets paramsChanged, so a new X, Y or Z property value
            // takes effect on the next Execute.
            if (paramsChanged == true || this.result == null)
            {
                result = new Transform3D();
                // The double values are narrowed to float for the transform.
                this.result.SetTranslation((float)this.x, (float)this.y, (float)this.z);
                this.SetOutput("Transform", this.result);
                paramsChanged = false;
            }
			else
			{
			    // Resends the existing object with true instead of building a new one.
			    this.SetOutput("Transform", this.result, true);
			}
        }
    }
}
