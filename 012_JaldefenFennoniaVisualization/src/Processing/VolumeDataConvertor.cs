/*
 * Converts the "Values" point attribute of an input RegGridND between Integer and Scalar elements
 * and outputs the result. Execute converts only when the input data or the conversion direction
 * has changed; otherwise it resends the grid from the previous run. Convert works on a shallow
 * copy of the input, picks the conversion from the ConvertFrom and ConvertTo pair, and clears the
 * paramsChanged flag that both property setters raise.
 */
using System;
using System.ComponentModel;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Strings;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    [PortInfo("InVolDataInt","Input integer volume data.")]
    [PortInfo("OutVolDataDouble", "Output double volume data.")]
    public class VolumeDataConvertor : Module
    {
        public VolumeDataConvertor()
        {
            AddInPort("InVolDataInt", typeof(RegGridND));
            AddOutPort("OutVolDataDouble", typeof(RegGridND));
        }

        public override void Execute()
        {
            base.ProgressInfo(0);

            // The first run converts because paramsChanged starts true; later runs convert only
            // when IsAllDataSame reports new input or a direction was set.
            if (IsAllDataSame() == false || paramsChanged == true)
            {
                Convert();
                base.SetOutput("OutVolDataDouble", data);
            }
            else
            {
                // The cached result is sent again with the extra true argument, without
                // converting.
                base.SetOutput("OutVolDataDouble", data, true);
                IsoSurfaceExtractor.GCClean();
            }
        }

        public enum ValueDataType
        {
            [Description("Integer data type.")]
            Integer,
            [Description("Scalar data type.")]
            Scalar
        }
        private bool paramsChanged = true;

        public ValueDataType convertFrom;
        [Description("From what data type to convert.")]
        public ValueDataType ConvertFrom
        {
            get { return convertFrom; }
            set 
            {
                convertFrom = value;
                paramsChanged = true;
            }
        }

        public ValueDataType convertTo = ValueDataType.Scalar;
        [Description("To what data type to convert.")]
        public ValueDataType ConvertTo
        {
            get { return convertTo; }
            set
            {
                convertTo = value;
                paramsChanged = true;
            }
        }
        
        /// <summary>
        /// Only this point attribute is read and replaced; other attributes of the grid are left as
        /// they are.
        /// </summary>
        private string pointAttributesName="Values";

        private RegGridND data;
        private void Convert()
        {
            IsoSurfaceExtractor.GCClean();

            // With no input, data keeps whatever the previous conversion left in it.
            if (GetInput("InVolDataInt") != null)
                data = ((RegGridND)GetInput("InVolDataInt")).ShallowCopy();

            {//convert part
                Console.Write("Converting data...");
                int t = Environment.TickCount;

                // Only Integer to Scalar and Scalar to Integer change anything; equal From and To
                // values leave the shallow copy unconverted.
                if (convertFrom == ValueDataType.Integer && convertTo == ValueDataType.Scalar)
                    data = IntegerToScalar(data);
                else
                    if (convertFrom == ValueDataType.Scalar && convertTo == ValueDataType.Integer)
                        data = ScalarToInteger(data);
                Console.WriteLine("\t\tDone ({0} ms)", Environment.TickCount - t);
            }
            base.ProgressInfo(1);
            // Cleared only after a completed conversion, so an exception leaves the next run
            // converting again.
            paramsChanged = false;
        }

        /// <summary>
        /// Expects a three-dimensional attribute array: dims[0..2] bound the indices and the new
        /// array gets the same lengths. Each element is cast to Integer, then to Scalar.
        /// </summary>
        private RegGridND IntegerToScalar(RegGridND data)
        {
            FennoniaArray pointAttributes = data.GetPointAttrs(pointAttributesName);
            int[] dims = pointAttributes.Lengths;
            FennoniaArray newPointsAttributes = new FennoniaArray(typeof(Scalar), dims);

            int dimZxY = dims[2] * dims[1];
            int iy= 0;
            double maxIter = dims[0];

            for (int i = 0; i < dims[0]; i++)
            {
                iy = i * dimZxY;
                for (int j = 0; j < dims[1]; j++)
                    for (int k = 0; k < dims[2]; k++)
                        newPointsAttributes[i, j, k] = (Scalar)(Jaldefen.Fennonia.Numerics.Integer)pointAttributes[i, j, k];

                // maxIter is a double, so the fraction is not truncated: with dims[0] = 4,
                // progress goes 0.25, 0.5, 0.75, 1.
                base.ProgressInfo((i + 1) / maxIter);
            }

            // Replaces the attribute in the copy of the input grid; the input grid keeps its
            // values.
            data.RemovePointAttrs(pointAttributesName);
            data.AddPointAttrs(pointAttributesName, newPointsAttributes);
            return data;
        }

        private RegGridND ScalarToInteger(RegGridND data)
        {
            FennoniaArray pointAttributes = data.GetPointAttrs(pointAttributesName);
            int[] dims = pointAttributes.Lengths;
            FennoniaArray newPointsAttributes = new FennoniaArray(typeof(Integer), dims);

            int dimZxY = dims[2] * dims[1];
            int iy=0;
            double maxIter = dims[0];

            for (int i = 0; i < dims[0]; i++)
            {
                iy = i * dimZxY;
                for (int j = 0; j < dims[1]; j++)
                {
                    // The (int) cast truncates toward zero, so 2.7 becomes 2 and -2.7 becomes -2.
                    for (int k = 0; k < dims[2]; k++)
                        newPointsAttributes[i, j, k] = (Jaldefen.Fennonia.Numerics.Integer)(int)((Jaldefen.Fennonia.Numerics.Scalar)pointAttributes[i, j, k]).Value;
                }

                base.ProgressInfo((i + 1) / maxIter);
            }

            data.RemovePointAttrs(pointAttributesName);
            data.AddPointAttrs(pointAttributesName, newPointsAttributes);
            return data;
        }
    }
}
