/*
 * Builds a three-dimensional regular grid from a folder of DICOM or ACR-NEMA slice files and
 * publishes it on the module's output port. Execute reloads only when the input differs or a
 * property changed; otherwise it sends the grid kept from the last load again. A load lists the
 * folder's .dcm files in ordinal name order and reads each one as a slice. Image size, bit depth
 * and spacing come from the first file alone. Per-slice loaders decode pixel bytes by sample width
 * and scatter them into one shared array laid out as column, slice, row, while tracking the value
 * range that is stored as tags on the grid.
 */
#region Using

using System;
using System.Drawing.Design;
using System.ComponentModel;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Strings;
using openDicom;
using openDicom.File;
using Jaldefen.Fennonia.Numerics;
using System.Windows.Forms.Design;

#endregion

namespace Jaldefen.Fennonia.Visualization.Loaders
{
    [PortInfo("DICOMDirectory", "Directory containing DICOM images.")]
    [PortInfo("OutRegGridND", "Loaded data.")]
    public class DICOM_Loader : Module
    {
        /// <summary>
        /// bits is HighBit+1 of the first file; bytesCount is that rounded up to whole bytes, and
        /// it picks both the loader and the byte stride.
        /// </summary>
        private int bits;
        private int bytesCount;

        /// <summary>
        /// Columns and rows of the first file; every later slice is written with these sizes and
        /// loop bounds.
        /// </summary>
        private int width;
        private int height; 

        /// <summary>
        /// Integer voxel array of shape [width, file count, height], allocated on the first slice
        /// of a load.
        /// </summary>
        private FennoniaArray data = null;
        private RegGridND outData = null;
        /// <summary>
        /// Its length fixes the slice dimension, so it must be filled before LoadData allocates
        /// data.
        /// </summary>
        private string[] dicomFiles;

        private openDicom.Registry.DataElementDictionary dataElementDictionary = null;
         private openDicom.Registry.UidDictionary uidDictionary = null; 

        private string pointAttributName = "Values";
        private string path = System.IO.Directory.GetCurrentDirectory();
        /// <summary>
        /// firstRun makes LoadData read size and spacing once per load; paramsChanged forces
        /// Execute to reload even when the input is unchanged.
        /// </summary>
        private bool firstRun = true;
        private bool paramsChanged = true;

        /// <summary>
        /// Starting at opposite extremes lets the first sample set both; Initialize resets them on
        /// each load.
        /// </summary>
        private double minValue = Double.MaxValue;
        private double maxValue = Double.MinValue;

        /// <summary>
        /// Defaults of 1 stay in use until the first file's tags replace them.
        /// </summary>
        private decimal sliceThickness = 1.0m;
        private decimal[] pixelSpacing = new decimal[] { 1.0m, 1.0m };
        
        public DICOM_Loader()
        {
            AddInPort("DICOMDirectory", typeof(FennoniaString), false);
            AddOutPort("OutRegGridND", typeof(RegGridND));
        }

        public override void Execute()
        {
            ProgressInfo(0);
            // Reloads when the input data differs from the last run or a property setter raised
            // paramsChanged; otherwise no files are read.
            if (!IsAllDataSame() || paramsChanged)
            {
                LoadDicomFiles();
                paramsChanged = false;
                SetOutput("OutRegGridND", outData);
            }
            else
            {
                SetOutput("OutRegGridND", outData, true);

                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                // or just wait so the garbage collector can do its job
                System.Threading.Thread.Sleep(10);
            }
        }

        #region Property
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        [Description("Path to the DICOM directory.")]
        public string Path
        {
            get { return path; }
            set
            {
                // Marks the module dirty so the next Execute reloads, though a connected
                // DICOMDirectory input overrides this value in Initialize.
                path = value;
                paramsChanged = true;
            }
        }

        [Description("Set name of gridND point attributes. Default set to \"Values\"")]
        public string PointAttributeName
        {
            get
            {
                return pointAttributName;
            }
            set
            {
                // Only the empty string is rejected; the name becomes the point attribute key on
                // the next load.
                if (value == String.Empty) throw new FennoniaException(this, "Attribut property cannot be set to an empty string!");
                pointAttributName = value;
                paramsChanged = true;
            }
        }
        #endregion
        #region Private methods

        /// <summary>
        /// Initializes method in. The OnReadParams and OnReadInput should be called first.
        /// </summary>
        private void Initialize()
        {
            // Resets per-load state so the range and first-slice metadata are recomputed rather
            // than carried over.
            paramsChanged = false;
            firstRun = true;
            minValue = Double.MaxValue;
            maxValue = Double.MinValue;
            // A connected input wins over the Path property.
            if (GetInput("DICOMDirectory") != null)
                path = (string)(FennoniaString)GetInput("DICOMDirectory");
        }

