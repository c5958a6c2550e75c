/*
 * Turns one slice of a three-dimensional scalar grid into a 24-bit grayscale bitmap and shows it
 * in a window on its own thread. Execute calls ViewImage, which copies the named point attribute
 * into a static int array. It takes the value range from the Min and Max user tags or scans every
 * voxel of every slice, then sizes the bitmap. RegGridNDtoBitmap maps each pixel of the slice at
 * imageIndex through RemapValueToBrightness and writes it with SetPixelPtr. The state lives in
 * static fields, so all instances share one dataset, range, slice index and bitmap.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Strings;
using Jaldefen.Fennonia.Visualization.Renderers;

namespace Jaldefen.Fennonia.Visualization.Renderers
{
    /// <summary>
    /// Simple scalar DICOM renderer/profile viewer. Takes a regular grid where attribute is a scalar.
    /// </summary>
    [ModuleInfo(
        "Alex Example",
		"Module renders DICOM (.dcm) images.\n\n- 'I' invert image" +
		"\n- 'Left/Down arrow' previous image" +
		"\n- 'Right/Up arrow' next image." +
		"\n\nComment: " +
		"Pixel values are normalized to 0-255 interval within all the dataset (i.e. not only " +
		"each one image independently to the others in the dataset.).",
		IconName = "DICOM_Viewer.ico")]
	[PortInfo("InDICOMImageSet", "Directory containing DICOM images.")]
    public class DICOM_Viewer : Module
    {
		#region consts, members
		/// <summary>
		/// When true, values are scaled linearly over minValue to maxValue; otherwise
		/// RemapValueToBrightness uses a fixed window.
		/// </summary>
		public static bool normalize = true;
		public static bool invert = false;
		public static int slices = 0, width = 0, height = 0;
		/// <summary>
		/// Selects the slice, the third index of dataArrayInt. Because it is public and static, it
		/// can be changed between calls to RegGridNDtoBitmap.
		/// </summary>
		public static int imageIndex = 0;
		static Rectangle rect;
		public static double minValue = 0.0;
		public static double maxValue = 0.0;
		/// <summary>
		/// Inverse value of data array's interval.
		/// </summary>
		static double inverseDataValuesInterval = 0.0;
		static int[, ,] dataArrayInt = null;
		static Bitmap bmp = null;

		/// <summary>
		/// Starts true so the first Execute renders; the PointAttributName setter sets it again.
		/// </summary>
		bool paramsChanged = true;
		string pointAttributName = "Values";
		FennoniaString text = (FennoniaString)"Image";
		int[] size = null;
		#endregion
		#region ctors
        /// <summary>
        /// Default constructor. Register input port.
        /// </summary>
        public DICOM_Viewer()
        {
            // ViewImage casts this port's input to RegGridND.
            AddInPort("InDICOMImageSet", typeof(RegGridND));
        }
		#endregion
        #region methods
        /// <summary>
        /// Method execute module based parameters.
        /// </summary>
        public override void Execute()
		{
			ProgressInfo(0.0);
			// Renders when IsAllDataSame reports a change in the inputs or a parameter has been
			// set.
			if (!IsAllDataSame() || paramsChanged)
				ViewImage();
		}

  
		/// <summary>
		/// Takes and render slice(s) from chosen data set.
		/// </summary>
		unsafe void ViewImage()
		{
			#region clean mem
			// Two forced collections around WaitForPendingFinalizers also reclaim objects released
			// by finalizers before the large copy is allocated.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			System.Threading.Thread.Sleep(10);
			#endregion
			RegGridND data = ((RegGridND)GetInput("InDICOMImageSet"));

            if (data == null)
				throw new ArgumentException("Passed variable 'data' cannot be null.");
			// Each bound is handled on its own: if only "Min" is tagged, the maximum is still
			// found by scanning.
			bool computeMin = !data.UserTags.ContainsKey("Min");
			bool computeMax = !data.UserTags.ContainsKey("Max");
			if (!computeMin)
				minValue = (double)((Scalar)data.UserTags["Min"]);
			if (!computeMax)
				maxValue = (double)((Scalar)data.UserTags["Max"]);

			FennoniaArray tmp = data.GetPointAttrs(pointAttributName);
			size = tmp.Lengths;
			// The grid's second axis holds the slices and the third holds the image rows.
			width = size[0];
			slices = size[1];
			height = size[2];
			// Falls back to the first slice when a new dataset has fewer slices than the current
			// index.
			if (imageIndex >= slices)
				imageIndex = 0;
			dataArrayInt = new int[width, height, slices];

			Console.Write("Converting data...");
			int start = Environment.TickCount;
			//copy data array to make easy memory access
			float inverseWidth = 0.9f / width;
			// The loops run k innermost, matching the row-major layout of
			// int[width,height,slices], so *t++ fills dataArrayInt[i,j,k] from tmp[i,k,j]. The
			// copy reports progress up to 0.9: width 512 adds about 0.00176 per column, and 1.0 is
			// sent at the end.
			fixed (int* ptrArray = &dataArrayInt[0, 0, 0])
			{
				int* t = ptrArray;
				for (int i = 0; i < width; i++)
				{
					for (int j = 0; j < height; j++)
					{
						for (int k = 0; k < slices; k++)
							*t++ = (int)(Integer)tmp[new int[] { i, k, j }];
					}
					ProgressInfo((i+1) * inverseWidth);
				}
			}
			Console.WriteLine("\t\tDone ({0} ms)", Environment.TickCount - start);
			// The scan covers all slices, so one value maps to the same brightness on every slice.
			if (computeMin || computeMax)
			{
				int lo = int.MaxValue, hi = int.MinValue;
				foreach (int v in dataArrayInt)
				{
					if (v < lo) lo = v;
					if (v > hi) hi = v;
				}
				if (computeMin) minValue = lo;
				if (computeMax) maxValue = hi;
			}
			// Drops the local references so the collection below can reclaim the source arrays if
			// nothing else holds them.
			tmp = null;
			data = null;
			#region clean mem
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			System.Threading.Thread.Sleep(10);
			#endregion

			bmp = new Bitmap(width, height);
			// inverseDataValuesInterval, set next, is 255/(max-min): min -1000 and max 3000 give
			// 0.06375, so 1000 maps to 2000*0.06375 = 127.5, truncated to 127. An empty range
			// gives 0, so every normalized pixel is 0 (255 when inverted).
			rect = new Rectangle(0, 0, width, height);
			//compute inverse of data values interval
			inverseDataValuesInterval = maxValue > minValue ? (double)0xFF / (maxValue - minValue) : 0.0;
			//critical section - run new thread (Form is UI and must run in different thread)
			text = (FennoniaString)(imageIndex + 1 + " / " + slices);
			// The caption reads e.g. "3 / 40" for imageIndex 2. RegGridNDtoBitmap fills the bitmap
			// just created and returns the same instance.
			bmp = RegGridNDtoBitmap();

			// ShowDialog blocks only the new thread, so ViewImage goes on to collect memory and
			// report progress 1.0 while the window is open.
			System.Threading.Thread UIthread = new System.Threading.Thread(new System.Threading.ThreadStart(RunRenderer));
			UIthread.Start();

			#region clean mem
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			System.Threading.Thread.Sleep(10);
			#endregion

			ProgressInfo(1.0);
		}

		/// <summary>
		/// Needs bmp, rect, width, height and dataArrayInt set by ViewImage, and imageIndex below
		/// slices. It overwrites bmp in place and returns the same object.
		/// </summary>
		public static Bitmap RegGridNDtoBitmap()
		{
			byte msbValue;
			BitmapData bmData = bmp.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					msbValue = RemapValueToBrightness(dataArrayInt[i, j, imageIndex]);
					SetPixelPtr(bmData, i, j, msbValue);
				}
			}
			bmp.UnlockBits(bmData);
			return bmp;
		}

		private static byte RemapValueToBrightness(int value)
		{
			byte msbValue = 0;
			// Outside normalize mode, (value+1024)>>3 is clamped to 0-255: -1024 gives 0, 0 gives
			// 128, and 1016 or more gives 255. Below -1024 the arithmetic shift yields a negative
			// value that clamps to 0.
			if (DICOM_Viewer.normalize)
				msbValue = (byte)((value - minValue) * inverseDataValuesInterval);
			else
			{
				//visible bones
				int shifted = (value + 1024) >> 3;
				//preview
				if (shifted > 0xFF)
					shifted = 0xFF;
				if (shifted < 0)
					shifted = 0x0;
				msbValue = (byte)shifted;
			}
			// Inversion mirrors the byte, so 0 becomes 255 and 200 becomes 55.
			return invert
				? (byte)(0xFF - msbValue)
				: msbValue;
		}

		/// <summary>
		/// The pixel address is Scan0 + y*Stride + x*3. Stride is used because rows may be padded
		/// beyond width*3, and equal bytes in the three channels give gray.
		/// </summary>
		private static unsafe void SetPixelPtr(BitmapData bmData, int x, int y, byte brightness)
		{
			int bytesPerPixel = 3;
			byte* whitePixel = (byte*)((IntPtr)bmData.Scan0 + (y * bmData.Stride) + (x * bytesPerPixel));
			//set pixels as grayscale
			*whitePixel = brightness;
			*(whitePixel + 1) = brightness;
			*(whitePixel + 2) = brightness;
		}

		/// <summary>
		/// Opens renderer window.
		/// </summary>
        private void RunRenderer()
        {
			// ImageForm receives the shared bitmap and the slice caption; ShowDialog keeps this
			// thread busy until the window closes.
			ImageForm image = new ImageForm(bmp, (string)text);
			image.ShowDialog();
        }
        #endregion
		#region module parameters
		/// <summary>
		/// Name for point attribute.
		/// </summary>
		[Description("Cell attribute name.")]
		public string PointAttributName
		{
			get { return this.pointAttributName; }
			// Marks parameters as changed, so the next Execute renders again with the new
			// attribute name.
			set { pointAttributName = value; this.paramsChanged = true; }
		}
		#endregion
	}
}
