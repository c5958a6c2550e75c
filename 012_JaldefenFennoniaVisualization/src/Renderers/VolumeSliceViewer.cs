/*
 * Shows one axis-aligned slice of a three-dimensional regular grid as a grayscale image in a modal
 * window. ViewImage copies the chosen point attribute into a managed int or double array. It takes
 * the value range from the grid's Min and Max user tags or, without them, by scanning every value.
 * RegGridNDtoBitmap then samples the slice chosen by Plane and Index at the integer zoom given by
 * ZoomFactor, and SetPixelPtr writes one gray byte triple per pixel. The dimensions, range, arrays
 * and bitmap are held in fields that ViewImage must fill before RegGridNDtoBitmap runs, and the
 * module itself is passed to ImageForm for display.
 */
using System;
using System.ComponentModel;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Strings;
using Jaldefen.Fennonia.Visualization.Renderers;

namespace Jaldefen.Fennonia.Visualization.Renderers
{
    [PortInfo("InVolumeData", "Input volume data to be viewed.")]
    public class VolumeSliceViewer : Module
    {
        /// <summary>
        /// Set when the grid lacks the Min/Max tags, so that the copy loops track the value range
        /// themselves.
        /// </summary>
        private bool findMinMax;
        public float zoom;
        public bool invert;
        /// <summary>
        /// Volume extents come from the attribute's Lengths: width is dimension 0, slices dimension
        /// 1 and height dimension 2; imageIndex is the zero-based slice number.
        /// </summary>
        public int slices, width, height, imageIndex;
        /// <summary>
        /// Starts true so the first Execute always renders; every setter below sets it again.
        /// </summary>
        private bool paramsChanged = true;
        private int[] size;
        /// <summary>
        /// Signed integer zoom: 1 or more magnifies and -2 or less shrinks by that factor;
        /// ZoomFactor never stores -1 or 0.
        /// </summary>
        public int scale = 1;
        /// <summary>
        /// inverseDataValuesInterval is 255 / (max - min), the factor that maps the value range
        /// onto gray levels 0 to 255.
        /// </summary>
        public double inverseDataValuesInterval, minValue = double.MaxValue, maxValue = double.MinValue;

        /// <summary>
        /// Only one of the two arrays is filled, matching valueDataType; both are laid out as
        /// [width, height, slices].
        /// </summary>
        private double[,,] dataArrayDouble = null;
        private int[,,] dataArrayInt = null;

        public System.Drawing.Bitmap bmp = null;
        System.Drawing.Rectangle rect;

        ValueDataType valueDataType;

        #region Module state parameters
        public string pointAttributName = "Values";
        [Description("Cell attribute name.")]
        public string PointAttributName
        {
            get { return pointAttributName; }
            set { pointAttributName = value; paramsChanged = true; }
        }

        [Description("Inverted image?")]
        public bool Invert
        {
            get { return invert; }
            set { invert = value; paramsChanged = true; }
        }

        public string datasetName = "";

        public Plane plane = Plane.XY;
        [Description("Plane to be sliced.")]
        public Plane Plane
        {
            get { return plane; }
            set { plane = value; paramsChanged = true; }
        }

        [Description("Zoom factor of the viewed plane. Acceptable values for zoom:\n" +
            " - OUT are smaller or equall to -2, defining how many times the plane will be reduced (e.g. -2 results in 1/2x = 50% of the original size, -3 in 1/3x = 33.333% size etc.).\n" +
            "\n" +
            "- IN are greater or equall to 1, defining how many times the plane will be magnified (e.g. 1 results in 1x = 100% = original size, 2 in 2x = 200% size etc.).")]
        public int ZoomFactor
        {
            get { return scale; }
            set 
            {
                // -1 and 0 are not valid factors, so they fall back to 1, the original size.
                if (value > -2 && value < 1)
                {
                    scale = 1;
                    paramsChanged = true;
                    return;
                }

                scale = value; paramsChanged = true; 
            }
        }

