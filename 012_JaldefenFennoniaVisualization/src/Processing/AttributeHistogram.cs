/*
 * Builds a histogram of one scalar point attribute of an input mesh and outputs it as an array of
 * Point2D pairs (lower class bound, count). Execute recomputes only when a property setter has
 * raised paramsChanged or the input data changed; otherwise it republishes the cached result.
 */
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    class AttributeHistogram: Module
    {
        /// <summary>
        /// Starts true so the first Execute always computes; each setter raises it and a finished
        /// computation clears it.
        /// </summary>
        private bool paramsChanged = true;
        private int classCount = 100;
        private string attributeName = "";

        private UniformDataArray result;

        public AttributeHistogram()
        {
            AddInPort("Mesh", typeof(UnstrGrid));
            AddOutPort("Histogram", typeof(UniformDataArray));
        }

        public int ClassCount
        {
            get
            {
                return classCount;
            }
            set
            {
                // Zero or negative counts are rejected here, so the class array built in Execute
                // is never empty.
                if (value <= 0)
                    throw new FennoniaException(this, "Class count must be set to a value that is gereater than zero");
                classCount = value;
                paramsChanged = true;
            }
        }

        public string AttributeName
        {
            get
            {
                return attributeName;
            }
            set
            {
                attributeName = value;
                paramsChanged = true;
            }
        }

        public override void Execute()
        {
            if (paramsChanged || !IsAllDataSame())
            {
                UnstrGrid grid = (UnstrGrid)GetInput("Mesh");

                UniformDataArray attr;
                // An empty name selects the first Scalar point attribute; a named attribute has
                // its elements read as Scalar below, whatever its declared type.
                if (attributeName == "")
                {
                    // No attribute name given: use the first Scalar point attribute found
                    UniformDataArray[] pattr = grid.GetPointAttrs(typeof(Scalar));
                    if (pattr.Length == 0)
                    {
                        throw new FennoniaException(this, "No Scalar point attributes found.");
                    }
                    attr = pattr[0];
                }
                else
                {
                    attr = grid.GetPointAttrs(attributeName);
                }


                double minV = Double.MaxValue;
                double maxV = Double.MinValue;

                for (int i = 0; i < attr.Count; ++i)
                {
                    double v = ((Scalar)attr[i]).Value;
                    if (v < minV)
                        minV = v;
                    if (v > maxV)
                        maxV = v;
                }

                // Widening the class by a hair keeps the maximum inside the last class: with min
                // 0, max 10 and 5 classes the width is 2.0002, so v = 10 gives 4.9995 and lands in
                // class 4 rather than the out-of-range index 5.
                double classWidth = ((double)(maxV - minV)) / ((double)classCount);
                classWidth *= 1.0001;

                int[] classes = new int[classCount];

                for (int i = 0; i < attr.Count; ++i)
                {
                    double v = ((Scalar)attr[i]).Value;

                    // When all values are equal the width is zero, so every value is counted in
                    // class 0.
                    int classNum = classWidth > 0 ? (int) ((v - minV) / classWidth) : 0;

                    classes[classNum]++;
                }

                result = new UniformDataArray(typeof(Point2D), classCount);

                for (int i = 0; i < classCount; ++i)
                {
                    // x is the lower bound of class i, y is how many values fell into it.
                    result[i] = new Point2D(minV + i*classWidth , classes[i] );
                }

                SetOutput( "Histogram", result );
                paramsChanged = false;
            }
            else
            {
                // Passing true republishes the array cached by the last computation.
                SetOutput( "Histogram", result, true );
            }
        }
    }
}
