/*
 * Produces a Transform3D rotation about the X, Y or Z axis from an angle given in degrees or
 * radians. The angle comes from the Angle property or, when ShowInAngle is on, from an optional
 * "inAngle" Scalar port. Each property setter raises dataChanged. Execute rebuilds the matrix when
 * that flag is set or the input data differs, and otherwise republishes the existing matrix.
 * ReadConfig restores the settings from a "Properties" XML element.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Globalization;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization.Sources {
    /// <summary>
    /// Provides a source of a rotation 3D transformation matrix around one of the axis X,Y or Z.
    /// </summary>
    [PortInfo("outTransform3D","Resulting transformation matrix.")]
    public class RotationTransformSource:Core.Module {
        /// <summary>
        /// A single matrix instance is reused: each rebuild changes it in place through
        /// SetRotaion*, and the same object is sent on the output port.
        /// </summary>
        Transform3D transform3D;

        /// <summary>
        /// Set by the constructor and by every property setter, and cleared only at the end of a
        /// rebuild in Execute.
        /// </summary>
        bool dataChanged;

        AngleUnits unit;
        Axis rotationAxis;
        float angle;
        bool showInAngle;

        /// <summary>
        /// Sets the units of the input angle. User can select between degrees and radians.
        /// </summary>
        [DefaultValue(AngleUnits.Degrees),
        Description("Units in which the rotation angle will be provided. User can choose between degrees and radians.")]
        public AngleUnits Unit {
            set {
                unit = value;
                dataChanged = true;
            }
            get {
                return unit;
            }
        }

        /// <summary>
        /// Axis of rotation.
        /// </summary>
        [Description("Rotation axis."),
        DefaultValue(Axis.X)]
        public Axis RotationAxis {
            set {
                rotationAxis = value;
                dataChanged = true;
            }
            get {
                return rotationAxis;
            }
        }

        /// <summary>
        /// Angle in degrees or radians.
        /// </summary>
        [DefaultValue(0),
        Description("Rotation angle.")]
        public float Angle {
            set {
                angle = value;
                dataChanged = true;
            }
            get {
                return angle;
            }
        }

        /// <summary>
        /// Show/hide input port. When angle input port is shown,
        /// angle value is read from input port and value set in module properties is ignored.
        /// </summary>
        [DefaultValue(false),
        Description("Show/hide input port. When angle input port is shown,"+
        "angle value is read from input port and value set in module properties is ignored.")]
        public bool ShowInAngle {
            set {
                if(value) {
                    // The port is added only when the flag goes from false to true, and removed
                    // only when it goes from true to false, so setting the same value twice never
                    // adds or removes a port twice.
                    if(!showInAngle) {
                        AddInPort("inAngle",typeof(Scalar),true,true);
                    }
                } else {
                    if(showInAngle) {
                        RemoveInPort("inAngle");
                    }
                }
                showInAngle = value;
                dataChanged = true;
            }
            get {
                return showInAngle;
            }
        }

        /// <summary>
        /// Constructor. Creates a transformation source.
        /// </summary>
        public RotationTransformSource()
            : base() {
            AddOutPort("outTransform3D",typeof(Transform3D));

            showInAngle = false;
            unit = AngleUnits.Degrees;
            rotationAxis = Axis.X;
            // Ensures that the first Execute builds the matrix even if the base module reports the
            // input data as unchanged.
            dataChanged = true;

            transform3D = new Transform3D();
        }

        /// <summary>
        /// Creates the rotation transformation.
        /// </summary>
        public override void Execute() {
            if(!IsAllDataSame() || dataChanged) {
                if(ShowInAngle) {
                    Scalar angle = (Scalar)GetInput("inAngle");
                    // Assigning through the Angle property overwrites the stored property value
                    // with the port value and raises dataChanged, which is cleared again at the
                    // end of this branch.
                    Angle = (float)angle.Value;
                }

                float angleRad;

                // For example, Angle 90 in degrees becomes 90·π/180 = π/2 ≈ 1.5708 radians.
                if(Unit == AngleUnits.Degrees) {
                    angleRad = degreesToRadians(Angle);
                } else {
                    angleRad = Angle;
                }

                switch(RotationAxis) {
                    case Axis.X: transform3D.SetRotaionX(angleRad); break;
                    case Axis.Y: transform3D.SetRotaionY(angleRad); break;
                    case Axis.Z: transform3D.SetRotaionZ(angleRad); break;
                }

                SetOutput("outTransform3D",transform3D,false);

                // Cleared after publishing, so the next Execute reuses the matrix unless a setting
                // or the input changes.
                dataChanged = false;
            } else {
                SetOutput("outTransform3D",transform3D,true);
            }
        }

        public override void ReadConfig(XmlElement config) {
            foreach(XmlElement element in config.ChildNodes) {
                if(element.Name == "Properties") {
                    foreach(XmlElement subElement in element.ChildNodes) {
                        switch(subElement.Name) {
                            case "Unit":
                                // Matching is case-sensitive after trimming, so any other text
                                // falls back to degrees.
                                switch(subElement.InnerText.Trim()) {
                                    case "Degrees": unit = AngleUnits.Degrees; break;
                                    case "Radians": unit = AngleUnits.Radians; break;
                                    default: unit = AngleUnits.Degrees; break;
                                }
                                break;
                            case "RotationAxis":
                                // Unrecognised axis text falls back to X.
                                switch(subElement.InnerText.Trim()) {
                                    case "X": rotationAxis = Axis.X; break;
                                    case "Y": rotationAxis = Axis.Y; break;
                                    case "Z": rotationAxis = Axis.Z; break;
                                    default:rotationAxis=Axis.X;break;
                                }
                                break;
                            case "Angle":
                                // Parsing uses the invariant culture, so "1.5" reads the same in
                                // every locale; text that cannot be parsed sets the angle to 0.
                                if(!float.TryParse(subElement.InnerText.Trim(),NumberStyles.Float,CultureInfo.InvariantCulture.NumberFormat,out angle)) {
                                    angle = 0;
                                }
                                break;
                            case "ShowInAngle":
                                bool showInAngle;

                                // bool.TryParse accepts "true" and "false" in any letter case; any
                                // other text turns the port off.
                                if(!bool.TryParse(subElement.InnerText.Trim(),out showInAngle)) {
                                    showInAngle = false;
                                }

                                // Unlike the other settings, this one is written through its
                                // setter, so the "inAngle" port is added or removed to match the
                                // value and dataChanged is raised.
                                ShowInAngle = showInAngle;
                                break;
                        }
                    }
                }
            }
        }

        private float degreesToRadians(float degrees) {
            // The value is computed in double and then narrowed to float; for example, 180 becomes
            // π ≈ 3.14159.
            return (float)((degrees*Math.PI)/180.0);
        }

        /// <summary>
        /// Makes a deep copy of this module.
        /// </summary>
        public override Core.Module DeepCopy() {
            // Copies the angle, axis and unit fields onto the module copy returned by the base
            // class.
            RotationTransformSource copy=(RotationTransformSource)base.DeepCopy();
            copy.angle=angle;
            copy.rotationAxis=rotationAxis;
            copy.unit=unit;
            return copy;
        }
    }
}