        [Description("Index of the slice in the selected plane (1 stands for the first slice). If the index exceeds number of the slices in the current plane, first slice will be selected.")]
        public int Index
        {
            // Index is one-based for the user, while imageIndex is zero-based.
            get { return imageIndex + 1; }
            set 
            {
                // A value that is zero, negative or beyond the current plane's slice count selects
                // the first slice. The bound is width for YZ, height for XZ and slices for XY,
                // matching the dimension the bitmap code indexes with imageIndex. Before any data
                // is viewed these counts are 0, so every value selects the first slice.
                imageIndex = 0;

                if (value > 0)
                {  
                    if(Plane == Plane.YZ && value <= width)
                        imageIndex = value - 1;
                    else if (Plane == Plane.XZ && value <= height) 
                        imageIndex = value - 1;
                    else if (Plane == Plane.XY && value <= slices) 
                        imageIndex = value - 1;
                }
            
                paramsChanged = true; 
            }
        }
        #endregion

        public VolumeSliceViewer()
        {
            AddInPort("InVolumeData", typeof(RegGridND));
        }

        public override void Execute()
        {
            ProgressInfo(0);

            // Rendering happens only when an input has changed or paramsChanged is set.
            if (!IsAllDataSame() || paramsChanged) // parameters or any input data or any scaling factors has changed
            {
                ViewImage();
            }
        }

