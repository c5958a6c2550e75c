//****************************************************************************
//* VisAttributeHistogram.cs
//*
//* Modul pro vypočti histogramu scalárního atributu
//****************************************************************************
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Visualization module for genrerating histogram from scalar point attributes.
    /// </summary>
    class AttributeHistogram : Module {

        /// <summary>
        /// The cached result is reused only while this stays false and the inputs are unchanged;
        /// every setter that affects the output sets it.
        /// </summary>
        private bool			paramsChanged = true;
        private int				classCount = 100;
        private string			attributeName = "";
        private UniformDataArray result;

        #region Properties
        /// <summary>
        /// Specify number of classed in the histogram.
        /// </summary>
        public int ClassCount
        {
            get {   
                return classCount;
            }
            set {       
                if (value <= 0) {   
                    throw new FennoniaException(this,"Class count must be set to a value that is gereater than zero");
                }
                classCount = value;
                paramsChanged = true;
            }
        }

        /// <summary>
        /// Name of point attribute used for histogram generation.
        /// </summary>
        public string AttributeName 
        {
            get {
                return attributeName;
            }
            set {
                attributeName = value;
                paramsChanged = true;
            }
        }
        #endregion


        /// <summary>
        /// Module constructor. Function AddInPort and AddOutPort should be used in the constructor.
        /// </summary>
        public AttributeHistogram()
        {
            AddInPort("Mesh", typeof(Jaldefen.Fennonia.Visualization.UnstrGrid));
            AddOutPort("Histogram", typeof(UniformDataArray));
        }


        /// <summary>
        /// This function is called when the result of module is required.
        /// </summary>
        public override void Execute () {
            // Recomputes when a parameter changed or any input differs; otherwise the cached
            // histogram is passed on again.
            if (paramsChanged || !IsAllDataSame()) {
UnstrGrid   mesh = (UnstrGrid) GetInput ("Mesh");

UniformDataArray    attribute;
UniformDataArray[]  da;

                // An empty name selects the first Scalar point attribute found on the mesh.
                if(attributeName == "") {
                    da = mesh.GetPointAttrs(typeof(Scalar));
                    if(da.Length > 0) {
                        attribute = da[0];
                    }
                    else {
                        throw new FennoniaException("No Scalar point attributes found.");
                    }
                }
                else {
                    attribute = mesh.GetPointAttrs(attributeName);            
                }

                // find minimal and maximum value of the point attribute

                int i;
                double val;
                // Starts min and max at the opposite extremes so the first value replaces both.
                double min = double.MaxValue;
                double max = double.MinValue;
                for(i=0; i<attribute.Count; i++) {
                    val = ((Scalar)attribute[i]).Value;
                    if(val < min) {
                        min = val;
                    }
                    if(val > max) {
                        max = val;
                    }
                }

                // generate histogram

double      classSize = (max-min)/classCount;
                // Widening the class slightly keeps the maximum value inside the last class. With
                // min 0, max 10 and 100 classes the size is 0.10001, so 10 maps to index 99
                // instead of 100.
                classSize *= 1.0001;    // to assore that the MAX value will not fail out of the classCout = maxIndex
int[] 	    histogram = new int[classCount];
double  	att;
int         classIndex;

                for(i=0; i<attribute.Count; i++) {
                    att = ((Scalar)attribute[i]).Value;
                                        
                    // When all values are equal the size is zero, and every value is put in class
                    // 0 to avoid dividing by zero.
                    classIndex = (classSize > 0) ? (int)((att-min)/classSize) : 0;
                    histogram[classIndex]++;
                }
                
                //* generate the result data type filled with histogram class values
            
                result = new UniformDataArray(typeof(Point2D), classCount);        
                int gl;
                for(gl=0; gl<classCount; gl++) {
                    // Each point holds the lower bound of its class as X and the count in that
                    // class as Y.
                    result[gl] = new Point2D(min+gl*classSize, histogram[gl]);
                }
                
                SetOutput ("Histogram", result);

                paramsChanged = false;
            }
            else {
                // Passes the cached result on again with the flag marking the data as unchanged.
                SetOutput("Histogram", result,true);
            }
        }
    }
}
