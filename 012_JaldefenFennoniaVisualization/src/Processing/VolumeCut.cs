/*
 * Derives a new point attribute on a three-dimensional RegGridND by replacing voxel values
 * wherever a second attribute passes a comparison. Execute takes the input grid, reads the value
 * attribute and the cutting attribute, and copies the value attribute. It visits every index,
 * tests the cutting value against CutValue using TypeOfComparing, and writes ChangeValue into the
 * copy where the test holds. The copy is stored under ResultAttributeName on a shallow copy of the
 * grid, which is cached and resent until the input or a property changes.
 */
using System;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Globalization;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    /// <summary>
    /// Cuts out value from attribute in  attribute
    /// </summary>
    [PortInfo("Input Grid", "Input RegGridND data")]
    [PortInfo("Output Grid", "Output RegGridND data")]
    public class VolumeCut : Module
    {
        /// <summary>
        /// Threshold for the comparison; changeValue, the replacement written into matching voxels,
        /// starts at 0.
        /// </summary>
        double cutValue = 1.0;
        double changeValue;
        Sign typeOfComparing;
        string pointAttributesName = "Values";
        string cuttingAttributesName = "CuttingValues";
        string resultAttributesName = "ResultValues";
        /// <summary>
        /// Grid from the last rebuild, resent with the cache flag when nothing changed.
        /// </summary>
        RegGridND data;
        bool paramsChanged;

        /// <summary>
        /// Initializes a new instance of <see cref="VolumeCut"/> class.
        /// </summary>
        public VolumeCut()
        {
            AddInPort("Input Grid", typeof(RegGridND));
            AddOutPort("Output Grid", typeof(RegGridND));
        }

        public override void Execute()
        {
            // A rebuild happens when IsAllDataSame returns false or a property setter raised
            // paramsChanged; otherwise the stored grid is sent again.
            if (!IsAllDataSame() || paramsChanged)
            {
                RegGridND selection = (RegGridND)GetInput("Input Grid");
                // The result attribute is added to this copy rather than to the grid object
                // received on the port.
                this.data = selection.ShallowCopy();
                FennoniaArray pointsArray = this.data.GetPointAttrs(pointAttributesName);
                FennoniaArray cuttingArray = this.data.GetPointAttrs(cuttingAttributesName);
                // The result starts as a full copy of the value attribute, so voxels that fail the
                // test keep their original value.
                FennoniaArray resultArray = (FennoniaArray)pointsArray.DeepCopy();
                // Only the first three lengths are visited, so the attribute is walked as x, y, z
                // slices with ii as the outermost index.
                int[] lengths = pointsArray.Lengths;
                Console.WriteLine((cuttingArray.ElemType));
                for (int ii = 0; ii < lengths[0]; ii++)
                {
                    // Progress is reported once per outer slice. Example: with 10 slices it
                    // reports 0, 0.1 and so on up to 0.9.
                    ProgressInfo((float)ii / (float)lengths[0]);
                    for (int i = 0; i < lengths[1]; i++)
                    {
                        for (int j = 0; j < lengths[2]; j++)
                        {
                            int[] index = new int[] { ii, i, j };
                            // The cutting attribute is read as Integer or Scalar, whatever the
                            // element type of the point attribute.
                            object cutting = cuttingArray.Array.GetValue(index);
                            double cuttingValue = cutting is Integer ? ((Integer)cutting).Value : ((Scalar)cutting).Value;
                            // The value attribute's element type chooses whether replacements are
                            // written as Scalar or Integer; the cutting attribute's type is
                            // handled separately above.
                            if (pointsArray.ElemType.Equals(typeof(Scalar)))
                            {
                                switch (typeOfComparing)
                                {
                                    case Sign.Lower:
                                        // Example: with cutValue 1 and Lower, a cutting value of
                                        // 0.5 is replaced, while 1.0 and 2 are kept. The continue
                                        // moves straight to the next j.
                                        if (!(cuttingValue < cutValue))
                                        {
                                            continue;
                                        }
                                        resultArray.Array.SetValue(new Scalar(changeValue), index);
                                        break;
                                    case Sign.Higher:
                                        if (!(cuttingValue > cutValue))
                                        {
                                            continue;
                                        }
                                        resultArray.Array.SetValue(new Scalar(changeValue), index);
                                        break;
                                    case Sign.Equal:
                                        // Equal compares doubles exactly, so a cutting value of
                                        // 0.9999999 does not match a threshold of 1.
                                        if (cuttingValue != cutValue)
                                        {
                                            continue;
                                        }
                                        resultArray.Array.SetValue(new Scalar(changeValue), index);
                                        break;
                                    case Sign.LowerOrEqual:
                                        if (!(cuttingValue <= cutValue))
                                        {
                                            continue;
                                        }
                                        resultArray.Array.SetValue(new Scalar(changeValue), index);
                                        break;
                                    case Sign.HigherOrEqual:
                                        if (!(cuttingValue >= cutValue))
                                        {
                                            continue;
                                        }
                                        resultArray.Array.SetValue(new Scalar(changeValue), index);
                                        break;
                                }
                            }
                            else if (pointsArray.ElemType.Equals(typeof(Integer)))
                            {
                                switch (typeOfComparing)
                                {
                                    case Sign.Lower:
                                        if (!(cuttingValue < cutValue))
                                        {
                                            continue;
                                        }
                                        // The cast truncates toward zero, so a changeValue of 2.7
                                        // is stored as 2 and -2.7 as -2.
                                        resultArray.Array.SetValue(new Integer((int)changeValue), index);
                                        break;
                                    case Sign.Higher:
                                        if (!(cuttingValue > cutValue))
                                        {
                                            continue;
                                        }
                                        resultArray.Array.SetValue(new Integer((int)changeValue), index);
                                        break;
                                    case Sign.Equal:
                                        if (cuttingValue != cutValue)
                                        {
                                            continue;
                                        }
                                        resultArray.Array.SetValue(new Integer((int)changeValue), index);
                                        break;
                                    case Sign.LowerOrEqual:
                                        if (!(cuttingValue <= cutValue))
                                        {
                                            continue;
                                        }
                                        resultArray.Array.SetValue(new Integer((int)changeValue), index);
                                        break;
                                    case Sign.HigherOrEqual:
                                        if (!(cuttingValue >= cutValue))
                                        {
                                            continue;
                                        }
                                        resultArray.Array.SetValue(new Integer((int)changeValue), index);
                                        break;
                                }
                            }
                            else
                            {
                                throw new FennoniaException(this, "Unsupported data type: " + cuttingArray.ElemType);
                            }
                        }
                    }
                }
                // The result attribute is stored under ResultAttributeName; the value and cutting
                // attributes stay on the grid as they were.
                this.data.AddPointAttrs(resultAttributesName, resultArray);
                SetOutput("Output Grid", this.data, false);
                paramsChanged = false;
            }
            else
            {
                // The stored grid is sent again with the last argument set to true, without
                // repeating the scan.
                SetOutput("Output Grid", this.data, true);
            }
        }

        #region Properties

        [Description("Set new value for cut. Default set to 1")]
        public string CutValue
        {
            get
            {
                return cutValue.ToString(NumberFormatInfo.InvariantInfo);
            }
            set
            {
                try
                {
                    // Parsing uses the invariant culture, so "0.5" is accepted and "0,5" fails; a
                    // FormatException leaves the old threshold and paramsChanged untouched.
                    this.cutValue = double.Parse(value.Trim(), NumberFormatInfo.InvariantInfo);
                    paramsChanged = true;
                }
                catch (FormatException)
                {
                    throw new FennoniaException(this, "The number is needed in correct form. Example: -5.2");
                }
            }
        }

        [Description("Set new value for cutted voxels. Default set to 0")]
        public string ChangeValue
        {
            get
            {
                return changeValue.ToString(NumberFormatInfo.InvariantInfo);
            }
            set
            {
                try
                {
                    // The replacement is kept as a double and is truncated only when it is written
                    // into an Integer attribute.
                    this.changeValue = double.Parse(value.Trim(), NumberFormatInfo.InvariantInfo);
                    paramsChanged = true;
                }
                catch (FormatException)
                {
                    throw new FennoniaException(this, "The number is needed in correct form. Example: -5.2");
                }
            }
        }

        [Description("Set name of RegGridND point attribute. Default set to \"Values\"")]
        public string PointAttributeName
        {
            get
            {
                return pointAttributesName;
            }
            set
            {
                // Only the empty string is refused. The name is looked up on the input grid at the
                // next Execute, which forces a rebuild.
                if (value == string.Empty)
                {
                    throw new FennoniaException(this, "Attribut property cannot be set to an empty string!");
                }
                pointAttributesName = value;
                paramsChanged = true;
            }
        }

        [Description("Set name of RegGridND attribute with cutting information. Default set to" +
            "\"CuttingValues\"")]
        public string CuttingAttributeName
        {
            get
            {
                return cuttingAttributesName;
            }
            set
            {
                if (value == string.Empty)
                {
                    throw new FennoniaException(this, "Attribut property cannot be set to an empty string!");
                }
                cuttingAttributesName = value;
                paramsChanged = true;
            }
        }

        [Description("Set name of RegGridND result attribute after cutting. Default set to" +
            " \"ResultValues\"")]
        public string ResultAttributeName
        {
            get
            {
                return resultAttributesName;
            }
            set
            {
                if (value == string.Empty)
                {
                    throw new FennoniaException(this, "Attribut property cannot be set to an empty string!");
                }
                resultAttributesName = value;
                paramsChanged = true;
            }
        }

        [Description("Set type of comparing operation (<, >, =, <=, >=). Default set to Lower" +
            " (<)")]
        public Sign TypeOfComparing
        {
            get
            {
                return typeOfComparing;
            }
            set
            {
                // Setting the comparison always marks the result stale, even when the same sign is
                // assigned again.
                this.typeOfComparing = value;
                paramsChanged = true;
            }
        }

        #endregion
    }
}