        unsafe void ViewImage()
        {
            // Clears the previous state, arrays and bitmap and forces collections, so memory from
            // the last volume can be reclaimed before the new arrays are allocated.
            slices = 0;
            width = 0;
            height = 0;
            inverseDataValuesInterval = 0;

            minValue = double.MaxValue;
            maxValue = double.MinValue;

            dataArrayDouble = null;
            dataArrayInt = null;
            bmp = null;

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            System.Threading.Thread.Sleep(10);

            RegGridND data = (RegGridND)GetInput("InVolumeData");

            if (data == null) throw new ArgumentException("Passed variable 'data' cannot be null.");

            #region input
            // A range from the tags is used as given; values are scanned only when one of the two
            // tags is absent.
            if (data.UserTags.ContainsKey("Min") && data.UserTags.ContainsKey("Max"))
            {
                minValue = ((Numerics.Scalar)data.UserTags["Min"]).Value;
                maxValue = ((Numerics.Scalar)data.UserTags["Max"]).Value;
            }
            else
                findMinMax = true;

            if (data.UserTags.ContainsKey("FileName"))
            {
                datasetName = (string)(FennoniaString)data.UserTags["FileName"];

                // Keeps only the name after the last backslash or, failing that, after the last
                // slash, so data/head.raw becomes head.raw.
                if (datasetName.Contains("\\"))
                    datasetName = datasetName.Substring(datasetName.LastIndexOf('\\') + 1);
                else if (datasetName.Contains("/"))
                    datasetName = datasetName.Substring(datasetName.LastIndexOf('/') + 1);
            }
            else
                datasetName = "-- N/A --";

            FennoniaArray dataArray = data.GetPointAttrs(pointAttributName);

            size = dataArray.Lengths;
            width = size[0];
            slices = size[1];
            height = size[2];

            // An index left over from an earlier volume or plane that no longer fits is reset to
            // the first slice.
            int axisLength = plane == Plane.YZ ? width : (plane == Plane.XZ ? height : slices);
            if (imageIndex >= axisLength)
                imageIndex = 0;
            #endregion

            Console.Write("Converting data...");
            int t = Environment.TickCount;

            // Conversion reports progress up to 0.9, one step per x column; the final 1 is
            // reported after the window closes.
            float progressIncrement = 0.9f / width;
            int a = 0;

            #region filling the 3D array with data
            // Element types other than Integer and Scalar fill neither array.
            if (dataArray.ElemType == typeof(Numerics.Integer))
            {
                valueDataType = ValueDataType.Integer;
                // Source dimensions 1 and 2 are swapped: source element [i, k, j] lands at local
                // [i, j, k], giving a [width, height, slices] array.
                dataArrayInt = new int[width, height, slices];

                // Writing through one pointer with a running offset works because C# rectangular
                // arrays are row-major: with k innermost, offset a equals (i * height + j) *
                // slices + k, the position of [i, j, k].
                fixed (int* dataArrayInt0 = &dataArrayInt[0, 0, 0])
                {
                    for (int i = 0; i < width; i++)
                    {
                        for (int j = 0; j < height; j++)
                        {
                            for (int k = 0; k < slices; k++)
                            {
                                *(dataArrayInt0 + a) = (int)((Numerics.Integer)dataArray[new int[] { i, k, j}]);

                                // Scanning widens the range from its starting values of
                                // double.MaxValue and double.MinValue, so afterwards it spans the
                                // smallest and largest values copied.
                                if (findMinMax)
                                {
                                    if (*(dataArrayInt0 + a) <= minValue)
                                        minValue = dataArrayInt0[a];

                                    if (dataArrayInt0[a] >= maxValue)
                                        maxValue = dataArrayInt0[a];
                                }

                                a++;
                            }
                        }
                        ProgressInfo((i + 1) * progressIncrement);
                    }
                }
            }

            if (dataArray.ElemType == typeof(Numerics.Scalar))
            {
                valueDataType = ValueDataType.Scalar;
                dataArrayDouble = new double[width, height, slices];

                fixed (double* dataArrayDouble0 = &dataArrayDouble[0, 0, 0])
                {
                    for (int i = 0; i < width; i++)
                    {
                        for (int j = 0; j < height; j++)
                        {
                            for (int k = 0; k < slices; k++)
                            {
                                *(dataArrayDouble0 + a) = (double)((Numerics.Scalar)dataArray[new int[] { i, k, j}]);

                                if (findMinMax)
                                {
                                    if (*(dataArrayDouble0 + a) <= minValue)
                                        minValue = dataArrayDouble0[a];

                                    if (*(dataArrayDouble0 + a) >= maxValue)
                                        maxValue = dataArrayDouble0[a];
                                }

                                a++;
                            }
                        }
                        ProgressInfo((i + 1) * progressIncrement);
                    }
                }
            }
            #endregion

            Console.WriteLine("\t\tDone ({0} ms)", Environment.TickCount - t);

            // References to the source grid are dropped before the bitmap is built.
            dataArray = null;
            data = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            System.Threading.Thread.Sleep(10);

            //View data in form
            inverseDataValuesInterval = 255.0 / (maxValue - minValue);

            bmp = this.RegGridNDtoBitmap();
            {
                // ShowDialog blocks until the window closes; the form receives this module and can
                // read its public fields.
                ImageForm f = new ImageForm(this);

                f.ShowDialog();

                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                System.Threading.Thread.Sleep(10);

                ProgressInfo(1);
            }
        }

        public System.Drawing.Bitmap RegGridNDtoBitmap()
        {
            // zoom becomes the magnification as a float: scale 2 gives 2, and scale -3 gives 1/3.
            if (scale > 0)
                zoom = (float)scale;
            else if (scale < 0)
                zoom = 1.0f / (float)Math.Abs(scale);

            // Bitmap axes per plane: YZ puts height across and slices down, XZ puts width across
            // and slices down, and XY puts width across and height down. Sizes are truncated, so
            // width 100 at zoom 1/3 gives 33 pixels.
            if (plane == Plane.YZ)
                bmp = new System.Drawing.Bitmap((int)((float)height * zoom), (int)((float)slices * zoom));
            else if (plane == Plane.XZ)
                bmp = new System.Drawing.Bitmap((int)((float)width * zoom), (int)((float)slices * zoom));
            else if (plane == Plane.XY)
                bmp = new System.Drawing.Bitmap((int)((float)width * zoom), (int)((float)height * zoom));

            rect = new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height);

