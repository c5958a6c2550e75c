/*
 * Exports one scalar or integer cell attribute of a three-dimensional RegGridND to files in a
 * working directory, then launches an external volume renderer on them. Execute rebuilds the files
 * only when the input data or settings have changed. A rebuild validates the settings, picks the
 * attribute and rescales a copy into the byte or ushort range. It then writes a .raw sample file
 * and a .dat description, and samples the attached palette into a .table file when Colored is on.
 * The arguments field carries the color-map name from CreateColorMap to RunRenderer, and the
 * renderer is started on every Execute.
 */
using System;


using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace Jaldefen.Fennonia.Visualization.Renderers
{
	/// <summary>
	/// Pre-Integrated Volume Rendering Wrapper
	/// </summary>
    [PortInfo("Input3DGrid", "Three dimensional RegGridND to display")]
    [PortInfo("PaletteInput", "Scalar value to be colored")]
    [PortInfo("PaletteOutput", "Color for scalar value")]
    public class VolumeRendererWrapper : Jaldefen.Fennonia.Core.Module
    {
        /// <summary>
        /// Empty means the attribute is chosen automatically. Execute stores the chosen name here,
        /// so later runs keep it until the user changes it.
        /// </summary>
        private string scalarAttributeName = "";

        /// <summary>
        /// Directory and file names are joined by plain concatenation, so this value needs a
        /// trailing separator, as the default has.
        /// </summary>
        private string directory = @".\data\volume_renderer\";
        private string file = "volume.exe";
        private string targetFile = @"";

        /// <summary>
        /// Appended as it stands to the renderer's command line, after the .dat name and any
        /// color-map name.
        /// </summary>
        private string anotherArguments = @"";

        /// <summary>
        /// CreateColorMap sets this to a leading space plus the .table file name. It is reset to
        /// empty at the start of each rebuild, so it stays empty when Colored is off.
        /// </summary>
        private string arguments = @"";

        /// <summary>
        /// Byte for 8-bit data
        /// UShort for 12-bit data
        /// </summary>
        public enum OutputDataType { Byte, UShort };

        /// <summary>
        /// Chooses both the target range for rescaling (255 or 65535) and the width of each sample
        /// written to the .raw file.
        /// </summary>
        private OutputDataType outDataType = OutputDataType.UShort;

        const Byte UBYTE_MAX_VALUE = 255;
        const ushort USHORT_MAX_VALUE = 65535;
        bool colored = false;

        /// <summary>
        /// Returns or sets the type of output data - can be byte or ushort.
        /// Ushort for 12-bit data (if it is possible), byte for 8-bit.
        /// </summary>
        [Category("Data Options"), Description("Indicates if data from RegGridND will be represented as a byte or ushort.")]
        public OutputDataType OutDataType
        {
            get { return outDataType; }
            set
            {
                // A color map is only produced together with byte output, so ushort is refused
                // while Colored is on.
                if ((value == OutputDataType.UShort) && (colored == true))
                {
                    throw new FennoniaException(this, "Colored is true, data can be byte only");
                }
                else
                {
                    outDataType = value;
                }
            }
        }

        /// <summary>
        /// Returns or sets the property "colored".
        /// If colored is true, the port "PaletteInput" is added, etc...
        /// </summary>
        [Category("Color Options"), Description("If true, the color map will be created and used. Module needs to be connected with any palette")]
        public bool Colored
        {
            get { return colored; }
            set
            {
                // This block allows use of custom colormaps.
                if (value != colored)
                {
                    // Ports are added or removed only when the value actually changes, so setting
                    // the same value twice does not add the ports again.
                    colored = value;
                    if (colored)
                    {
                        // A ColorRGBA input port and a Scalar output port let CreateColorMap send
                        // a value out and read back its color.
                        AddInPort("PaletteOutput", typeof(ColorRGBA), true, false);
                        AddOutPort("PaletteInput", typeof(Scalar), false);
                        // Turning color on forces byte output. Turning it off leaves the type at
                        // byte until OutDataType is set again.
                        outDataType = OutputDataType.Byte;
                    }
                    else
                    {

                        RemoveInPort("PaletteOutput");
                        RemoveOutPort("PaletteInput");
                    }
                }
            }
        }

        /// <summary>
        /// Returns or sets the name of target file, where the data will be saved.
        /// Target file contains grid informations and data in uncompressed 
        /// simple unsigned byte format
        /// Xres Yres Zres
        /// f(1,1,1) f(2,1,1) f(3,1,1) .....f(Xres-1,Yres-1,Zres-1) + unsigned integer
        /// </summary>
        [Category("Renderer Setup"), Description("Name of target file, where data will be saved")]
        public string TargetFile
        {
            get { return targetFile; }
            set
            {
                // Null is refused here, but an empty name passes and is only rejected by
                // CheckForErrors when Execute runs.
                if (value == null)
                {
                    throw new FennoniaException(this, "TargetFile has null value");
                }
                else
                {
                    targetFile = value;
                }
            }
        }
        /// <summary>
        /// Returns or sets an argument of renderer.
        /// </summary>
        [Category("Renderer Setup"), Description("Another arguments for renderer")]
        public string AnotherArguments
        {
            get { return anotherArguments; }
            set
            {
                if (value == null)
                {
                    throw new FennoniaException(this, "AnotherArguments has null value");
                }
                else
                {
                    anotherArguments = value;
                }
            }
        }

        /// <summary>
        /// Returns or sets the path to the directory of the executable file of renderer 
        /// </summary>
        [Category("Renderer Setup"), Description("Working directory, where the execute file of Pre-Integrated Volume Renderer is.")]
        public string Directory
        {
            get { return directory; }
            set
            {
                if (value == null)
                {
                    throw new FennoniaException(this, "Directory has null value");
                }
                else
                {
                    directory = value;
                }
            }
        }

        /// <summary>
        /// Returns or sets the name of executable file of renderer
        /// </summary>
        [Category("Renderer Setup"), Description("Execute file of Pre-Integrated Volume Renderer")]
        public string File
        {
            get { return file; }
            set
            {
                if (value == null)
                {
                    throw new FennoniaException(this, "File has null value");
                }
                else
                {
                	file = value;
				}
            }
        }

        /// <summary>
        /// Name of scalar cell attribute to be rendered.
        /// </summary>
        [Category("Data Options"), Description("Name of scalar cell attribute to be rendered")]
        public string ScalarAttributeName
        {
            get { return scalarAttributeName; }
            set
            {
                if (value == null)
                {
                    throw new FennoniaException(this, "ScallarAttributeName has null value");
                }
                else
                {
                    scalarAttributeName = value;
                }
            }
        }

        /// <summary>
        /// Create a new instance of VolumeRendererWrapper.
        /// </summary>
        public VolumeRendererWrapper()
		{
            AddInPort("Input3DGrid", typeof(RegGridND));        
        }

        /// <summary>
        /// Execute the Module.
        /// </summary>
        public override void Execute()
        {
            // Files are regenerated only when the input or settings changed. Otherwise the files
            // and arguments from the previous rebuild are reused.
            if (!IsAllDataSame() || !IsAllUserSettingsSame())
            {
                arguments = @"";
                RegGridND grid = (RegGridND)GetInput("Input3DGrid");

                // Placeholder arrays; both are replaced before they are read.
                int[] dimensions = new int[1];
                double[] thickness = new double[1];

                try
                {
                    CheckForErrors();
                    dimensions = AnalyzeGridDimensions(grid);
                    if (scalarAttributeName == "")
                    {
                        // Every cell attribute is checked, and each Scalar or Integer match
                        // overwrites the previous one, so the last such attribute in
                        // GetCellAttrIds order is chosen.
                        foreach (string key in grid.GetCellAttrIds())
                        {
                            if ((grid.GetCellAttrs(key).ElemType == typeof(Scalar)) ||
                                (grid.GetCellAttrs(key).ElemType == typeof(Integer)))
                            {
                                scalarAttributeName = key;
                            }

                        }
                        if (scalarAttributeName == "")
                        {
                            throw new FennoniaException(this, "Input RegGridND contains no cell attribute of type Scalar or Integer.");
                        }
                    }

                }
                catch (FennoniaException e)
                {
                    // Validation failures are printed and end Execute early, so no files are
                    // written and the renderer is not started. Failures in the file writing below
                    // are not caught here.
                    Console.WriteLine(e.Message);
                    Console.WriteLine("Module stopped");
                    return;
                }



                UniformDataArrayND cells = (UniformDataArrayND)grid.GetCellAttrs(scalarAttributeName);
                // Rescaling writes into the cells, so it works on the DeepCopy result rather than
                // on the attribute taken from the grid.
                UniformDataArrayND cellsPrepared = (UniformDataArrayND)cells.DeepCopy();
                thickness = AnalyzeGridThickness(grid);
                //genarating data.raw...
                ProcessData(cellsPrepared, dimensions, thickness);

                // Runs after ProcessData and before RunRenderer, because it sets arguments, which
                // RunRenderer reads.
                CreateColorMap(colored);
            }

            // Runs on every Execute, so each call starts a new renderer process even when no file
            // was rebuilt.
            RunRenderer();
                        
        }

        private void CheckForErrors()
        {
            // Only empty strings need checking, since the property setters already refuse null.
            if (file == "")
            {
                throw new FennoniaException(this, "The name of the execute file of volume rederer is not set");
            }
            if (directory == "")
            {
                throw new FennoniaException(this, "The path to the directory of volume renderer is not set");
            }
            if (targetFile == "")
            {
                throw new FennoniaException(this, "The name of target file for data for volume renderer is not set");
            }
        }

        private void CreateColorMap(bool create)
        {
            float x = 0;
            ColorRGBA color = new ColorRGBA();
            if (create == true)
            {
                // For example, TargetFile "volume" gives volume.table in the working directory,
                // and the renderer receives it by that relative name.
                string colorMapFileName = targetFile + ".table";

                StreamWriter sw = new StreamWriter(directory + colorMapFileName);

                // The 256 samples map z to x = z / 255, so z = 0 gives 0.0, z = 128 gives about
                // 0.502 and z = 255 gives 1.0. Each sample becomes one line of "Red Green Blue
                // Alpha".
                for (int z = 0; z < 256; z++)
                {

                    x = (float)((float)z / 255.0f);
                    // The sample is pushed out on PaletteInput, the upstream palette is made to
                    // update, and its color is read back from PaletteOutput, so these three calls
                    // must stay in this order.
                    SetOutput("PaletteInput", (Scalar)x);
                    UpdateInput("PaletteOutput");
                    color = (ColorRGBA)GetInput("PaletteOutput");
                    sw.WriteLine(color.Red + " " + color.Green + " " + color.Blue + " " + color.Alpha);
                }
                sw.Close();
                arguments = " " + colorMapFileName;
            }



        }

        private double[] AnalyzeGridThickness(RegGridND grid)
        {
            RegGridND g = grid;
            // The spacing is the difference between the points at indices (0,0,0) and (1,1,1),
            // which needs at least two points on each axis. For example, points (0,0,0) and
            // (0.5,0.5,2) give thickness 0.5 0.5 2.
            PointND firstPoint = g.GetPoint(0, 0, 0);

            PointND secondPoint = grid.GetPoint(1, 1, 1);
            double[] vol = new double[3];
            vol[0] = secondPoint.Values[0] - firstPoint.Values[0];
            vol[1] = secondPoint.Values[1] - firstPoint.Values[1];
            vol[2] = secondPoint.Values[2] - firstPoint.Values[2];
            return vol;
        }

        private int[] AnalyzeGridDimensions(RegGridND grid)
        {
            int[] dimensions = grid.Dimensions;
            //first of all there must be analysis of input data cells
            if (dimensions.Length != 3)
            {
                // Only three-dimensional grids pass. The dimensions are returned as the grid
                // reports them and set every loop bound below.
                throw new FennoniaException(this, "Grid dimension must be 3!");
            }

            return dimensions;
        }

        private void ProcessData(UniformDataArrayND cells, int[] dimensions, double[] thickness)
        {
            // The element type is judged from the first cell alone, and casting that cell selects
            // the matching ResampleData and CreateRawFile overloads. Only one of the two blocks
            // runs, since outDataType holds a single value.
            if (outDataType == OutputDataType.Byte)
            {
                if (cells[0, 0, 0] is Integer)
                {
                    ResampleData(cells, dimensions, (Integer)cells[0, 0, 0], UBYTE_MAX_VALUE);
                    CreateRawFile(cells, dimensions, (Integer)cells[0, 0, 0], UBYTE_MAX_VALUE);
                    CreateDatFile(dimensions, thickness, "BYTE");
                }
                else
                {
                    ResampleData(cells, dimensions, (Scalar)cells[0, 0, 0], UBYTE_MAX_VALUE);
                    CreateRawFile(cells, dimensions, (Scalar)cells[0, 0, 0], UBYTE_MAX_VALUE);
                    CreateDatFile(dimensions, thickness, "BYTE");
                }

            }
            if (outDataType == OutputDataType.UShort)
            {
                if (cells[0, 0, 0] is Integer)
                {
                    ResampleData(cells, dimensions, (Integer)cells[0, 0, 0], USHORT_MAX_VALUE);
                    CreateRawFile(cells, dimensions, (Integer)cells[0, 0, 0], USHORT_MAX_VALUE);
                    CreateDatFile(dimensions, thickness, "USHORT");
                }
                else
                {
                    ResampleData(cells, dimensions, (Scalar)cells[0, 0, 0], USHORT_MAX_VALUE);
                    CreateRawFile(cells, dimensions, (Scalar)cells[0, 0, 0], USHORT_MAX_VALUE);
                    CreateDatFile(dimensions, thickness, "USHORT");
                }

            }
        }

        private void ResampleData(UniformDataArrayND cells, int[] dimensions, Integer number,
            byte maxValue)
		{
            double[] limits = FindMinMax(cells, dimensions);
            // Values are rescaled only when some fall outside 0..maxValue. Data already in range
            // is kept unchanged; for example, integers 0..100 stay as they are for byte output.
            if (limits[0] < 0 || limits[1] > maxValue)
            {
                for (int x = 0; x < dimensions[0]; x++)
                    for (int y = 0; y < dimensions[1]; y++)
                        for (int z = 0; z < dimensions[2]; z++)
                            cells[x, y, z] = (Integer)((int)(maxValue * ((int)(Integer)cells[x, y, z] - limits[0])
                                / (limits[1] - limits[0])));
            }
        }


        private void ResampleData(UniformDataArrayND cells, int[] dimensions, Integer number,
            ushort maxValue)
        {
            double[] limits = FindMinMax(cells, dimensions);
            if (limits[0] < 0 || limits[1] > maxValue)
            {
                for (int x = 0; x < dimensions[0]; x++)
                    for (int y = 0; y < dimensions[1]; y++)
                        for (int z = 0; z < dimensions[2]; z++)
                            cells[x, y, z] = (Integer)((int)(maxValue * ((int)(Integer)cells[x, y, z] - limits[0])
                                / (limits[1] - limits[0])));
            }
        }

        private void ResampleData(UniformDataArrayND cells, int[] dimensions, Scalar number,
            byte maxValue)
        {
            double[] limits = FindMinMax(cells, dimensions);
            if (limits[0] < 0 || limits[1] > maxValue)
            {
                for (int x = 0; x < dimensions[0]; x++)
                    for (int y = 0; y < dimensions[1]; y++)
                        for (int z = 0; z < dimensions[2]; z++)
                            cells[x, y, z] = (Scalar)(maxValue *
                                ((double)((Scalar)cells[x, y, z]) - limits[0]) / (limits[1] - limits[0]));
            }
        }


        private void ResampleData(UniformDataArrayND cells, int[] dimensions, Scalar number,
            ushort maxValue)
        {
            double[] limits = FindMinMax(cells, dimensions);
            if (limits[0] < 0 || limits[1] > maxValue)
            {
                for (int x = 0; x < dimensions[0]; x++)
                    for (int y = 0; y < dimensions[1]; y++)
                        for (int z = 0; z < dimensions[2]; z++)
                            cells[x, y, z] = (Scalar)(maxValue *
                                ((double)((Scalar)cells[x, y, z]) - limits[0]) / (limits[1] - limits[0]));
            }
        }
        private double[] FindMinMax(UniformDataArrayND cells, int[] dimensions)
        {
            // The start values are replaced by the first sample, so any grid with at least one
            // cell yields its true minimum and maximum.
            double min = double.MaxValue;
            double max = double.MinValue;
            for (int x = 0; x < dimensions[0]; x++)
                for (int y = 0; y < dimensions[1]; y++)
                    for (int z = 0; z < dimensions[2]; z++)
                    {
                        double value;
                        // Each cell is tested for Integer separately, so the scan works on both
                        // attribute types.
                        if (cells[x, y, z] is Integer)
                            value = (int)(Integer)cells[x, y, z];
                        else
                            value = (double)(Scalar)cells[x, y, z];
                        if (value > max)
                        {
                            max = value;
                        }
                        if (value < min)
                        {
                            min = value;
                        }
                    }
            double[] limits = new double[2];
            // Returned as { min, max }, the order in which the ResampleData methods read them.
            limits[0] = min; limits[1] = max;
            return limits;
        }

        private void CreateDatFile(int[] dimensions, double[] thickness, string type)
        {
            string datFileName = targetFile + ".dat";
            string rawFileName = targetFile + ".raw";


            // The renderer reads this description file. It names the .raw file by its relative
            // name, which resolves because the process runs in the same working directory.
            StreamWriter sw = new StreamWriter(directory + datFileName);
            sw.WriteLine(@"ObjectFileName: " + rawFileName);
            sw.WriteLine(@"TaggedFileName: ---");

            sw.WriteLine(@"Resolution:      " + dimensions[0] + " " + dimensions[1] + " " + dimensions[2]);
            //the next must be separated by single dot, not comma
            string thick = @"SliceThickness: " + (thickness[0]) +
                " " + (thickness[1]) + " " + (thickness[2]);
            // Double formatting follows the current culture, which may write 0,5, so commas are
            // replaced by dots; for example, "0,5 0,5 2" becomes "0.5 0.5 2". The values are
            // separated by spaces, so no needed comma is lost.
            thick = thick.Replace(',', '.');
            sw.WriteLine(thick);

            // BYTE or USHORT, matching the sample width that CreateRawFile writes.
            sw.WriteLine(@"Format:         " + type);
            sw.WriteLine(@"NbrTags:        0");
            sw.WriteLine(@"ObjectType:     TEXTURE_VOLUME_OBJECT");
            sw.WriteLine(@"ObjectModel:    DENSITY");
            sw.WriteLine(@"GridType:       EQUIDISTANT");
            sw.Close();

        }



        private void CreateRawFile(UniformDataArrayND cells, int[] dimensions,
            Scalar number, ushort maxValue)
        {
            string rawFileName = targetFile + ".raw";
            // FileMode.Create replaces any earlier .raw file of the same name.
            FileStream rawStream = new FileStream(directory + rawFileName, FileMode.Create);

            BinaryWriter raw = new BinaryWriter(rawStream);

            // x is the outer loop and z the inner one, so z changes fastest in the file. Each
            // sample is written with no header or padding.
            for (int x = 0; x < dimensions[0]; x++)
            {
                // Progress is reported once per x slice as x / dimensions[0]; for example, four
                // slices give 0, 0.25, 0.5 and 0.75.
                ProgressInfo((float)((float)x / (float)dimensions[0]));
                for (int y = 0; y < dimensions[1]; y++)
                    for (int z = 0; z < dimensions[2]; z++)
                    {
                        double value = (Scalar)cells[x, y, z];


                        // Casting to ushort drops the fraction, so 32767.5 becomes 32767.
                        // BinaryWriter stores it as two little-endian bytes.
                        raw.Write((ushort)(value));
                    }
            }

            raw.Close();
        }

        private void CreateRawFile(UniformDataArrayND cells, int[] dimensions,
            Scalar number, byte maxValue)
        {
            string rawFileName = targetFile + ".raw";
            FileStream rawStream = new FileStream(directory + rawFileName, FileMode.Create);

            BinaryWriter raw = new BinaryWriter(rawStream);

            for (int x = 0; x < dimensions[0]; x++)
            {
                ProgressInfo((float)((float)x / (float)dimensions[0]));
                for (int y = 0; y < dimensions[1]; y++)
                    for (int z = 0; z < dimensions[2]; z++)
                    {

                        double value = (Scalar)cells[x, y, z];


                        // One byte per sample; the fraction is dropped, so 127.5 becomes 127.
                        raw.Write((byte)(value));
                    }
            }

            raw.Close();
        }
        private void CreateRawFile(UniformDataArrayND cells, int[] dimensions,
            Integer number, ushort maxValue)
        {
            string rawFileName = targetFile + ".raw";
            FileStream rawStream = new FileStream(directory + rawFileName, FileMode.Create);

            BinaryWriter raw = new BinaryWriter(rawStream);

            for (int x = 0; x < dimensions[0]; x++)
            {
                ProgressInfo((float)((float)x / (float)dimensions[0]));
                for (int y = 0; y < dimensions[1]; y++)
                    for (int z = 0; z < dimensions[2]; z++)
                    {
                        // The Integer is read as a 64-bit value and then narrowed to ushort when
                        // written.
                        Int64 value = (Integer)cells[x, y, z];


                        raw.Write((ushort)(value));
                    }
            }

            raw.Close();
        }
        private void CreateRawFile(UniformDataArrayND cells, int[] dimensions,
            Integer number, byte maxValue)
        {
            string rawFileName = targetFile + ".raw";
            FileStream rawStream = new FileStream(directory + rawFileName, FileMode.Create);

            BinaryWriter raw = new BinaryWriter(rawStream);

            for (int x = 0; x < dimensions[0]; x++)
            {
                ProgressInfo((float)((float)x / (float)dimensions[0]));
                for (int y = 0; y < dimensions[1]; y++)
                    for (int z = 0; z < dimensions[2]; z++)
                    {
                        // The Integer is read as a 64-bit value and then narrowed to a single byte
                        // when written.
                        Int64 value = (Integer)cells[x, y, z];


                        raw.Write((byte)(value));
                    }
            }

            raw.Close();
        }



        private void RunRenderer()
        {
            string datFileName = targetFile + ".dat";
            // For example, TargetFile volume, Colored on and AnotherArguments -x give "volume.dat
            // volume.table -x". With Colored off, the result is "volume.dat -x".
            string runArguments = datFileName + arguments + " " + anotherArguments;

            ProcessStartInfo fileRun = new ProcessStartInfo();



            fileRun.WorkingDirectory = directory;
            // The executable path joins the directory and file name by concatenation, giving
            // .\data\volume_renderer\volume.exe with the defaults.
            fileRun.FileName = directory + file;

            fileRun.Arguments = runArguments;

            // Process.Start returns without waiting, so Execute does not block while the renderer
            // runs.
            Process.Start(fileRun);
        }

    }
}
