/*
 * Loads a regular grid from a binary file as a pipeline module. Execute copies the property values
 * into a fresh settings object, lets linked FileName and DataSubsetDefinition inputs override the
 * path and index range, records the data file's times, and has the validator turn the settings
 * into a data description. When those settings differ from the ones kept from the previous
 * completed run, a file reader is set up with the description and asked for a whole or partial 2D,
 * 3D or 4D read. Otherwise the grid kept from before is sent again. The reader reports progress
 * back through SetProgressInfo.
 */
using System;
using System.ComponentModel;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Strings;
using Jaldefen.Fennonia.Numerics;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace Jaldefen.Fennonia.Visualization.Loaders
{
    [PortInfo("DataSubsetDefinition", "ND vector of a dimension two times the data dimension. It specifies the data subset.")]
    [PortInfo("OutputDataGrid", "Loaded data in the RegGridND data structure.")]
    [PortInfo("FileName", "Path to the loaded file.")]
    public class BinaryReaderMultiAttributes : Module, BL_IProgressInfo
    {
        #region Input ports
        /// <summary>
        /// Port names are used both to register the ports in the constructor and to look them up
        /// during Execute, so each pair must match exactly.
        /// </summary>
        private readonly string fileNamePort = "FileName";
        private readonly string dataSubsetDefinitionPort = "DataSubsetDefinition";
        #endregion

        #region Output ports
        private readonly string outputPort = "OutputDataGrid";
        #endregion

        #region Module settings and properties displayed in the MuVi
        /// <summary>
        /// Default path from the property grid; a linked FileName input replaces it for one run
        /// without changing this field.
        /// </summary>
        private string dataFilePath;
        [Category("File names")]
        [Editor(typeof(FileNameEditor), typeof(UITypeEditor))]
        [Description("File to load the data from.")]
        public string DataFilePath
        {
            get { return this.dataFilePath; }
            set { this.dataFilePath = value; }
        }

        private int headerSize;
        [Description("Size in bytes if a header in the data file - number of bytes to skip.")]
        [Category("Data settings")]
        public int HeaderSize
        {
            get { return this.headerSize; }
            set { this.headerSize = value; }
        }

        /// <summary>
        /// Kept as an int and converted to and from the AllowedDimension enum by plain casts, so an
        /// enum member stands for the dimension equal to its numeric value; the default 3 matches
        /// the three entries in the default mins and maxs.
        /// </summary>
        private int dataDim = 3;
        [Description("Dimension of the loaded data grid.\nMust be form {2,3,4}")]
        [Category("Data settings")]
        public BinaryLoaderGlobalConstants.AllowedDimension DataGridDimension
        {
            get
            {
                return (BinaryLoaderGlobalConstants.AllowedDimension)this.dataDim;
            }
            set
            {
                this.dataDim = (int)value;
            }
        }

        private string dataDesc;
        [Category("DataDescription")]
        [Description("Description of the data attributes.\nSyntax: <attribute>;<attribute>\nAttribute syntax:<string atrtibute name>,<string atrtibute type>[<int dimension>] or \n<string atrtibute name>,<string atrtibute type>[<int dimension>],\"inv\"  where \"inv\" means endian change\nKnown types: int8, int16, int32, int64, uint8, uint16, unit32, uint64, float32, float64")]
        public string DataDesc
        {
            get { return this.dataDesc; }
            set { this.dataDesc = value; }
        }

        /// <summary>
        /// Backs NumberOfSamples further down, not MinimalValues, and unlike mins and maxs it has
        /// no default.
        /// </summary>
        private string sampleNums;
        [Category("Data settings")]
        [Description("Minimal coordinate values in each axis. Syntax: <double>;<double>;...;<double>")]
        public string MinimalValues
        {
            get { return this.mins; }
            set { this.mins = value; }
        }
        /// <summary>
        /// Semicolon-separated, one number per axis; the defaults span 0 to 1 on each of the three
        /// default axes.
        /// </summary>
        private string mins = "0;0;0";

        [Category("Data settings")]
        [Description("Maximal coordinate values in each axis. Syntax: <double>;<double>;...;<double>")]
        public string MaximalValues
        {
            get { return this.maxs; }
            set { this.maxs = value; }
        }
        private string maxs = "1;1;1";

        [Category("Data settings")]
        [Description("Number of samples in each axis. Syntax: <integer>;<integer>;...;<integer> ")]
        public string NumberOfSamples
        {
            get { return this.sampleNums; }
            set { this.sampleNums = value; }
        }

        /// <summary>
        /// Execute chooses a partial read only when the parsed description has non-null MinIndeces;
        /// otherwise the whole grid is read.
        /// </summary>
        private string minIndeces;
        [Description("Minimal indeces of the selection.\nSyntax: <int>;<int>;...;<int>")]
        [Category("Data subset settings")]
        public string MinIndeces
        {
            get { return this.minIndeces; }
            set { this.minIndeces = value; }
        }

        private string maxIndeces;
        [Description("Maximal indeces of the selection.\nSyntax: <int>;<int>;...;<int>")]
        [Category("Data subset settings")]
        public string MaxIndeces
        {
            get { return this.maxIndeces; }
            set { this.maxIndeces = value; }
        }

        BinaryLoaderGlobalConstants.PointsOrCells pointOrCells;
        [Category("DataDescription")]
        public BinaryLoaderGlobalConstants.PointsOrCells PointOrCells
        {
            get { return this.pointOrCells; }
            set { this.pointOrCells = value; }
        }
        #endregion

        #region Private variables
        /// <summary>
        /// Rebuilt at the start of every Execute, while lastSettings keeps the previous run's
        /// object for comparison and starts out null.
        /// </summary>
        BL_ModuleSettings moduleSetings = null;
        BL_ModuleSettings lastSettings = null;
        BL_DataDescription dataDescription;
        VL_InputValidatorAndParser inputValidator=null;
        BL_FileReader multipleAttributeFileReader = null;
        /// <summary>
        /// Grid from the last load; resent unchanged when settings match, and returned by
        /// GetOutput.
        /// </summary>
        GridND outpuptGrid;
        #endregion

        public BinaryReaderMultiAttributes()
        {
            AddInPort(fileNamePort, typeof(FennoniaString), false);
            AddInPort(dataSubsetDefinitionPort, typeof(VectorND), false);
            AddOutPort(outputPort, typeof(RegGridND));

            // last module setings - it will be compared with moduleSettings - if same - execution skipped.
            lastSettings = null;
        }

        /// <summary>
        /// Order matters here: properties are copied first so linked ports can overwrite them, and
        /// file times are added before validation and comparison. lastSettings is replaced only at
        /// the end, so an exception during a read keeps the old settings and the next run reads
        /// again.
        /// </summary>
        public override void Execute()
        {
            #region Time measurement set-up
            long t0, res;
            TimeSpan elapsedTime;
            bool weHaveToLoadFromFile = true;

            // Ticks are 100-nanosecond units; their difference becomes a TimeSpan logged in
            // milliseconds.
            t0 = DateTime.Now.Ticks;
            #endregion

            moduleSetings = new BL_ModuleSettings();
            
            inputValidator = new VL_InputValidatorAndParser();
            multipleAttributeFileReader = new BL_FileReader();

            ReadDataDescFromProperties();
            OverridePropSettingsByPorts();
            SetFilesTimes();

            // Validation and parsing run on every call, even one that then reuses the cached grid.
            dataDescription = inputValidator.ValidateAndParseInput(moduleSetings);
            weHaveToLoadFromFile = !BL_ModuleSettings.AreSettingsSame(moduleSetings,lastSettings);

            if (weHaveToLoadFromFile)
            {
                // Passes this module as the progress sink, so reader progress arrives through
                // SetProgressInfo.
                multipleAttributeFileReader.SetTheReader(dataDescription, BinaryLoaderGlobalConstants.readerBufferSize, this);

                // Whole read when the description has no MinIndeces, partial read otherwise; the
                // same choice repeats for each supported dimension.
                if (dataDescription.DataDim == 2)
                {
                    if (dataDescription.MinIndeces == null)
                        multipleAttributeFileReader.ReadWhole2DdataFromFile();
                    else
                        multipleAttributeFileReader.ReadPartial2DdataFromFile();
                }
                if (dataDescription.DataDim == 3)
                {
                    if (dataDescription.MinIndeces == null)
                        multipleAttributeFileReader.ReadWhole3DdataFromFile();
                    else
                        multipleAttributeFileReader.ReadPartial3DdataFromFile();
                }
                if (dataDescription.DataDim == 4)
                {
                    if (dataDescription.MinIndeces == null)
                        multipleAttributeFileReader.ReadWhole4DdataFromFile();
                    else
                        multipleAttributeFileReader.ReadPartial4DdataFromFile();
                }

                outpuptGrid = multipleAttributeFileReader.OutputGrid;
                SetOutput(outputPort,outpuptGrid);
            }
            else
            {
                // Resends the cached grid with the extra true argument and reports one finished
                // stage, since nothing is read.
                SetOutput(outputPort, outpuptGrid, true);
                ProgressInfo(1, 0, 1);
            }
            lastSettings = moduleSetings;

            #region Time measurement tear-down
            res = DateTime.Now.Ticks;
            elapsedTime = new TimeSpan(res - t0);

            WriteLog("reading time", elapsedTime.TotalMilliseconds);
            #endregion
        }

        /// <summary>
        /// Returns the grid kept from the last run, so it needs at least one Execute before it is called.
        /// </summary>
        public RegGridND GetOutput()
        {
            return (RegGridND)outpuptGrid;
        }

        private void ReadDataDescFromProperties()
        {
            moduleSetings.DataFilePath = this.dataFilePath;
            moduleSetings.DataDim = this.dataDim;
            moduleSetings.HeaderSize = this.headerSize;
            moduleSetings.DataDesc = this.dataDesc;
            moduleSetings.InvertEndian = null;
            moduleSetings.Mins = this.mins;
            moduleSetings.Maxs = this.maxs;
            moduleSetings.Sizes = this.sampleNums;
            moduleSetings.MinIndeces = this.minIndeces;
            moduleSetings.MaxIndeces = this.maxIndeces;
            moduleSetings.PointOrCells = this.pointOrCells;
        }

        /// <summary>
        /// A linked DataSubsetDefinition must hold 2·dataDim values. The first dataDim become
        /// MinIndeces and the rest MaxIndeces, each joined with semicolons with the trailing one
        /// cut off. For dataDim 2 and values 1, 2, 10, 20 this gives "1;2" and "10;20".
        /// </summary>
        private void OverridePropSettingsByPorts()
        {
            if (GetInPort(fileNamePort).Link != null)
            {
                FennoniaString fileNamePortFileName = (FennoniaString)GetInput(fileNamePort);
                moduleSetings.DataFilePath = fileNamePortFileName.Value;
            }

            if (GetInPort(dataSubsetDefinitionPort).Link != null)
            {
                VectorND subsetDef = (VectorND)GetInput(dataSubsetDefinitionPort);
                // Checked against the property dimension, not the parsed description, so the
                // vector must match DataGridDimension.
                if (subsetDef.Length != this.dataDim * 2)
                    throw new FennoniaException(this, "Incorrect dimension of data subset definition.");

                moduleSetings.MinIndeces = "";
                for (int i = 0; i < this.dataDim; i++)
                    moduleSetings.MinIndeces += subsetDef.Array[i].ToString() + ";";
                moduleSetings.MinIndeces = moduleSetings.MinIndeces.Substring(0, moduleSetings.MinIndeces.Length - 1);

                moduleSetings.MaxIndeces = "";
                for (int i = this.dataDim; i < this.dataDim * 2; i++)
                    moduleSetings.MaxIndeces += subsetDef.Array[i].ToString() + ";";
                moduleSetings.MaxIndeces = moduleSetings.MaxIndeces.Substring(0, moduleSetings.MaxIndeces.Length - 1);
            }
        }

        private void SetFilesTimes()
        {
            // File.Exists returns false for a missing or null path, so times are recorded only for
            // files present at this moment.
            if (System.IO.File.Exists(moduleSetings.DataFilePath))
            {
                moduleSetings.DataFileCreationTime = System.IO.File.GetCreationTime(moduleSetings.DataFilePath);
                moduleSetings.DataFileLastWriteTime = System.IO.File.GetLastWriteTime(moduleSetings.DataFilePath);
            }

            if (System.IO.File.Exists(moduleSetings.HeaderFilePath))
            {
                moduleSetings.HeaderFileCreationTime = System.IO.File.GetCreationTime(moduleSetings.HeaderFilePath);
                moduleSetings.HeaderFileLastWriteTime = System.IO.File.GetLastWriteTime(moduleSetings.HeaderFilePath);
            }
        }

        #region IProgressInfo Members

        /// <summary>
        /// Forwards the reader's progress to the module's own ProgressInfo.
        /// </summary>
        public void SetProgressInfo(double progress, int stage, int stageCount)
        {
            ProgressInfo(progress, stage, stageCount);
        }
        #endregion
    }
}