            // The 24bpp RGB format matches SetPixelPtr, which writes three bytes per pixel.
            System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.WriteOnly,
                    System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            #region ZOOM OUT AND IN
            if (valueDataType == ValueDataType.Integer)
            {
                // Zoom in: each voxel of the slice fills a scale-by-scale block of pixels, and the
                // block for voxel (w, h) starts at (w * scale, h * scale).
                if (zoom >= 1.0f)   //ZOOM IN
                {
                    if (plane == Plane.YZ)
                    {
                        for (int h = 0; h < height; h++)
                            for (int s = 0; s < slices; s++)
                                for (int i = 0; i < (int)scale; i++)
                                    for (int j = 0; j < (int)scale; j++)
                                        SetPixelPtr(bmpData, (h * (int)scale) + i, (s * (int)scale) + j,
                                             RemapValueToBrightnessI(dataArrayInt[imageIndex, h, s]));
                    }
                    else if (plane == Plane.XZ)
                    {
                        for (int w = 0; w < width; w++)
                            for (int s = 0; s < slices; s++)
                                for (int i = 0; i < (int)scale; i++)
                                    for (int j = 0; j < (int)scale; j++)
                                        SetPixelPtr(bmpData, (w * (int)scale) + i, (s * (int)scale) + j,
                                            RemapValueToBrightnessI(dataArrayInt[w, imageIndex, s])); 
                    }
                    else if (plane == Plane.XY)
                    {
                        for (int w = 0; w < width; w++)
                            for (int h = 0; h < height; h++)
                                for (int i = 0; i < (int)scale; i++)
                                    for (int j = 0; j < (int)scale; j++)
                                        SetPixelPtr(bmpData, ((int)scale * w) + i, ((int)scale * h) + j,
                                            RemapValueToBrightnessI(dataArrayInt[w, h, imageIndex]));
                    }
                }
                else   //ZOOM OUT
                {
                    // Zoom out: every |scale|-th voxel along both axes becomes one pixel. Integer
                    // division of the loop bounds keeps reads inside the array and writes inside
                    // the truncated bitmap, so 100 voxels at scale -3 read 0, 3, ... 96 into
                    // pixels 0 to 32.
                    if (plane == Plane.YZ)
                    {
                        for (int h = 0; h < height / Math.Abs(scale); h++)
                            for (int s = 0; s < slices / Math.Abs(scale); s++)
                                SetPixelPtr(bmpData, h, s, RemapValueToBrightnessI(dataArrayInt[imageIndex, h * (int)Math.Abs(scale), s * (int)Math.Abs(scale)]));
                    }
                    else if (plane == Plane.XZ)
                    {
                        for (int w = 0; w < width / Math.Abs(scale); w++)
                            for (int s = 0; s < slices / Math.Abs(scale); s++)
                                SetPixelPtr(bmpData, w, s, RemapValueToBrightnessI(dataArrayInt[w * (int)Math.Abs(scale), imageIndex, s * (int)Math.Abs(scale)]));
                    }
                    else if (plane == Plane.XY)
                    {
                        for (int w = 0; w < width / Math.Abs(scale); w++)
                            for (int h = 0; h < height / Math.Abs(scale); h++)
                                SetPixelPtr(bmpData, w, h, RemapValueToBrightnessI(dataArrayInt[w * (int)Math.Abs(scale), h * (int)Math.Abs(scale), imageIndex]));
                    }
                }
            }
            else if (valueDataType == ValueDataType.Scalar)
            {
                // Same sampling as the Integer branch, reading the double array.
                if (zoom >= 1.0f)   //ZOOM IN
                {
                    if (plane == Plane.YZ)
                    {
                        for (int h = 0; h < height; h++)
                            for (int s = 0; s < slices; s++)
                                for (int i = 0; i < (int)scale; i++)
                                    for (int j = 0; j < (int)scale; j++)
                                        SetPixelPtr(bmpData, (h * (int)scale) + i, (s * (int)scale) + j,
                                             RemapValueToBrightnessD(dataArrayDouble[imageIndex, h, s]));
                    }
                    else if (plane == Plane.XZ)
                    {
                        for (int w = 0; w < width; w++)
                            for (int s = 0; s < slices; s++)
                                for (int i = 0; i < (int)scale; i++)
                                    for (int j = 0; j < (int)scale; j++)
                                        SetPixelPtr(bmpData, (w * (int)scale) + i, (s * (int)scale) + j,
                                            RemapValueToBrightnessD(dataArrayDouble[w, imageIndex, s])); 
                    }
                    else if (plane == Plane.XY)
                    {
                        for (int w = 0; w < width; w++)
                            for (int h = 0; h < height; h++)
                                for (int i = 0; i < (int)scale; i++)
                                    for (int j = 0; j < (int)scale; j++)
                                        SetPixelPtr(bmpData, ((int)scale * w) + i, ((int)scale * h) + j,
                                            RemapValueToBrightnessD(dataArrayDouble[w, h, imageIndex]));
                    }
                }
                else   //ZOOM OUT
                {
                    if (plane == Plane.YZ)
                    {
                        for (int h = 0; h < height / Math.Abs(scale); h++)
                            for (int s = 0; s < slices / Math.Abs(scale); s++)
                                SetPixelPtr(bmpData, h, s, RemapValueToBrightnessD(dataArrayDouble[imageIndex, h * (int)Math.Abs(scale), s * (int)Math.Abs(scale)]));
                    }
                    else if (plane == Plane.XZ)
                    {
                        for (int w = 0; w < width / Math.Abs(scale); w++)
                            for (int s = 0; s < slices / Math.Abs(scale); s++)
                                SetPixelPtr(bmpData, w, s, RemapValueToBrightnessD(dataArrayDouble[w * (int)Math.Abs(scale), imageIndex, s * (int)Math.Abs(scale)]));
                    }
                    else if (plane == Plane.XY)
                    {
                        for (int w = 0; w < width / Math.Abs(scale); w++)
                            for (int h = 0; h < height / Math.Abs(scale); h++)
                                SetPixelPtr(bmpData, w, h, RemapValueToBrightnessD(dataArrayDouble[w * (int)Math.Abs(scale), h * (int)Math.Abs(scale), imageIndex]));
                    }
                }
            }
            #endregion

