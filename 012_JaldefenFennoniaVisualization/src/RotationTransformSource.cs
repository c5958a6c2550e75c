using System;
using System.Linq;
using System.ComponentModel;

namespace Jaldefen.Fennonia.Visualization
{
    using Core;
    using Numerics;
    using System.Globalization;
    using System.Xml;
    /// <summary>
    /// A module for creating Transform3D objects.
    /// It creates rotation Transform3D object to 
    /// the rotation axis x, y, or z on a given angle.
    /// By deafult an angle is set in a GUI for this module.
    /// If showInAngle property is set to true the angle value is read from angle input port
    /// and the value set in GUI is ignored.
    /// </summary>
    [PortInfo("outTransform3D", "Resulting transformation matrix.")]
    [ModuleInfo("Jane Smith", "Source of Transform3D rotation matrix.",
        IconName = "RotationTransformSource.ico")]
    public class RotationTransformSource : Module
    {        
        /// <summary>
        /// 3D transformation matrix realising rotation around the rotation axis 
        /// on a given angle.
        /// </summary>
        private Transform3D transform3D;

        /// <summary>
        /// True when data was changed, otherwise false.
        /// Data are changes when some of the property attribute values changes.
        /// Property attributes specifies angle, rotationAxis, angle units
        /// and if angle is read from input port.
        /// </summary>
        private bool dataChanged;

        #region Module properties

        private AngleUnits unit;
        /// <summary>
        /// Gets and sets angle units.
        /// </summary>
        [DefaultValue(AngleUnits.Degrees)]
        [Description("Units in which the rotation angle will be provided. User can choose between degrees and radians.")]
        public AngleUnits Unit
        {
            get { return unit; }
            set
            {
                unit = value;
                dataChanged = true;
            }
        }

        private Axis rotationAxis;
        /// <summary>
        /// rotation axis.
        /// </summary>
        [DefaultValue(Axis.X)]
        [Description("Rotation axis.")]
        public Axis RotationAxis
        {
            get { return rotationAxis; }
            set
            {
                rotationAxis = value;
                dataChanged = true;
            }
        }

        /// <summary>
        /// Rotation angle.
        /// </summary>
        private float angle;
        /// <summary>
        /// Gets and sets the value of the rotation angle.
        /// </summary>
        [DefaultValue(0)]
        [Description("Rotation angle.")]
        public float Angle
        {
            get { return angle; }
            set
            {
                angle = value;
                dataChanged = true;
            }
        }

        /// <summary>
        /// If is set to true, module will have input port angle and show in method is ingnored.
        /// </summary>
        private bool showInAngle;
        /// <summary>
        /// Show/hide input port.
        /// When the angle input port is shown, the angle value is read from the port
        /// and the value set in the module properties is ignored.
        /// Otherwise is angle used from module properties
        /// </summary>        
        [DefaultValue(false)]
        [Description("Show/hide input port. When angle input port is shown,"
            + "angle value is read from input port and value set in module properties is ignored.")]
        public bool ShowInAngle
        {
            get { return showInAngle; }
            set
            {
                if (value)
                {
                    if (!showInAngle)
                    {
                        // The port is added or removed only when the value actually changes, so
                        // setting the same value twice never duplicates the port.
                        AddInPort("inAngle", typeof(Scalar), true, true);
                    }
                }
                else
                {
                    if (showInAngle)
                    {
                        RemoveInPort("inAngle");
                    }
                }
                showInAngle = value;
                dataChanged = true;
            }
        }
	    #endregion Module properties

        public RotationTransformSource()
        {
            //input ports are optional, module properties can be used instead
            AddOutPort("outTransform3D", typeof(Transform3D));
            showInAngle = false;
            unit = AngleUnits.Degrees;
            rotationAxis = Axis.X;
            dataChanged = true;
            transform3D = new Transform3D();
        }

