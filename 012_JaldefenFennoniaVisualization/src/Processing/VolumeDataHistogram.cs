using System;
using System.Collections.Generic;
using Jaldefen.Fennonia.Core;
using System.Drawing;
using Jaldefen.Fennonia.Numerics;
using System.Threading;
using System.ComponentModel;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    /// <summary>
    /// Histogram module. It is used to crate histogram of values in FennoniaArray.
    /// </summary>     
    [PortInfo("InVolData",
              "Input volume data.")]
    public class VolumeDataHistogram : Module
    {
        /// <summary>
        /// Starts true so the first Execute draws; property setters set it again to force a redraw
        /// without recounting.
        /// </summary>
        bool paramsChanged = true;
        bool showGuideLines = true;
        bool logarithmicScale = true;
        int fontSize = 9;

        Bitmap bmp;
        int width = 800;
        int height = 600;
        int leftMargin = 90;
        int margin = 70;
        int yLabels = 3;
        int xLabels = 15;
        public Color oddBarColor = Color.Black;
        public Color evenBarColor = Color.Red;

        int[] data;
        string pointAttributesName = "Values";
        System.Collections.Generic.SortedList<int, int> sortedList;
        /// <summary>
        /// minValue and maxValue hold occurrence counts, not data values; minValueKey and
        /// maxValueKey hold the data values that reach them.
        /// </summary>
        int minValue = int.MaxValue;
        int maxValue = int.MinValue;
        int minValueKey = 0;
        int maxValueKey = 0;


        RegGridND inData;
        /// <summary>
        /// FennoniaModule constructor.
        /// </summary>
        public VolumeDataHistogram()
        {
            AddInPort("InVolData", typeof(RegGridND));
        }

        /// <summary>
        /// Main execution method.
        /// </summary>
        public override void Execute()
        {
            ProgressInfo(0);
            // Counting runs only when the input changed. GenerateHistogram draws itself and clears
            // paramsChanged, so the following check does not draw a second time.
            if (!IsAllDataSame())
                GenerateHistogram();
            if (paramsChanged)
                DrawHistogram();
            
        }

        public void GenerateHistogram()
        {
            IsoSurfaceExtractor.GCClean();

            minValue = int.MaxValue;
            maxValue = int.MinValue;
            minValueKey = 0;
            maxValueKey = 0;
            sortedList = new SortedList<int, int>();
            
            // load data
            inData = (RegGridND)GetInput("InVolData");
            // The input must be a 3D array of Integer elements in the point attribute "Values";
            // other shapes or element types fail here or at the cast below.
            FennoniaArray tmp = inData.GetPointAttrs(pointAttributesName);
            int[] dims = tmp.Lengths;            

            // convert data (for faster processing)
            Console.Write("Converting data...");
            int start = Environment.TickCount;            

            // Flattens in row-major order: index = i * (dims[1] * dims[2]) + j * dims[2] + k.
            int dimYZ = dims[2] * dims[1];
            data = new int[dimYZ * dims[0]];
            int x1 = 0;
            int x2 = 0;
            double nd = (double)dims[0];

            start = Environment.TickCount;
            for (int i = 0; i < dims[0]; i++)
            {
                x1 = i * dimYZ;
                for (int j = 0; j < dims[1]; j++)
                {
                    x2 = x1 + j * dims[2];
                    for (int k = 0; k < dims[2]; k++)
                    {
                        data[x2 + k] = (int)(Integer)tmp[new int[] { i, j, k }];
                    }
                }
                // Conversion covers the first 20% of progress and counting the remaining 80%.
                ProgressInfo(0.2 * (i + 1) / nd);
            }
            Console.WriteLine("\t\tDone ({0} ms)", Environment.TickCount - start);

            // Drops references to the input so the collection that follows can reclaim it; only
            // the flat int copy is kept.
            tmp = null;
            inData = null;

            // compute histogram
            start = Environment.TickCount;
            Console.Write("Generating histogram...");

            CalculateItemOccurence();

            DrawHistogram();

            start = Environment.TickCount - start;
            Console.WriteLine("\tDone ({0} ms)", start);

            ProgressInfo(1.0);            

            paramsChanged = false;

            IsoSurfaceExtractor.GCClean();
        }

        /// <summary>
        /// After this, minValue and maxValue are the smallest and largest occurrence counts, which
        /// drive the y-axis scale.
        /// </summary>
        private void CalculateItemOccurence()
        {
            // Count occurrences of values and find the least frequent one
            for (int i = 0; i < data.Length; i++)
            {
                Add(data[i]);
                ProgressInfo(0.2 + 0.8 * (i + 1) / (double)data.Length);
            }

            // The minimum is taken after counting is complete, because counts are still changing
            // while values are added.
            foreach (KeyValuePair<int, int> kvp in sortedList)
                if (kvp.Value < minValue)
                {
                    minValue = kvp.Value;
                    minValueKey = kvp.Key;
                }
        }

        /// <summary>
        /// maxValue is updated whenever a key is added or incremented, so it is at least 1 once
        /// any value has been added.
        /// </summary>
        private void Add(int key)
        {
            if (sortedList.ContainsKey(key))
            {
                sortedList[key] = sortedList[key] + 1;
                if (sortedList[key] > maxValue)
                {
                    maxValue = sortedList[key];
                    maxValueKey = key;
                }
            }
            else
            {
                sortedList.Add(key, 1);
                if (1 > maxValue)
                {
                    maxValue = 1;
                    maxValueKey = key;
                }
            }
        }

        /// <summary>
        /// Draws histogram and displays it in HistogramForm (windows.form)
        /// </summary>    
        public void DrawHistogram()
        {
            Brush oddBrush = new SolidBrush(oddBarColor);
            Brush evenBrush = new SolidBrush(evenBarColor);
            // Both counts must be positive for the logarithm; if min equals max, the scale's
            // divisor below is zero.
            float log10Min = (float)Math.Log10((double)minValue);
            float log10Max = (float)Math.Log10((double)maxValue);

            bmp = new Bitmap(width, height);
            Graphics g = Graphics.FromImage(bmp);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            RectangleF rectangle;

            Font font = new Font("Arial", fontSize, FontStyle.Regular);
            Font fontSpec = new Font("Arial", fontSize, FontStyle.Bold);
            int count = 0;
            int actualHeight = height - 2 * margin;
            float x, h;
            float actualWidth = width - margin - leftMargin;
            // Each distinct value gets one bar of equal width, regardless of how far apart the
            // values are.
            float w = actualWidth / (sortedList.Count);

            // draw ruler for y axis (with respect to logarithmic scale)
            bool everyOdd = true;
            string s;
            StringFormat sf = new StringFormat();
            sf.FormatFlags = StringFormatFlags.DirectionVertical;
            g.DrawString("[occurence]", fontSpec, Brushes.Black, leftMargin - 1.5f * (float)font.Size, margin, sf);
            g.DrawString("[value]", fontSpec, Brushes.Black, width - 1.5f * margin, height - margin / 1.5f);

            // Keys in a SortedList are ascending, so index 0 is the smallest value and the last
            // index is the largest. An empty list throws here.
            s = "Value:\t\tMin = " + sortedList.Keys[0] + "  /  Max = " + sortedList.Keys[sortedList.Count - 1];
            g.DrawString(s, fontSpec, Brushes.Black, width / 4, margin / 4);
            s = "Occurence:\tMin = " + minValue.ToString() + " (value = " + minValueKey + ")" + "  /  Max = " + maxValue.ToString() + " (value = " + maxValueKey + ")";
            g.DrawString(s, fontSpec, Brushes.Black, width / 4, margin / 4 + 1.5f * font.Size);


            for (int i = 0; i <= yLabels; i++)//y
            {
                if (showGuideLines)
                    g.DrawLine(Pens.Green, leftMargin, height - margin - i * actualHeight / yLabels, width - margin, height - margin - i * actualHeight / yLabels);
                // Logarithmic labels are evenly spaced in log10. Example: with counts from 1 to
                // 1000 and 3 labels, they read 1, 10, 100, 1000.
                if (logarithmicScale)
                    g.DrawString(Math.Pow(10, log10Min + i * (log10Max - log10Min) / yLabels).ToString("0"), font, Brushes.Black, leftMargin / 4, height - margin - i * actualHeight / yLabels - 1.5f * font.Size);
                else
                    g.DrawString((minValue + i * (maxValue - minValue) / yLabels).ToString(), font, Brushes.Black, leftMargin / 4, height - margin - i * actualHeight / yLabels - 1.5f * font.Size);
            }

            // draw items
            foreach (KeyValuePair<int, int> kv in sortedList)
            {
                s = kv.Key.ToString();
                x = leftMargin + count * w;

                if (maxValue == minValue)
                    h = 2 + actualHeight;
                else if (logarithmicScale)
                    h = 2 + (actualHeight * ((float)Math.Log10((double)kv.Value) - log10Min)) / (log10Max - log10Min);
                else
                    h = 2 + (((float)actualHeight * ((float)kv.Value - (float)minValue)) / ((float)maxValue - (float)minValue));

                rectangle = new RectangleF(x, margin + actualHeight - h, w, h);

                // With more values than xLabels, about every (Count / (xLabels - 1))th bar is
                // labelled, plus the last one. Example: 300 values and 15 labels label every 21st
                // bar. When Count is 14 or fewer, only the last bar is labelled, and xLabels of 1
                // divides by zero.
                if (sortedList.Count > xLabels && count % (sortedList.Count / (xLabels - 1)) == 0 || (count == sortedList.Count - 1))             
                {         
                    g.DrawString(s, font, Brushes.Black, x + w / 2 - (float)s.Length * (float)font.Size / 2f, height - margin / 1.15f);                           
                    g.DrawLine(Pens.Black, x + w / 2, height - margin, x + w / 2, height - margin + 5);                   
                }

                if (everyOdd)
                    g.FillRectangle(oddBrush, rectangle);
                else
                    g.FillRectangle(evenBrush, rectangle);

                everyOdd = !everyOdd;

                count++;
            }

            {
                // The form runs modally on its own thread so Execute returns without waiting for
                // the window to close.
                Thread thread = new Thread(new ThreadStart(RunRenderer));
                thread.Start();
                paramsChanged = false;
            }
        }
        
        private void RunRenderer()
        {
            HistogramForm hf = new HistogramForm(bmp);
            hf.ShowDialog();
        }

        [Category("Histogram"),
        Description(" Color of odd bars in histogram."),
        Editor(typeof(System.Drawing.Imaging.ColorPalette), typeof(System.Drawing.Imaging.ColorPalette))]
         public Color OddBarColor
        {
            get
            {
                return oddBarColor;
            }
            set
            {
                oddBarColor = value;
                paramsChanged = true;
            }
        }


        [Category("Histogram"),
        Description(" Color of even bars in histogram."),
        Editor(typeof(System.Drawing.Imaging.ColorPalette), typeof(System.Drawing.Imaging.ColorPalette))]
        public Color EvenBarColor
        {
            get
            {
                return evenBarColor;
            }
            set
            {
                evenBarColor = value;
                paramsChanged = true;
            }
        }

        [Category("Histogram"),
        Description("Defines, whether to draw guidelines of the histogram.")]
        public bool ShowGuideLines
        {
            set
            {
                showGuideLines = value;
                paramsChanged = true;
            }
            get
            {
                return showGuideLines;
            }
        }

        [Category("Histogram"),
        Description("Use logarithmic scale for the y-axis.")]
        public bool LogarithmicScale
        {
            set
            {
                logarithmicScale = value;
                paramsChanged = true;
            }
            get
            {
                return logarithmicScale;
            }
        }

        [Category("Histogram"),
        Description("Width of the form where histogram is drawn.")]
        public int Width
        {
            set
            {
                width = value;
                paramsChanged = true;
            }
            get
            {
                return width;
            }
        }

        [Category("Histogram"),
        Description("Height of the form where histogram is drawn.")]
        public int Height
        {
            set
            {
                height = value;
                paramsChanged = true;
            }
            get
            {
                return height;
            }
        }


        [Category("Histogram"),
        Description("Number of labels on x axis.")]
        public int XLabels
        {
            set
            {
                xLabels = value;
                paramsChanged = true;
            }
            get
            {
                return xLabels;
            }
        }

        [Category("Histogram"),
        Description("Number of labels on y axis.")]
        public int YLabels
        {
            set
            {
                yLabels = value;
                paramsChanged = true;
            }
            get
            {
                return yLabels;
            }
        }

        [Category("Histogram"),
        Description("Number of labels on y axis.")]
        public int FontSize
        {
            set
            {
                fontSize = value;
                paramsChanged = true;
            }
            get
            {
                return fontSize;
            }
        }

        [Category("Histogram"),
        Description("Left margin (between border of the form and the y axis).")]
        public int LeftMargin
        {
            set
            {
                leftMargin = value;
                paramsChanged = true;
            }
            get
            {
                return leftMargin;
            }
        }

        [Category("Histogram"),
        Description("Margin of the border of the form.")]
        public int Margin
        {
            set
            {
                margin = value;
                paramsChanged = true;
            }
            get
            {
                return margin;
            }
        }
    }
}