            // The bits are unlocked before the bitmap is returned, as GDI+ requires before the
            // bitmap is drawn.
            bmp.UnlockBits(bmpData);

            return bmp;
        }

        /// <summary>
        /// Subtracts minValue, scales by inverseDataValuesInterval and truncates to a byte; with
        /// invert set, gray 127 becomes 128.
        /// </summary>
        private byte RemapValueToBrightnessI(int value)
        {
            byte v = (byte)((value - minValue) * inverseDataValuesInterval);

            if (invert)
                return (byte)(255 - v);
            else
                return v;
        }

        /// <summary>
        /// Double version of the same mapping.
        /// </summary>
        private byte RemapValueToBrightnessD(double value)
        {
            byte v = (byte)((value - minValue) * inverseDataValuesInterval);

            if (invert)
                return (byte)(255 - v);
            else
                return v;
        }

        /// <summary>
        /// Writes the same byte to the blue, green and red bytes of pixel (x, y). Rows start at
        /// multiples of Stride, which includes any row padding, so a row is not assumed to be
        /// exactly 3 * width bytes.
        /// </summary>
        unsafe void SetPixelPtr(System.Drawing.Imaging.BitmapData bmData, int x, int y, byte brightness)
        {
            int nBitsPerPixel = 3;

            byte* pMem = (byte*)bmData.Scan0 + (y * bmData.Stride) + (x * nBitsPerPixel);
            *pMem = brightness;
            *(pMem + 1) = brightness;
            *(pMem + 2) = brightness;
        }
    }
}
