/*
 * Exports a three-dimensional RegGridND as files for an external volume renderer and starts that
 * program as a separate process. When the input data or user settings change, Execute validates
 * the settings and picks a Scalar or Integer cell attribute. It deep-copies that attribute and
 * rescales the copy into the byte or ushort range. It then writes a .raw voxel file and a .dat
 * header into Directory under TargetFile's name. With Colored on, it also samples a connected
 * palette through the PaletteInput/PaletteOutput ports into a .table file, whose name is added to
 * the command line. The renderer is launched at the end of every Execute that gets past
 * validation, including runs where nothing was rewritten.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;


using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization.Rendering
{
   /// <summary>
   /// A module wrapping the Pre-Integrated Volume Renderer.
   ///</summary>
   [PortInfo("PaletteInput", "Scalar value to be colored")]
   [PortInfo("PaletteOutput", "Color for scalar value")]
   [PortInfo("Input3DGrid", "Three dimensional RegGridND to display")]
   
   [ModuleInfo("Petr Svoboda", "Wrapper for Pre-Integrated Volume Renderer")]
   public class VolumeRendererWrapper : Module
   {
      /// <summary>
      /// Names of cell attribute from gridND
      /// </summary>
      private string scalarAttributeName = "";
      /// <summary>
      /// An empty name means Execute picks an attribute itself; the name it chooses is stored here
      /// and reused on later runs.
      /// </summary>
      [Category("Data Options")]
      [Description("Name of scalar cell attribute to be rendered")]
      public string ScalarAttributeName
      {
         set
         {
            if (value == null) throw new FennoniaException(this, "ScallarAttributeName has null value");
            scalarAttributeName = value;
         }
         get
         {
            return scalarAttributeName;
         }
      }

      /// <summary>
      /// Working directory, where the execute file of Pre-Integrated Volume Renderer is.
      /// </summary>
      private string directory = ".\\data\\volume_renderer\\".Replace('\\', Path.DirectorySeparatorChar);
      /// <summary>
      /// File names are appended to this by plain concatenation, so the value needs a trailing
      /// directory separator, as the default has.
      /// </summary>
      [Category("Renderer Setup")]
      [Description("Working directory, where the execute file of Pre-Integrated Volume Renderer is.")]
      public string Directory
      {
         set
         {
            if (value == null) throw new FennoniaException(this, "Directory has null value");
            directory = value;
         }
         get
         {
            return directory;
         }
      }

      /// <summary>
      /// Execute file of Pre-Integrated Volume Renderer
      /// </summary>
      private string file = "volume.exe";
      [Category("Renderer Setup")]
      [Description("Execute file of Pre-Integrated Volume Renderer")]
      public string File
      {
         // Null is rejected here; an empty string is accepted and only caught by CheckForErrors
         // when Execute runs.
         set
         {
            if (value == null) throw new FennoniaException(this, "File has null value");
            file = value;
         }
         get
         {
            return file;
         }
      }

      /// <summary>
      /// Name of target file, where data will be saved
      /// </summary>
      private string targetFile = "";
      /// <summary>
      /// Base name for the generated files TargetFile.raw, TargetFile.dat and, when colored,
      /// TargetFile.table, all written into Directory.
      /// </summary>
      [Category("Renderer Setup")]
      [Description("Name of target file, where data will be saved")]
      public string TargetFile
      {
         set
         {
            if (value == null) throw new FennoniaException(this, "TargetFile has null value");
            targetFile = value;
         }
         get
         {
            return targetFile;
         }
      }

      /// <summary>
      /// Another arguments for renderer
      /// </summary>
      private string anotherArguments = "";
      /// <summary>
      /// Appended after a space at the very end of the renderer's command line.
      /// </summary>
      [Category("Renderer Setup")]
      [Description("Another arguments for renderer")]
      public string AnotherArguments
      {
         set
         {
            if (value == null) throw new FennoniaException(this, "AnotherArguments has null value");
            anotherArguments = value;
         }
         get
         {
            return anotherArguments;
         }
      }

      /// <summary>
      /// If true, the color map will be created and used
      /// </summary>
      private bool colored = false;
      [Category("Color Options")]
      [Description("If true, the color map will be created and used. Module needs to be connected with any palette")]
      public bool Colored
      {
         set
         {
            // Only an actual change adds or removes the palette ports. Turning color on also
            // switches OutDataType to Byte, and the OutDataType setter refuses UShort while color
            // stays on; turning it off leaves Byte in place.
            if (value != colored)
            {
               colored = value;
               if (colored == true)
               {
                  AddInPort("PaletteOutput", typeof(ColorRGBA), true, false);
                  AddOutPort("PaletteInput", typeof(Scalar), false);
                  outDataType = OutputDataType.Byte;
               }
               else
               {
                  RemoveInPort("PaletteOutput");
                  RemoveOutPort("PaletteInput");
               }
            }
         }
         get
         {
            return colored;
         }
      }

      /// <summary>
      /// Extra command-line text: reset to empty when files are regenerated, then set to " " plus
      /// the table name when colored. It is kept between runs, so a rerun without changes passes
      /// the same table again.
      /// </summary>
      private string arguments = "";

      /// <summary>
      /// Indicates if wrapper process render data like byte or ushort
      /// </summary>
      private OutputDataType outDataType = OutputDataType.UShort;
      [Category("Data Options")]
      [Description("Indicates if data from RegGridND will be represented as a byte or ushort.")]
      public OutputDataType OutDataType
      {
         set
         {
            if (value == OutputDataType.UShort && colored == true)
            {
               throw new FennoniaException(this, "Colored is true, data can be byte only");
            }
            else outDataType = value;
         }
         get
         {
            return outDataType;
         }
      }
      /// <summary>
      /// Selects the voxel type written to the .raw file and named in the .dat Format line.
      /// </summary>
      public enum OutputDataType
      {
         Byte,
         UShort
      }

      /// <summary>
      /// Upper ends of the rescale range for Byte and UShort output.
      /// </summary>
      private const byte UBYTE_MAX_VALUE = 255;
      private const ushort USHORT_MAX_VALUE = 65535;

      public VolumeRendererWrapper()
      {
         // The palette ports are added later, and only by the Colored setter.
         AddInPort("Input3DGrid", typeof(RegGridND));
         
      }

      public override void Execute()
      {
         // Files are regenerated only when data or settings differ; otherwise this block is
         // skipped and only the renderer is started.
         if (!IsAllDataSame() || !IsAllUserSettingsSame())
         {
            arguments = "";
            int[] dimensions = new int[1];
            double[] thickness = new double[1];
            RegGridND grid = (RegGridND)GetInput("Input3DGrid");
            
            try
            {
               CheckForErrors();
               dimensions = AnalyzeGridDimensions(grid);
               // Auto-selection keeps the last Scalar or Integer attribute in the order
               // GetCellAttrIds returns them, since each match overwrites the previous one.
               if (scalarAttributeName == "")
               {
                  foreach (string scallarName in grid.GetCellAttrIds())
                  {
                     if (grid.GetCellAttrs(scallarName).ElemType == typeof(Scalar) ||
                         grid.GetCellAttrs(scallarName).ElemType == typeof(Integer))
                        scalarAttributeName = scallarName;
                  }

                  if (scalarAttributeName == "")
                  {
                     throw new FennoniaException(this, "Input RegGridND contains no cell attribute of type Scalar or Integer.");
                  }
               }

            }
            catch (FennoniaException e)
            {
               // Settings and grid errors are printed to the console and end this Execute before
               // any file is written or the renderer is started.
               Console.WriteLine(e.Message);
               Console.WriteLine("Module stopped");
                  return;
            }

            FennoniaArray dataSource = grid.GetCellAttrs(scalarAttributeName);
            // The copy is rescaled in place, so the grid's own attribute stays untouched.
            FennoniaArray data = (FennoniaArray)dataSource.DeepCopy();
            thickness = AnalyzeGridThickness(grid);
            ProcessData(data, dimensions, thickness);

            // Runs after arguments was reset above, so the command line names a table only when
            // colored.
            CreateColorMap(colored);

         }
         RunRenderer();
      }

      /// <summary>
      /// Any empty setting throws here, before the grid is examined, and lands in Execute's catch.
      /// </summary>
      private void CheckForErrors()
      {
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
         float mapKey = 0f;
         ColorRGBA result = new ColorRGBA();

         if (create == true)
         {
            string tableFilename = targetFile + ".table";
            StreamWriter sr = new StreamWriter(directory + tableFilename);
            // Samples the palette at 256 evenly spaced keys from 0 to 1. Each key is pushed out on
            // PaletteInput, the connected palette is pulled with UpdateInput, and the returned
            // color becomes one "R G B A" line. For x = 51 the key is 51/255 = 0.2.
            for (int x = 0; x < 256; x++)
            {

               mapKey = (float)((float)x / 255.0f);

               SetOutput("PaletteInput", (Scalar)mapKey);
               UpdateInput("PaletteOutput");
               result = (ColorRGBA)GetInput("PaletteOutput");

               sr.WriteLine(result.Red + " " + result.Green + " " + result.Blue + " " + result.Alpha);

            }
            sr.Close();
            arguments = " " + tableFilename;
         }
      }

      private double[] AnalyzeGridThickness(RegGridND grid)
      {
         // Spacing per axis is the coordinate difference between grid points (0,0,0) and (1,1,1);
         // points at (0,0,0) and (0.5,0.5,2) give 0.5 0.5 2.
         PointND point1, point2;
         point1 = grid.GetPoint(0, 0, 0);
         point2 = grid.GetPoint(1, 1, 1);

         double[] thickness = new double[3];

         thickness[0] = point2.Values[0] - point1.Values[0];
         thickness[1] = point2.Values[1] - point1.Values[1];
         thickness[2] = point2.Values[2] - point1.Values[2];

         return thickness;
      }

      private int[] AnalyzeGridDimensions(RegGridND grid)
      {
         int[] dimensions = grid.Dimensions;

         // Only three-dimensional grids are accepted; the sizes drive every loop below and the
         // .dat Resolution line.
         if (dimensions.Length != 3)
         {
            throw new FennoniaException(this, "Grid dimension must be 3!");
         }
         return dimensions;
      }

      private void ProcessData(FennoniaArray cells, int[] dimensions, double[] thickness)
      {
         // The overloads are chosen by output type and by the runtime type of the first cell,
         // which stands for the whole array. Each branch rescales, then writes the .raw file, then
         // the .dat header.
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

      private void ResampleData(FennoniaArray cells, int[] dimensions, Integer number, byte maxValue)
      {
         double[] minMax = FindMinMax(cells, dimensions);
         // Rescales linearly onto 0..maxValue, but only when some value lies outside that range;
         // data already inside is left as it is. With min -10, max 30 and maxValue 255, a cell of
         // 10 becomes 255 * 20 / 40 = 127.5, stored as 127 after the int cast.
         if (minMax[0] < 0 || minMax[1] > maxValue)
         {
            for (int x = 0; x < dimensions[0]; x++)
            {
               for (int y = 0; y < dimensions[1]; y++)
               {
                  for (int z = 0; z < dimensions[2]; z++)
                  {
                     long now = (Integer)cells[x, y, z];
                     cells[x, y, z] = (Integer)(int)(maxValue * (now - minMax[0]) / (minMax[1] - minMax[0]));
                  }
               }
            }
         }
      }

      private void ResampleData(FennoniaArray cells, int[] dimensions, Integer number, ushort maxValue)
      {
         double[] minMax = FindMinMax(cells, dimensions);
         // Same rule as the byte overload, with 65535 as the top of the range.
         if (minMax[0] < 0 || minMax[1] > maxValue)
         {
            for (int x = 0; x < dimensions[0]; x++)
            {
               for (int y = 0; y < dimensions[1]; y++)
               {
                  for (int z = 0; z < dimensions[2]; z++)
                  {
                     long now = (Integer)cells[x, y, z];
                     cells[x, y, z] = (Integer)(int)(maxValue * (now - minMax[0]) / (minMax[1] - minMax[0]));
                  }
               }
            }
         }
      }

      private void ResampleData(FennoniaArray cells, int[] dimensions, Scalar number, byte maxValue)
      {
         double[] minMax = FindMinMax(cells, dimensions);
         // Same rule as the Integer overloads, but the result stays a Scalar, so 127.5 remains
         // 127.5 until CreateRawFile truncates it.
         if (minMax[0] < 0 || minMax[1] > maxValue)
         {
            for (int x = 0; x < dimensions[0]; x++)
            {
               for (int y = 0; y < dimensions[1]; y++)
               {
                  for (int z = 0; z < dimensions[2]; z++)
                  {
                     double now = (Scalar)cells[x, y, z];
                     cells[x, y, z] = (Scalar)(maxValue * (now - minMax[0]) / (minMax[1] - minMax[0]));
                  }
               }
            }
         }
      }

      private void ResampleData(FennoniaArray cells, int[] dimensions, Scalar number, ushort maxValue)
      {
         double[] minMax = FindMinMax(cells, dimensions);
         if (minMax[0] < 0 || minMax[1] > maxValue)
         {
            for (int x = 0; x < dimensions[0]; x++)
            {
               for (int y = 0; y < dimensions[1]; y++)
               {
                  for (int z = 0; z < dimensions[2]; z++)
                  {
                     double now = (Scalar)cells[x, y, z];
                     cells[x, y, z] = (Scalar)(maxValue * (now - minMax[0]) / (minMax[1] - minMax[0]));
                  }
               }
            }
         }
      }

      private double[] FindMinMax(FennoniaArray cells, int[] dimensions)
      {
         // Starts from opposite extremes so the first cell sets both bounds. Each cell is read as
         // Integer or Scalar by its own runtime type, and the result is returned as { min, max }.
         double min = double.MaxValue;
         double max = double.MinValue;
         for (int x = 0; x < dimensions[0]; x++)
         {
            for (int y = 0; y < dimensions[1]; y++)
            {
               for (int z = 0; z < dimensions[2]; z++)
               {
                  double now;
                  if (cells[x, y, z] is Integer)
                     now = (Integer)cells[x, y, z];
                  else
                     now = (Scalar)cells[x, y, z];
                  if (now > max)
                  {
                     max = now;
                  }
                  if (now < min)
                  {
                     min = now;
                  }
               }
            }
         }
         double[] result = { min, max };
         return result;
      }

      private void CreateDatFile(int[] dimensions, double[] thickness, string type)
      {
         string datFilename = targetFile + ".dat";
         string rawFilename = targetFile + ".raw";
         StreamWriter sr = new StreamWriter(directory + datFilename);

         // Header for the renderer: it names the .raw file, the grid size, the slice spacing and
         // the voxel format.
         sr.WriteLine("ObjectFileName: " + rawFilename);
         sr.WriteLine("TaggedFileName: ---");
         sr.WriteLine("Resolution:      " + dimensions[0] + " " + dimensions[1] + " " + dimensions[2]);
         string writeThinckness = ("SliceThickness: " + thickness[0] + " " + thickness[1] + " " + thickness[2]);
         // Under a culture with a decimal comma, 0.5 would be written as 0,5; replacing commas
         // keeps the numbers in dot form, and the values are separated by spaces, so no separator
         // is lost.
         writeThinckness = writeThinckness.Replace(',', '.');
         sr.WriteLine(writeThinckness);
         sr.WriteLine("Format:         " + type);
         sr.WriteLine("NbrTags:        0");
         sr.WriteLine("ObjectType:     TEXTURE_VOLUME_OBJECT");
         sr.WriteLine("ObjectModel:    DENSITY");
         sr.WriteLine("GridType:       EQUIDISTANT");
         sr.Close();
      }

      private void CreateRawFile(FennoniaArray cells, int[] dimensions, Scalar number, ushort maxValue)
      {
         string rawFilename = targetFile + ".raw";

         FileStream stream = new FileStream(directory + rawFilename, FileMode.Create);
         BinaryWriter bw = new BinaryWriter(stream);

         // Voxels are written with z varying fastest, then y, then x. Progress is reported once
         // per x slice, as a fraction from 0 up to (n-1)/n.
         for (int x = 0; x < dimensions[0]; x++)
         {
            ProgressInfo((float)x / (float)dimensions[0]);
            for (int y = 0; y < dimensions[1]; y++)
            {
               for (int z = 0; z < dimensions[2]; z++)
               {
                  double value = (Scalar)cells[x, y, z];
                  // The cast truncates, so 127.9 is written as 127; ResampleData has already
                  // brought out-of-range data into 0..maxValue.
                  bw.Write((ushort)value);
               }
            }
         }
         bw.Close();
      }


      private void CreateRawFile(FennoniaArray cells, int[] dimensions, Scalar number, byte maxValue)
      {
         string rawFilename = targetFile + ".raw";

         FileStream stream = new FileStream(directory + rawFilename, FileMode.Create);
         BinaryWriter bw = new BinaryWriter(stream);

         for (int x = 0; x < dimensions[0]; x++)
         {
            ProgressInfo((float)x / (float)dimensions[0]);
            for (int y = 0; y < dimensions[1]; y++)
            {
               for (int z = 0; z < dimensions[2]; z++)
               {
                  double value = (Scalar)cells[x, y, z];
                  // Same layout as the ushort overload, with one byte per voxel.
                  bw.Write((byte)value);
               }
            }
         }
         bw.Close();
      }

      private void CreateRawFile(FennoniaArray cells, int[] dimensions, Integer number, ushort maxValue)
      {
         string rawFilename = targetFile + ".raw";

         FileStream stream = new FileStream(directory + rawFilename, FileMode.Create);
         BinaryWriter bw = new BinaryWriter(stream);

         for (int x = 0; x < dimensions[0]; x++)
         {
            ProgressInfo((float)x / (float)dimensions[0]);
            for (int y = 0; y < dimensions[1]; y++)
            {
               for (int z = 0; z < dimensions[2]; z++)
               {
                  long value = (Integer)cells[x, y, z];
                  // Integer cells are read as long and narrowed to two bytes per voxel.
                  bw.Write((ushort)value);
               }
            }
         }
         bw.Close();
      }

      private void CreateRawFile(FennoniaArray cells, int[] dimensions, Integer number, byte maxValue)
      {
         string rawFilename = targetFile + ".raw";

         FileStream stream = new FileStream(directory + rawFilename, FileMode.Create);
         BinaryWriter bw = new BinaryWriter(stream);

         for (int x = 0; x < dimensions[0]; x++)
         {
            ProgressInfo((float)x / (float)dimensions[0]);
            for (int y = 0; y < dimensions[1]; y++)
            {
               for (int z = 0; z < dimensions[2]; z++)
               {
                  long value = (Integer)cells[x, y, z];
                  // Integer cells are read as long and narrowed to one byte per voxel.
                  bw.Write((byte)value);
               }
            }
         }
         bw.Close();
      }

      private void RunRenderer()
      {
         string datFilename = targetFile + ".dat";
         // With TargetFile "vol", color on and AnotherArguments "-x", the command line is "vol.dat
         // vol.table -x". The relative names resolve against Directory, which is set as the
         // working directory below.
         string runArguments = datFilename + arguments + " " + anotherArguments;

         System.Diagnostics.ProcessStartInfo process = new System.Diagnostics.ProcessStartInfo();
         process.WorkingDirectory = directory;
         // Taken against this process's directory, as Windows does; Mono would take a relative
         // name against WorkingDirectory.
         process.FileName = Path.GetFullPath(directory + file);
         process.Arguments = runArguments;
         System.Diagnostics.Process.Start(process);
      }
   }
}
