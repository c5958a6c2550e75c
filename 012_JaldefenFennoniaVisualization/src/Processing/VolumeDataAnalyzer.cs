/*
 * Builds a histogram of the integer values in a volume grid's point attribute and shows it as a
 * bar chart in a separate window. GenerateHistogram reads the grid from the "InVolData" port and
 * flattens its three-dimensional array into data. CalculateItemOccurence then counts every value
 * into the sorted dict through Add. DrawHistogram paints the counts onto a bitmap that RunRenderer
 * shows on its own thread. The counting methods fill the shared fields minValue, maxValue and
 * their keys and DrawHistogram reads them, so a draw needs a prior count; property setters raise
 * paramsChanged so the next Execute redraws.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace Jaldefen.Fennonia.Visualization.Processing
{
	// Add port infos
	[PortInfo("InVolData", "Input volume data.")]

	
	// Add module infos (category is required).
	[ModuleInfo("Pat Sample", "This module analyzes volume data in the sense of creating histogram from its values.", IconName = "Analyzer.ico", Category = "Gsvd")]
	public class VolumeDataAnalyzer : Module
	{

		#region members

		/// <summary>
		/// Bars alternate between these two colours from left to right, starting with oddBarColor
		/// for the smallest value.
		/// </summary>
		public Color
			oddBarColor = Color.Black,
			evenBarColor = Color.Red;

		#region Histogram specific params

		/// <summary>
		/// paramsChanged starts true so that the first Execute draws, and every property setter
		/// sets it again.
		/// </summary>
		public bool paramsChanged = true, showGuideLines = true, logarithmicScale = true;
		public int fontSize = 9, width = 800, height = 600, leftMargin = 90, margin = 70, yLabels = 3, xLabels = 15;

		/// <summary>
		/// Replaced on every draw; the renderer thread reads this field when it starts.
		/// </summary>
		Bitmap bmp = null;

		#endregion

		#region Input, output data

		/// <summary>
		/// Name of the point attribute read from the input grid.
		/// </summary>
		String pointAttributesName = "Values"; 

        // Linearized data
		int[] data = null;

        // Dictionary with occurence of values
		SortedList<int, int> dict = null;

        // Min and max valu with their particular keys
		int minValue = int.MaxValue, maxValue = int.MinValue, minValueKey = 0, maxValueKey = 0;

		/// <summary>
		/// Grid taken from the "InVolData" port on the last GenerateHistogram call.
		/// </summary>
		RegGridND inData = null;
		#endregion

		#endregion

		#region MENTAT methods

		/// <summary>
		/// The default constructor.
		/// </summary>
		public VolumeDataAnalyzer()
		{
			// Necessary ports.
			AddInPort("InVolData", typeof(RegGridND));
		}

        /// <summary>
        /// Actual presentation of the data.
        /// </summary>
        public override void Execute()
        {
            // When IsAllDataSame is true the old counts are kept and only a parameter change
            // triggers a redraw.
            ProgressInfo(0);
            if (!IsAllDataSame())
                GenerateHistogram();

            // GenerateHistogram already draws and clears paramsChanged, so this second draw only
            // runs when the counts were reused.
            if (paramsChanged)
                DrawHistogram();
		}

		public void GenerateHistogram()
		{
			// Reset so the extremes from the previous run do not leak into this count.
			minValue = int.MaxValue;	maxValue = int.MinValue;
		    minValueKey = 0;	maxValueKey = 0;

			dict = new SortedList<int, int>();

			// Get input grid
			inData = (RegGridND)GetInput("InVolData");
			FennoniaArray data3D = inData.GetPointAttrs(pointAttributesName);
			int[] lengths = data3D.Lengths;
			
			// Create linear array of all used data (three dimensional to one dimensional)
			Console.Write("Converting data...");
			int time = 0;
			// Elements per x slice; for lengths [4,5,6] that is 30, and data holds 120 ints.
			int dataLen = lengths[2] * lengths[1];
			data = new int[dataLen * lengths[0]];
			
			int shift = 0;
			int shift2 = 0;
			// Despite its name this is the x extent, so the first pass reports progress from 0 up
			// to 0.2.
			double onePercent = (double)lengths[0];
			time = Environment.TickCount;

			// Convert data
			for (int x = 0; x < lengths[0];x++)
			{
				shift = x * dataLen;
				for (int y = 0; y < lengths[1]; y++)
				{
					// Row-major index with z fastest: element (2,3,1) of a [4,5,6] grid lands at
					// 2*30 + 3*6 + 1 = 79.
					shift2 = shift + y * lengths[2];
					for (int z = 0; z < lengths[2]; z++) 
					{
						data[shift2 + z] = (int)(Integer)data3D[x, y, z];
					}
				}
				ProgressInfo(0.2 * (x + 1) / onePercent);
			}
				
			Console.WriteLine("\t\tDone ({0} ms)", Environment.TickCount - time);

			time = Environment.TickCount;
			Console.Write("Generating histogram...");
			// Create histogram
			CalculateItemOccurence();
			// Drawing here means Execute does not draw a second time, because paramsChanged is
			// cleared below.
			DrawHistogram();

			Console.WriteLine("\tDone ({0} ms)", time = (Environment.TickCount - time));
			ProgressInfo(1);
			paramsChanged = false;
		}

		private void CalculateItemOccurence()
		{
			// Progress moves from 0.2 to 1.0 across this loop, continuing where the conversion
			// stopped.
			for (int i = 0; i < data.Length; i++)
			{
				Add(data[i]);
				ProgressInfo(0.2 + 0.8 * (i + 1) / data.Length);
			}

			// Get the key of the min occurence
			foreach (KeyValuePair<int, int> element in dict)
			{
				// Strict comparison over ascending keys keeps the smallest value among equally
				// rare ones; for data 5,5,7 the minimum is 1 with key 7.
				if (element.Value < minValue)
				{
					minValue = element.Value;
					minValueKey = element.Key;
				}
			}
		}

		#endregion

		#region other methods

		/// <summary>
		/// Paints axis titles, summary lines, guide lines and bars for the current dict onto a new
		/// width by height bitmap, then opens a window with it on a new thread.
		/// </summary>
		public void DrawHistogram()
		{
			Brush oddBars = new SolidBrush(oddBarColor);
			Brush evenBars = new SolidBrush(evenBarColor);
		
			// Log10 of the smallest and largest occurrence define the logarithmic y range. When
			// every value occurs equally often the two are equal and every bar is drawn at full
			// height.
			float logMinValue = (float)System.Math.Log10((double)minValue);
			float logMaxValue = (float)System.Math.Log10((double)maxValue);

			bmp = new Bitmap(width, height);
			System.Drawing.Graphics dc = System.Drawing.Graphics.FromImage(bmp);
			dc.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			dc.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

			RectangleF drawedRec;
			Font font = new Font("Arial", fontSize, FontStyle.Regular); 
			Font mainFont = new Font("Arial", fontSize, FontStyle.Bold); 

			int x = 0;
			// For the defaults 600 and 70 this is 460 pixels between top and bottom margins.
			int axisHeight = height - 2 * margin;
			float barStartX;
			float barStartY;
			float graphWidth = (float)(width - margin - leftMargin);
			// With the defaults 640 pixels are shared by all distinct values, so 64 values give
			// 10-pixel bars.
			float barWidth = graphWidth / dict.Count;
            bool isOdd = true;

			string label;

			StringFormat drawFormat = new StringFormat();
			// Vertical text for the y-axis title.
			drawFormat.FormatFlags = StringFormatFlags.DirectionVertical;
		

			#region Histogram specific
            // Writing occurence label
            dc.DrawString("[occurence]", mainFont, Brushes.Black, leftMargin - 1.5f * font.Size, margin, drawFormat);

            // Writing value label
            dc.DrawString("[value]", mainFont, Brushes.Black, width - 1.5f * margin, height - margin / 1.5f);
			// SortedList keeps keys ascending, so the first and last key are the smallest and
			// largest value.
			label = "Value:\t\tMin = " + dict.Keys[0] + "  /  Max = " + dict.Keys[dict.Count - 1];
			dc.DrawString(label, mainFont, Brushes.Black, width / 4, margin / 4);

            label = "Occurence:\tMin = " + minValue.ToString() + " (value = " + minValueKey + ")  /  Max = " + maxValue.ToString() +" (value = " + maxValueKey + ")"; 
			dc.DrawString(label, mainFont, Brushes.Black, width / 4, margin / 4 + font.Size * 1.5f);

			// Draws yLabels + 1 lines; with axisHeight 460 and yLabels 3 they sit at y = 530, 377,
			// 224 and 70 through integer division.
			for (int w = 0; w <= yLabels; w++)
			{
				if (showGuideLines)
                    dc.DrawLine(Pens.Green, leftMargin, height - margin - w * axisHeight / yLabels, width - margin, height - margin - w * axisHeight / yLabels);

				// Labels are spread evenly in log10 space; counts from 1 to 1000 with 3 steps give
				// 1, 10, 100, 1000.
				if (logarithmicScale)
					dc.DrawString(System.Math.Pow(10, logMinValue + w * (logMaxValue - logMinValue) / yLabels).ToString("0"), font, Brushes.Black, leftMargin / 4, height - margin - w * axisHeight / yLabels - font.Size * 1.5f);
				else
					dc.DrawString((minValue + w * (maxValue - minValue) / yLabels).ToString(), font, Brushes.Black, leftMargin / 4, height - margin - w * axisHeight / yLabels - font.Size * 1.5f);
			}

			// Drawing the bars
			foreach (KeyValuePair<int, int> element in dict)
			{
				// barStartY below is the bar's height, not a coordinate; the 2 added pixels keep
				// the rarest value visible and let the most common reach 2 pixels past the top
				// line.
				label = element.Key.ToString();

                // Calculate the beginnig of the bar in X direction
				barStartX = leftMargin + x * barWidth;

				// Calculate the height of the bar in Y direction
				if (maxValue == minValue)
					barStartY = (float)2 + axisHeight;
				else if (logarithmicScale)
					barStartY = (float)2 + (axisHeight * ((float)System.Math.Log10((double)element.Value) - logMinValue) / (logMaxValue - logMinValue));
				else
					barStartY = (float)2 + (float)(axisHeight * (element.Value - minValue)) / (float)(maxValue - minValue);

                // Create rectangle representing the bar
				drawedRec = new RectangleF(barStartX, margin + axisHeight - barStartY, barWidth, barStartY);

                // With 100 values and 15 labels every 7th bar (0, 7, ..., 98) is labelled, and the
                // last bar always is.
                if ((dict.Count > xLabels && x % (dict.Count / (xLabels - 1)) == 0) || x == dict.Count - 1)
				{
					// Shifts the text left by about half its width so it centres under the bar's
					// tick.
					dc.DrawString(label, font, Brushes.Black, barStartX + barWidth / 2 - label.Length * font.Size / 2, height - margin / 1.15f);
					dc.DrawLine(Pens.Black, barStartX + barWidth / 2, height - margin, barStartX + barWidth / 2, height - margin + 5);
				}

				if (isOdd)
				    dc.FillRectangle(oddBars, drawedRec);
				else
					dc.FillRectangle(evenBars, drawedRec);

				isOdd = !isOdd;
				x++;
			}

			#endregion

			// The modal dialog runs on its own thread so the module returns without waiting for
			// the window to close; each draw opens another window.
			Thread t = new Thread(RunRenderer);
            t.Start();
            paramsChanged = false;
		}

		/// <summary>
		/// Tracks the highest count during counting so no second pass is needed for the maximum;
		/// ties keep the key that reached the count first in data order.
		/// </summary>
		private void Add(int key)
		{
			if (dict.ContainsKey(key))
			{
				dict[key]++;
				// New maximum has been found and it's key
				if (dict[key] > maxValue)
				{
					maxValue = dict[key];
					maxValueKey = key;
				}
			}
			else
			{
				dict.Add(key, 1);
				// maxValue is reset to int.MinValue, so only the first inserted key sets it to 1
				// here.
				if (maxValue < 1)
				{
					maxValue = 1;
					maxValueKey = key;
				}
			}
		}

		private void RunRenderer()
		{
            // Takes bmp as it is when the thread runs.
            HistogramForm histoForm = new HistogramForm(bmp);
            histoForm.ShowDialog();
		}

		#endregion

		#region properties
		#region Histogram specific properties

		[System.ComponentModel.Editor(typeof(System.Drawing.Imaging.ColorPalette), typeof(System.Drawing.Imaging.ColorPalette))]
		[System.ComponentModel.Description(" Color of odd bars in histogram.")]
		[System.ComponentModel.Category("Histogram")]
		public Color OddBarColor
		{
			get { return oddBarColor; }
			set 
			{ 
				oddBarColor = value;
				// Each setter marks the layout as changed so the next Execute redraws even when
				// the counts are reused.
				paramsChanged = true;
			}
		}

		[System.ComponentModel.Editor(typeof(System.Drawing.Imaging.ColorPalette), typeof(System.Drawing.Imaging.ColorPalette))]
		[System.ComponentModel.Description(" Color of even bars in histogram.")]
		[System.ComponentModel.Category("Histogram")]
		public Color EvenBarColor
		{
			get { return evenBarColor; }
			set
			{
				evenBarColor = value;
				paramsChanged = true;
			}
		}

		[System.ComponentModel.Description("Defines, whether to draw guidelines of the histogram.")]
		[System.ComponentModel.Category("Histogram")]
		public bool ShowGuideLines
		{
			get { return showGuideLines; }
			set
			{
				showGuideLines = value;
				paramsChanged = true;
			}
		} 

		[System.ComponentModel.Description("Use logarithmic scale for the y-axis.")]
		[System.ComponentModel.Category("Histogram")]
		public bool LogarithmicScale
		{
            get { return logarithmicScale; }
            set
            {
                logarithmicScale = value;
            	paramsChanged = true;
			}
		}
	
		[System.ComponentModel.Description("Width of the form where histogram is drawn.")]
		[System.ComponentModel.Category("Histogram")]
		public int Width
		{
			get { return width; }
			set
			{
				width = value;
				paramsChanged = true;
			}
		}

		[System.ComponentModel.Description("Height of the form where histogram is drawn.")]
		[System.ComponentModel.Category("Histogram")]
		public int Height
		{
			get { return height; }
			set
			{
				height = value;
				paramsChanged = true;
			}
		}

		[System.ComponentModel.Description("Number of labels on x axis.")]
		[System.ComponentModel.Category("Histogram")]
		public int XLabels
		{
			get { return xLabels; }
			set
			{
				xLabels = value;
				paramsChanged = true;
			}
		}

		[System.ComponentModel.Description("Number of labels on y axis.")]
		[System.ComponentModel.Category("Histogram")]
		public int YLabels
		{
			get { return yLabels; }
			set
			{
				yLabels = value;
				paramsChanged = true;
			}
		}

		[System.ComponentModel.Description("Number of labels on y axis.")]
		[System.ComponentModel.Category("Histogram")]
		public int FontSize
		{
			get { return fontSize; }
			set
			{
				fontSize = value;
				paramsChanged = true;
			}
		}

		[System.ComponentModel.Description("Left margin (between border of the form and the y axis).")]
		[System.ComponentModel.Category("Histogram")]
		public int LeftMargin
		{
			get { return leftMargin; }
			set
			{
				leftMargin = value;
				paramsChanged = true;
			}
		}
		
		[System.ComponentModel.Description("Margin of the border of the form.")]
		[System.ComponentModel.Category("Histogram")]
		public int Margin
		{
			get { return margin; }
			set
			{
				margin = value;
				paramsChanged = true;
			}

		}

		#endregion
		#endregion
	}
}