	    /// <summary>
	    /// Create rotation Transfrom3D based on module properties.
	    /// Based on whether the angle is read from input port create an 
	    /// Tranform3D instance. It is crearted only if the angle value is read
	    /// from input port or any other module property changes.
	    /// </summary>
        public override void Execute()
        {
            // The matrix is rebuilt when an input has changed or a property was set since the last
            // run. Otherwise the cached matrix is sent again.
            if (!IsAllDataSame() || dataChanged)
            {
                float angleInRadians;
                if (ShowInAngle)
                {
                    Scalar angleInDegrees = ((Scalar)GetInput("inAngle"));
                    // The port value goes through the Angle setter, so it overwrites the
                    // configured angle and marks the data as changed. It is then read in the
                    // current Unit, not always in degrees.
                    Angle = (float)angleInDegrees.Value;
                }
                if (Unit == AngleUnits.Degrees)
                {
                    // For example, 90 degrees becomes about 1.5708 radians.
                    angleInRadians = degreesToRadians(Angle);
                }
                else
                {
                    angleInRadians = Angle;
                }
                switch (RotationAxis)
                {
                    case Axis.X:
                        transform3D.SetRotaionX(angleInRadians);
                        break;
                    case Axis.Y:
                        transform3D.SetRotaionY(angleInRadians);
                        break;
                    case Axis.Z:
                        transform3D.SetRotaionZ(angleInRadians);
                        break;
                }

                // The third argument is false when the matrix was just rebuilt and true when the
                // previous one is being reused.
                SetOutput("outTransform3D", transform3D,false);
                // Cleared only after the output is set, so a property change made during this run
                // is still lost.
                dataChanged = false;
            }
            else
            {
                SetOutput("outTransform3D", transform3D, true);
            }
        }

        #region Configuration
        /// <summary>
        /// Read the module properties from the XML file.
        /// Procedure finds the "Properties" element in the module Config element
        /// and calls the read method for each property in the "Property" element.
        /// </summary>
        /// <param name="config">Config element of the network XML file.</param>
        public override void ReadConfig(XmlElement config)
        {
            // Fields are assigned directly and do not set dataChanged. The constructor has already
            // set it, so the first Execute still builds the matrix.
            foreach (XmlElement valueChild in config.ChildNodes)
            {
                if (valueChild.Name == "Properties")
                {
                    foreach (XmlElement child in valueChild.ChildNodes)
                    {
                        switch (child.Name)
                        {
                            case "Unit":
                                switch (child.InnerText.Trim())
                                {
                                    case "Degrees":
                                        unit = AngleUnits.Degrees;
                                        break;
                                    case "Radians":
                                        unit = AngleUnits.Radians;
                                        break;
                                    // Unknown unit text falls back to degrees, and an unknown axis
                                    // falls back to X.
                                    default:
                                        unit = AngleUnits.Degrees;
                                        break;
                                }
                                break;
                            case "RotationAxis":
                                switch (child.InnerText.Trim())
                                {
                                    case "X":
                                        rotationAxis = Axis.X;
                                        break;
                                    case "Y":
                                        rotationAxis = Axis.Y;
                                        break;
                                    case "Z":
                                        rotationAxis = Axis.Z;
                                        break;
                                    default:
                                        rotationAxis = Axis.X;
                                        break;
                                }
                                break;
                            case "Angle":
                                // Parsed with the invariant culture so that the decimal separator
                                // in the file does not depend on the machine's locale. Unparsable
                                // text gives 0.
                                System.Globalization.NumberFormatInfo formatProvider = System.Globalization.CultureInfo.InvariantCulture.NumberFormat;
                                bool success = float.TryParse(child.InnerText.Trim(),
                                    System.Globalization.NumberStyles.Float, formatProvider, out angle);
                                if (!success)
                                {
                                    angle = 0;
                                }
                                break;
                            case "ShowInAngle":
                                bool boolValue;
                                success = bool.TryParse(child.InnerText.Trim(), out boolValue);
                                if (!success)
                                {
                                    boolValue = false;
                                }
                                // Goes through the property so that the inAngle port is created or
                                // removed to match.
                                ShowInAngle = boolValue;
                                break;
                        }
                    }
                }
            }
        }
        #endregion Configuration

        /// <summary>
        /// Converts degrees to radians.
        /// </summary>
        /// <param name="degrees">angle to be converted in degrees</param>
        /// <returns>radians angle</returns>
        private float degreesToRadians(float degrees)
        {
            return (float)(degrees * Math.PI / 180.0);
        }

        #region Module Cloneing
        /// <summary>
        /// Create a deepCopy of this module
        /// Properties of the module are copied to the deeoCopy
        /// </summary>
        /// <returns>Deep copy of this module.</returns>
        public override Module DeepCopy()
        {
            // Only the angle, axis and unit are copied explicitly onto the copy made by the base
            // class.
            RotationTransformSource newModule = (RotationTransformSource)base.DeepCopy();
            newModule.angle = this.angle;
            
            newModule.rotationAxis = this.rotationAxis;
            newModule.unit = this.unit;
            
            return newModule;
        }
        #endregion Module cloneing
    }
}
