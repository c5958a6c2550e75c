/*
 * Loads a numbered series of image files named <prefix><index><suffix>, for every index from
 * StartIndex to EndIndex inclusive, into one 3D FennoniaArray indexed by x, y and slice. DataType
 * picks the per-pixel value to store: a Scalar holding one colour channel, hue, saturation or
 * brightness, or a ColorRGBA holding the full colour. The first file is opened only to size the
 * array. Every file, including that first one, is then opened again, read pixel by pixel and
 * disposed. Changing any setting raises a flag that makes Execute reload, as do AlwaysReload and
 * an empty cache; otherwise the cached array is published again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Testing
{
    [PortInfo("VolumeArray","A 3D FennoniaArray that contains the images where first two dimensions represent X and Y directions in the inputs, third being the index of the image")]
    public class VolumeImageLoader : Module
    {
        private int startIndex = 0;
        private int endIndex = 10;
        private string prefix = "file";
        private string suffix = ".jpg";
        private string dataType = "V";
        /// <summary>
        /// Raised by every property setter and cleared after a completed load in Execute. While it
        /// stays false and AlwaysReload is off, the files are not read again.
        /// </summary>
        private bool paramsChanged = true;
        /// <summary>
        /// When true, Execute rereads every file on each run even if no setting changed.
        /// </summary>
        private bool alwaysReload = false;
        private FennoniaArray output = null;

        [Description("Defines wether the data should be reloaded even when no filename generating parameteres are changed. Set to true if the data in the files may change between the runs of the map, otherwise set to false to speed the process up significantly.")]
        public bool AlwaysReload
        {
            get
            {
                return alwaysReload;
            }

            set
            {
                alwaysReload = value;
                paramsChanged = true;
            }
        }
        
        [Category("File name")]
        [Description("Starting index for the <prefix><number><suffix> pattern. This index will be used.")]
        public int StartIndex
        {
            get
            {
                return startIndex;
            }

            set
            {
                // The index is joined as a plain decimal number, so StartIndex 7 with the default
                // prefix and suffix names file7.jpg, with no zero padding.
                startIndex = value;
                paramsChanged = true;
            }
        }

        [Description("Ending index for the <prefix><number><suffix> pattern. This index will be used.")]
        [Category("File name")]
        public int EndIndex
        {
            get
            {
                return endIndex;
            }

            set
            {
                // EndIndex is checked against StartIndex only in Execute, so the two may be set in
                // either order.
                endIndex = value;
                paramsChanged = true;
            }
        }

        [Description("Filename prefix for the <prefix><number><suffix> pattern. Should also contain full path.")]
        [Category("File name")]
        public string Prefix
        {
            get
            {
                return prefix;
            }

            set
            {
                // Prefix, index and suffix are joined directly, so any directory and path
                // separator must be part of the prefix itself.
                prefix = value;
                paramsChanged = true;
            }
        }

        [Category("File name")]
        [Description("Filename suffix for the <prefix><number><suffix> pattern. Should also contain file extension.")]
        public string Suffix
        {
            get
            {
                return suffix;
            }

            set
            {
                suffix = value;
                paramsChanged = true;
            }
        }

        [Category("Data Type")]
        [Description("Specifies data to be loaded. Use R, G or B for channel values, H S or V for Hue, Saturation or Brightness, or RGB for color triplet.")]
        public string DataType
        {
            get
            {
                return dataType;
            }

            set
            {
                // The comparison is exact and case sensitive, so "rgb" or "r" is rejected. A
                // rejected value leaves both dataType and the change flag unchanged.
                if (value == "R" || value == "G" || value == "B" || value == "H" || value == "S" || value == "V" || value == "RGB") {
                    dataType = value;
                    paramsChanged = true;
                } else throw new FennoniaException(this,"DataType must be one of following: R, G, B, H, S, V or RGB.");
            }
        }

        public VolumeImageLoader()
        {
            // The module has only an output port, so its data comes entirely from the file name
            // settings.
            AddOutPort("VolumeArray", typeof(FennoniaArray));
        }

        public override void Execute()
        {
            // Reload when any setting changed, when AlwaysReload is on, or when nothing has been
            // loaded yet.
            if (paramsChanged || alwaysReload || output == null)
            {
                // Equal indices are allowed and load a single slice.
                if (endIndex < startIndex)
                {
                    throw new FennoniaException(this, "EndIndex cannot be lower than StartIndex!");
                }
                Bitmap temp = null;
                try
                {
                    // Only the first file is opened here, to learn the width and height used for
                    // every slice. Each case below disposes it once the array has been created.
                    temp = new Bitmap(prefix + startIndex+suffix);
                }
                catch (Exception e)
                {
                    // Any load failure, such as a missing file or an unreadable format, is
                    // rethrown as an FennoniaException with the original message.
                    throw new FennoniaException(this, "Loading of bitmap failed. Message:"+e.Message);
                }
                // dataType can hold only one of the seven values the setter accepts, starting with
                // "V", so exactly one case runs.
                switch (dataType)
                {
                    case "R":
                        // The slice count is inclusive: StartIndex 5 and EndIndex 9 give 5 slices.
                        // File index i goes to slice i - StartIndex, so file 5 lands in slice 0.
                        output = new FennoniaArray(typeof(Scalar), temp.Width, temp.Height, endIndex - startIndex + 1);
                        temp.Dispose();
                        for (int index = startIndex; index <= endIndex; index++)
                        {
                            ProgressInfo((float)index/(endIndex-startIndex));
                            try {
                                // Each file in the range is opened here, including the start file
                                // used for sizing. Any failure stops the load before SetOutput is
                                // reached and leaves the change flag raised.
                                temp = new Bitmap(prefix + index + suffix);
                            }
                            catch (Exception e)
                            {
                                throw new FennoniaException(this, "Loading of bitmap failed. Message:" + e.Message);
                            }
                            for (int x = 0; x < temp.Width; x++)
                            {
                                for (int y = 0; y < temp.Height; y++)
                                {
                                    // Dividing the channel byte by 255 gives a value from 0 to 1;
                                    // for example, R 128 becomes about 0.502.
                                    output[x, y, index-startIndex] = new Scalar((double)temp.GetPixel(x, y).R / byte.MaxValue);
                                }
                            }
                            // Each bitmap is disposed before the next one is opened, so only one
                            // image is held at a time.
                            temp.Dispose();
                        }
                        break;

                    case "G":
                        output = new FennoniaArray(typeof(Scalar), temp.Width, temp.Height, endIndex - startIndex + 1);
                        temp.Dispose();
                        for (int index = startIndex; index <= endIndex; index++)
                        {
                            ProgressInfo((float)index / (endIndex - startIndex));
                            try
                            {
                                temp = new Bitmap(prefix + index + suffix);
                            }
                            catch (Exception e)
                            {
                                throw new FennoniaException(this, "Loading of bitmap failed. Message:" + e.Message);
                            }
                            for (int x = 0; x < temp.Width; x++)
                            {
                                for (int y = 0; y < temp.Height; y++)
                                {
                                    // The same scaling as in the R case, applied to the green
                                    // byte.
                                    output[x, y, index - startIndex] = new Scalar((double)temp.GetPixel(x, y).G / byte.MaxValue);
                                }
                            }
                            temp.Dispose();
                        }
                        break;

                    case "B":
                        output = new FennoniaArray(typeof(Scalar), temp.Width, temp.Height, endIndex - startIndex + 1);
                        temp.Dispose();
                        for (int index = startIndex; index <= endIndex; index++)
                        {
                            ProgressInfo((float)index / (endIndex - startIndex));
                            try
                            {
                                temp = new Bitmap(prefix + index + suffix);
                            }
                            catch (Exception e)
                            {
                                throw new FennoniaException(this, "Loading of bitmap failed. Message:" + e.Message);
                            }
                            for (int x = 0; x < temp.Width; x++)
                            {
                                for (int y = 0; y < temp.Height; y++)
                                {
                                    // The same scaling as in the R case, applied to the blue byte.
                                    output[x, y, index - startIndex] = new Scalar((double)temp.GetPixel(x, y).B / byte.MaxValue);
                                }
                            }
                            temp.Dispose();
                        }
                        break;

                    case "H":
                        output = new FennoniaArray(typeof(Scalar), temp.Width, temp.Height, endIndex - startIndex + 1);
                        temp.Dispose();
                        for (int index = startIndex; index <= endIndex; index++)
                        {
                            ProgressInfo((float)index / (endIndex - startIndex));
                            try
                            {
                                temp = new Bitmap(prefix + index + suffix);
                            }
                            catch (Exception e)
                            {
                                throw new FennoniaException(this, "Loading of bitmap failed. Message:" + e.Message);
                            }
                            for (int x = 0; x < temp.Width; x++)
                            {
                                for (int y = 0; y < temp.Height; y++)
                                {
                                    // Color.GetHue returns degrees from 0 to 360, not a 0 to 1
                                    // value like the channel cases, so H slices have a different
                                    // range from the others.
                                    output[x, y, index - startIndex] = new Scalar((double)temp.GetPixel(x, y).GetHue());
                                }
                            }
                            temp.Dispose();
                        }
                        break;

                    case "S":
                        output = new FennoniaArray(typeof(Scalar), temp.Width, temp.Height, endIndex - startIndex + 1);
                        temp.Dispose();
                        for (int index = startIndex; index <= endIndex; index++)
                        {
                            ProgressInfo((float)index / (endIndex - startIndex));
                            try
                            {
                                temp = new Bitmap(prefix + index + suffix);
                            }
                            catch (Exception e)
                            {
                                throw new FennoniaException(this, "Loading of bitmap failed. Message:" + e.Message);
                            }
                            for (int x = 0; x < temp.Width; x++)
                            {
                                for (int y = 0; y < temp.Height; y++)
                                {
                                    // GetSaturation already yields a value from 0 to 1, so no
                                    // division is needed.
                                    output[x, y, index - startIndex] = new Scalar((double)temp.GetPixel(x, y).GetSaturation());
                                }
                            }
                            temp.Dispose();
                        }
                        break;

                    case "V":
                        output = new FennoniaArray(typeof(Scalar), temp.Width, temp.Height, endIndex - startIndex + 1);
                        temp.Dispose();
                        for (int index = startIndex; index <= endIndex; index++)
                        {
                            ProgressInfo((float)index / (endIndex - startIndex));
                            try
                            {
                                temp = new Bitmap(prefix + index + suffix);
                            }
                            catch (Exception e)
                            {
                                throw new FennoniaException(this,"Loading of bitmap failed. Message:"+e.Message);
                            }
                            for (int x = 0; x < temp.Width; x++)
                            {
                                for (int y = 0; y < temp.Height; y++)
                                {
                                    // GetBrightness returns HSL lightness from 0 to 1: the mean of
                                    // the largest and smallest channel. For example, pure red
                                    // gives (1 + 0) / 2 = 0.5.
                                    output[x, y, index - startIndex] = new Scalar((double)temp.GetPixel(x, y).GetBrightness());
                                }
                            }
                            temp.Dispose();
                        }
                        break;

                    case "RGB":
                        // This mode stores ColorRGBA elements instead of Scalar, so consumers of
                        // the port receive a different element type.
                        output = new FennoniaArray(typeof(ColorRGBA), temp.Width, temp.Height, endIndex - startIndex + 1);
                        temp.Dispose();
                        for (int index = startIndex; index <= endIndex; index++)
                        {
                            ProgressInfo((float)index / (endIndex - startIndex));
                            try
                            {
                                temp = new Bitmap(prefix + index + suffix);
                            }
                            catch (Exception e)
                            {
                                throw new FennoniaException(this, "Loading of bitmap failed. Message:" + e.Message);
                            }
                            for (int x = 0; x < temp.Width; x++)
                            {
                                for (int y = 0; y < temp.Height; y++)
                                {
                                    Color c = temp.GetPixel(x, y);
                                    // All four channels, alpha included, are divided by 255 to
                                    // fall between 0 and 1, so an opaque pixel gets alpha 1.
                                    output[x, y, index-startIndex] = new ColorRGBA(((float)c.R)/255.0f,((float)c.G)/255.0f,((float)c.B)/255.0f,((float)c.A)/255.0f);
                                }
                            }
                            temp.Dispose();
                        }
                        break;
                }
                // Publishes the new array and clears the flag. This point is reached only after
                // every file has loaded.
                SetOutput("VolumeArray", output);
                paramsChanged = false;
            } 
            else
            {
                // Cache path: the array built earlier is published again with the extra true
                // argument, and no file is opened.
                SetOutput("VolumeArray", output, true);
            }
            
        }
    }
}