        /// <summary>
        /// Loads the dicom files.
        /// </summary>
        private void LoadDicomFiles()
        {
            Console.Write("Loading DICOM files...");
            
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            // or just wait so the garbage collector can do its job
            System.Threading.Thread.Sleep(10);

            // Runs before GetFiles so that a connected input path is the one listed.
            Initialize();
            // Only files with the .dcm extension are taken; the ordinal sort sets slice order by
            // name, so "img10.dcm" comes before "img2.dcm".
            dicomFiles = System.IO.Directory.GetFiles(path, "*.dcm");
            Array.Sort(dicomFiles, StringComparer.Ordinal);
            dataElementDictionary = new openDicom.Registry.DataElementDictionary();
            uidDictionary = new openDicom.Registry.UidDictionary();
            try
            {
                // The dictionary paths are relative, so they resolve against the process's current
                // directory; a failure here aborts the load.
                dataElementDictionary.LoadFrom(@"libs\dicom-elements-2007.dic",
                openDicom.Registry.DictionaryFileFormat.BinaryFile);
                uidDictionary.LoadFrom(@"libs\dicom-uids-2007.dic",
                openDicom.Registry.DictionaryFileFormat.BinaryFile);
            }
            catch (System.Exception e)
            {
                throw new FennoniaException(this, "Problems processing dictionaries." + e);
            }

            openDicom.File.AcrNemaFile img = null;

            int slice = 0;
            int timer = Environment.TickCount; //Check speed

            foreach (string s in dicomFiles)
            {
                try
                {
                    // A file is tried as DICOM first, then as ACR-NEMA; anything else throws, and
                    // any per-file error is wrapped and ends the loop, so one bad file yields no
                    // grid.
                    if (DicomFile.IsDicomFile(s))
                    {
                        img = new DicomFile(s, false);
                    }

                    else if (AcrNemaFile.IsAcrNemaFile(s))
                    {
                        img = new AcrNemaFile(s, false);
                    }

                    else
                    {
                        throw new ArgumentException("Selected file is wether a DICOM nor an ACR-NEMA file.");
                    }
                    LoadData(img, slice);
                    // slice is also the y index into the array.
                    slice++;
                }
                catch (System.Exception e)
                {
                    throw new FennoniaException(this, "Problems processing DICOM file." + e);
                }
                ProgressInfo(((float)(slice + 1) / (float)dicomFiles.Length));
            }
            Console.WriteLine("\tDone ({0} ms)", Environment.TickCount - timer);
            double[] shifts = new double[3];
            
            // Example: pixel spacing 0.5 and 0.5 with slice thickness 2 gives minSize 0.5 and
            // scales {1, 0.25, 1}; each axis scale is the smallest spacing divided by that axis's
            // spacing.
            decimal minSize = Math.Min(Math.Min(pixelSpacing[0], pixelSpacing[1]), sliceThickness);
            
            double[] scales = new double[3] { (double)(minSize / pixelSpacing[0]),
                                              (double)(minSize / sliceThickness),
                                              (double)(minSize / pixelSpacing[1]) };
            // Dimensions are given as the highest index per axis (column, slice, row), matching
            // the array shape allocated in LoadData.
            outData = new RegGridND(shifts, scales,
                new int[] { width - 1, dicomFiles.Length - 1, height - 1 });
            
            outData.AddPointAttrs(pointAttributName, data);
            outData.UserTags.Add("FileName", (FennoniaString)path);
            // Min and Max span every sample of every slice.
            outData.UserTags.Add("Min", (Scalar)minValue);
            outData.UserTags.Add("Max", (Scalar)maxValue);
            outData.UserTags.Add("Position", new Point3D(0, 0, 0));
            outData.UserTags.Add("Rotation", new Point3D(0, 0, 0));

            data = null;
            dataElementDictionary = null;
            uidDictionary = null;

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            System.Threading.Thread.Sleep(10);
            ProgressInfo(1);
        }
        /// <summary>
        /// Loads the pixeldata from the given slice
        /// </summary>
        /// <param name="img"></param>
        /// <param name="slice"></param>
        private void LoadData(openDicom.File.AcrNemaFile img, int slice)
        {
            openDicom.Image.PixelData pd = img.PixelData;

            if (firstRun)
            {
                // Example: HighBit 11 gives 12 bits and bytesCount 2, so LoadAsShorts is used;
                // HighBit 7 gives 1 and LoadAsBytes; HighBit 31 gives 4 and LoadAsInts.
                bits = img.PixelData.HighBit + 1;
                bytesCount = (int)Math.Ceiling((double)bits / 8.0);

                width = pd.Columns;
                height = pd.Rows;

                // The slice extent uses dicomFiles.Length, the count of every listed file.
                data = new FennoniaArray(typeof(Integer), new int[3] { width, dicomFiles.Length, height });

                // get the info from the metadata
                // (0018,0050) -> Slice thickness
                openDicom.DataStructure.Tag tag = new openDicom.DataStructure.Tag(24, 80); // hex 0x 18 50
                // (0028,0030) -> Pixel spacing
                openDicom.DataStructure.Tag tag2 = new openDicom.DataStructure.Tag(40, 48); // hex 0x 28 30
                
                // The first thickness value and both spacing values are cast to decimal;
                // pixelSpacing[0] later scales the column axis and pixelSpacing[1] the row axis.
                sliceThickness = (decimal)img.DataSet[tag].Value[0];
                pixelSpacing = new decimal[2] {
                    (decimal)img.DataSet[tag2].Value[0],
                    (decimal)img.DataSet[tag2].Value[1] };

                firstRun = false;
            }
            if (img.HasPixelData)
            {
                switch (bytesCount)
                {
                    case 2:
                        LoadAsShorts(pd, slice);
                        break;
                    case 4:
                        LoadAsInts(pd, slice);
                        break;
                    // A 3-byte sample falls to LoadAsBytes, which steps 3 bytes but reads only the
                    // first byte of each sample.
                    case 3:
                    default:
                        LoadAsBytes(pd, slice);
                        break;
                }
                // every time we load data - clean the memory up
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                // or just wait so the garbage collector can do its job
                System.Threading.Thread.Sleep(10);
            }
            else throw new ArgumentException("No pixel data.");
        }
        /// <summary>
        /// Loads data as bytes - converts it to integers 
        /// </summary>
        /// <param name="pd"></param>
        /// <param name="slice"></param>
        private unsafe void LoadAsBytes(openDicom.Image.PixelData pd, int slice)
        {
            // Only the first element of ToBytesArray is read.
            byte[] bData = pd.ToBytesArray()[0];
            int b;
            int i = 0;
            // im is the slice offset inside one column's block; m is the stride between columns,
            // height times file count.
            int im = slice * height;
            int m = height * dicomFiles.Length;
            Integer[,,] values = (Integer[,,])data.Array;
            fixed (Integer* p = &values[0, 0, 0])
            {
                // Pixels are taken row by row, stopping at the end of the bytes or after
                // width*height pixels, whichever comes first.
                for (int k = 0; k < bData.Length && i < width * height; k += bytesCount)
                {
                    b = (int)bData[k];
                    if (b < minValue)
                        minValue = b;
                    if (b > maxValue)
                        maxValue = b;

                    // Pixel i sits at row i/width and column i%width; the flat index row +
                    // slice*height + column*m is C#'s row-major layout for [column, slice, row].
                    // Example: width 512, height 512, 100 files, slice 2, i 513 gives row 1,
                    // column 1, index 1 + 1024 + 51200 = 52225.
                    p[(i / width) + im + (m * (i % width))] = (Integer)b;
                    i++;
                }
            }
        }
        /// <summary>
        /// Loads data as shorts - converts it to integers 
        /// </summary>
        /// <param name="pd"></param>
        /// <param name="slice"></param>
        private unsafe void LoadAsShorts(openDicom.Image.PixelData pd, int slice)
        {
            byte[] bData = pd.ToBytesArray()[0];
            int b;
            int i = 0;
            int im = slice * height;
            int m = height * dicomFiles.Length;
            Integer[,,] values = (Integer[,,])data.Array;
            fixed (Integer* p = &values[0, 0, 0])
            {
                for (int k = 0; k < bData.Length && i < width * height; k += bytesCount)
                {
                    // Two bytes are read as a signed 16-bit value in the machine's byte order.
                    b = System.BitConverter.ToInt16(bData, k);
                    if (b < minValue)
                        minValue = b;
                    if (b > maxValue)
                        maxValue = b;
                    // Same scatter as in LoadAsBytes.
                    p[(i / width) + im + (m * (i % width))] = (Integer)b;
                    i++;
                }
            }
        }
        /// <summary>
        /// Loads data as unsigned ints/longs - converts it to integers 
        /// </summary>
        /// <param name="pd"></param>
        /// <param name="slice"></param>
        private unsafe void LoadAsInts(openDicom.Image.PixelData pd, int slice)
        {
            byte[] bData = pd.ToBytesArray()[0];
            int b;
            int i = 0;
            int im = slice * height;
            int m = height * dicomFiles.Length;
            Integer[,,] values = (Integer[,,])data.Array;
            fixed (Integer* p = &values[0, 0, 0])
            {
                for (int k = 0; k < bData.Length && i < width * height; k += bytesCount)
                {
                    // Four bytes are read as a signed 32-bit value in the machine's byte order.
                    b = System.BitConverter.ToInt32(bData, k);
                    if (b < minValue)
                        minValue = b;
                    if (b > maxValue)
                        maxValue = b;
                    p[(i / width) + im + (m * (i % width))] = (Integer)b;
                    i++;
                }
            }
        }


        #endregion
    }
}
