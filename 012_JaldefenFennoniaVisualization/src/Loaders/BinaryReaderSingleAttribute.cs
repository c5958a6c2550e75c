/*
 * Builds a regular data grid from a raw binary file holding one attribute, using settings from the
 * editable properties. Each Execute starts from the property values, then lets linked ports and an
 * optional VIF header file override them. It records the data file's timestamps and parses
 * everything into a data description. If the settings differ from the previous run's, it
 * configures a BL_FileReader, runs the whole or partial reader for 2, 3 or 4 dimensions, tags the
 * grid with the file name and publishes it. Otherwise it resends the grid kept from the previous
 * run.
 */
#region Using directives

using System;
using System.IO;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Strings;

#endregion

namespace Jaldefen.Fennonia.Visualization.Loaders
{
    /// <summary>
    /// Implements BL_IProgressInfo so that the file reader, which receives this module in
    /// SetTheReader, can report read progress back through SetProgressInfo.
    /// </summary>
    [PortInfo ("OutputDataGrid", "Loaded data in the RegGridND data structure.")]
    [PortInfo("DataSubsetDefinition", "ND vector of a dimension two times the data dimension. It specifies the data subset.")]
    [PortInfo("FileName", "Path to the loaded file.")]
    public class BinaryReaderSingleAttribute : Jaldefen.Fennonia.Core.Module,BL_IProgressInfo
    {

        /// <summary>
        /// These port names are used both when the ports are created in the constructor and when
        /// they are queried in OverridePropSettingsByPorts, so a change must be made in both
        /// places.
        /// </summary>
        private readonly string fileNamePort = "FileName";
        private readonly string dataSubsetDefinitionPort = "DataSubsetDefinition";
        private readonly string vifHeaderFilePort = "VifHeaderFile";
        private readonly string outputPort = "OutputDataGrid";



        #region properties

        private string dataFilePath;
        [System.ComponentModel.Category("File names")]
        [System.ComponentModel.Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Description("File to load the data from.")]
        public string DataFilePath
        {
            get { return dataFilePath; }
            set
            {
                dataFilePath = value;
            }
        }

        private string headerFilePath;
        [System.ComponentModel.Category("File names")]
        [System.ComponentModel.Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Description("File to load the data header from.")]
        public string HeaderFilePath
        {
            get { return headerFilePath; }
            set
            {
                headerFilePath = value;
            }
        }

        /// <summary>
        /// Kept as a plain int because Execute compares the parsed dimension with 2, 3 and 4. This
        /// means the AllowedDimension enum values must equal those dimension numbers.
        /// </summary>
        private int dataDim = 3;
        [System.ComponentModel.Category("Data settings")]
        [System.ComponentModel.Description("Dimension of the loaded data grid.\nMust be from {2,3,4}")]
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

        private int headerSize;
        [System.ComponentModel.Category("Data settings")]
        [System.ComponentModel.Description("Size in bytes of an embedded header in the data file.")]
        public int HeaderSize
        {
            get { return headerSize; }
            set
            {
                headerSize = value;
            }
        }

        private string attrType;
        [System.ComponentModel.Category("DataDescription")]
        [System.ComponentModel.Description("Description of the data attributes.\nSyntax: <attribute>;<attribute>\nAttribute syntax:<string atrtibute name>,<string atrtibute type>[<int dimension>]\nKnown types: int8, int16, int32, int64, uint8, uint16, unit32, uint64, float32, float64")]
        public BinaryLoaderGlobalConstants.DataTypeNames AttrTypeName
        {
            // The enum is the position of the stored type string in dataTypeNames, so the enum
            // order must match that array. A type string that is not in the array gives -1.
            get { return (BinaryLoaderGlobalConstants.DataTypeNames)Array.IndexOf<string>(BinaryLoaderGlobalConstants.dataTypeNames, attrType); }
            set
            {
                attrType = BinaryLoaderGlobalConstants.dataTypeNames[(int)value];
            }
        }

        private string attrName = "Values";
        [System.ComponentModel.Category("DataDescription")]
        [System.ComponentModel.Description("Description of the data attributes.\nSyntax: <attribute>;<attribute>\nAttribute syntax:<string atrtibute name>,<string atrtibute type>[<int dimension>]\nKnown types: int8, int16, int32, int64, uint8, uint16, unit32, uint64, float32, float64")]
        public string AttrName
        {
            get { return attrName; }
            set
            {
                attrName = value;
            }
        }


        private string attrDim;
        [System.ComponentModel.Category("DataDescription")]
        [System.ComponentModel.Description("Description of the data attributes.\nSyntax: <attribute>;<attribute>\nAttribute syntax:<string atrtibute name>,<string atrtibute type>[<int dimension>]\nKnown types: int8, int16, int32, int64, uint8, uint16, unit32, uint64, float32, float64")]
        public string AttrDim
        {
            get { return attrDim; }
            set
            {
                attrDim = value;
            }
        }

        private bool invertEndian;
        [System.ComponentModel.Category("Misc")]
        [System.ComponentModel.Description("Shall the readed data have their endian inverted?")]
        public bool InvertEndian
        {
            get { return invertEndian; }
            set
            {
                invertEndian = value;
            }
        }

        /// <summary>
        /// The defaults give three axes, which matches the default dimension of 3. A 2-D or 4-D
        /// grid needs matching lists.
        /// </summary>
        string mins = "0;0;0";
        [System.ComponentModel.Category("Data settings")]
        [System.ComponentModel.Description("Minimal coordinate values in each axis. Syntax: <double>;<double>;...;<double>")]
        public string MinimalValues
        {
            get { return mins; }
            set
            {
                mins = value;
            }
        }

        string maxs = "1;1;1";
        [System.ComponentModel.Category("Data settings")]
        [System.ComponentModel.Description("Maximal coordinate values in each axis. Syntax: <double>;<double>;...;<double>")]
        public string MaximalValues
        {
            get { return maxs; }
            set
            {
                maxs = value;
            }
        }

        string sampleNums;
        [System.ComponentModel.Category("Data settings")]
        [System.ComponentModel.Description("Number of samples in each axis. Syntax: <integer>;<integer>;...;<integer> ")]
        public string NumberOfSamples
        {
            get { return sampleNums; }
            set
            {
                sampleNums = value;
            }
        }

        string minIndeces;
        [System.ComponentModel.Category("Data subset settings")]
        [System.ComponentModel.Description("Minimal indeces of the selection.\nSyntax: <int>;<int>;...;<int>")]
        public string MinIndeces
        {
            get { return minIndeces; }
            set
            {
                minIndeces = value;
            }
        }

        string maxIndeces;
        [System.ComponentModel.Category("Data subset settings")]
        [System.ComponentModel.Description("Maximal indeces of the selection.\nSyntax: <int>;<int>;...;<int>")]
        public string MaxIndeces
        {
            get { return maxIndeces; }
            set
            {
                maxIndeces = value;
            }
        }

        BinaryLoaderGlobalConstants.PointsOrCells pointOrCells;
        [System.ComponentModel.Category("DataDescription")]
        public BinaryLoaderGlobalConstants.PointsOrCells PointOrCells
        {
            get { return pointOrCells; }
            set
            {
                pointOrCells = value;
            }
        }

        #endregion







        /// <summary>
        /// moduleSetings is rebuilt on every Execute. lastSettings holds the object from the last
        /// run that reached its end and is compared against the new one to skip re-reading.
        /// </summary>
        BL_ModuleSettings moduleSetings;
        BL_ModuleSettings lastSettings;
        BL_DataDescription dataDescription;
        VL_InputValidatorAndParser inputValidator;
        BL_FileReader multipleAttributeFileReader;
        VifReader vifReader;
        /// <summary>
        /// Kept between runs so that an unchanged run can resend the same grid without reading the
        /// file again.
        /// </summary>
        GridND outputGrid;

        public BinaryReaderSingleAttribute() : base()
        {
            this.AddInPort(fileNamePort,typeof(FennoniaString),false);
            this.AddInPort(vifHeaderFilePort,typeof(FennoniaString),false);
            this.AddInPort(dataSubsetDefinitionPort, typeof(Numerics.VectorND),false);
            this.AddOutPort(outputPort, typeof(RegGridND));
            // With no previous settings, the first Execute always reads the file.
            this.lastSettings = null;
        }

        public override void Execute()
        {

            // The start time is used only for the elapsed-time log entry at the end.
            DateTime timeStart = DateTime.Now;
            moduleSetings = new BL_ModuleSettings();
            inputValidator = new VL_InputValidatorAndParser();
            multipleAttributeFileReader = new BL_FileReader();
            vifReader = new VifReader();

            // The order matters: properties first, then ports, then the VIF header. Each later
            // step overwrites the earlier values, so the header file has the last word. The port
            // step may also set the header path that the VIF step uses.
            ReadDataDescFromProperties();
            OverridePropSettingsByPorts();
            OverrideSettingsByVif();

            SetFileTime();

            // Validation runs before the change check, so bad settings throw even when they equal
            // the last run's.
            dataDescription = inputValidator.ValidateAndParseInput(moduleSetings);

            // The comparison covers everything placed in moduleSetings, including the file
            // timestamps set just before.
            if (!BL_ModuleSettings.AreSettingsSame(moduleSetings, lastSettings))
            {

                    // BinaryLoaderGlobalConstants.readerBufferSize is the buffer size passed to
                    // the reader, and this module is passed as the progress receiver.
                    multipleAttributeFileReader.SetTheReader(dataDescription, BinaryLoaderGlobalConstants.readerBufferSize,this);
                    if (dataDescription.DataDim == 2)
                    {
                        // A null MinIndeces in the parsed description selects a whole-file read.
                        // Otherwise only the index range given by MinIndeces and MaxIndeces is
                        // read.
                        if (dataDescription.MinIndeces == null)
                        {
                            multipleAttributeFileReader.ReadWhole2DdataFromFile();
                        }
                        else
                        {
                            multipleAttributeFileReader.ReadPartial2DdataFromFile();
                        }
                    }
                    if (dataDescription.DataDim == 3)
                    {
                        if (dataDescription.MinIndeces == null)
                        {
                            multipleAttributeFileReader.ReadWhole3DdataFromFile();
                        }
                        else
                        {
                            multipleAttributeFileReader.ReadPartial3DdataFromFile();
                        }
                    }
                    if (dataDescription.DataDim == 4)
                    {
                        if (dataDescription.MinIndeces == null)
                        {
                            multipleAttributeFileReader.ReadWhole4DdataFromFile();
                        }
                        else
                        {
                            multipleAttributeFileReader.ReadPartial4DdataFromFile();
                        }
                    }



                    // The grid is taken from the reader after whichever read method ran and gets a
                    // FileName user tag with the data file path actually used, which may come from
                    // the port or the VIF header.
                    outputGrid = multipleAttributeFileReader.OutputGrid;
                    outputGrid.UserTags.Add("FileName", new FennoniaString(moduleSetings.DataFilePath));

                    this.SetOutput(outputPort, outputGrid);

            }
            else
            {
                 // The cached grid is resent with the extra true argument. Progress is reported as
                 // complete because nothing is read.
                 SetOutput(outputPort, outputGrid, true);
                this.ProgressInfo(1, 0, 1);

            }
            // Reached only if reading did not throw, so a failed read leaves the older settings in
            // place and the next run tries again.
            lastSettings = moduleSetings;

            DateTime timeEnd = DateTime.Now;
            TimeSpan runTimeTotal = timeEnd - timeStart;
            // Logs the wall-clock time of the whole Execute in milliseconds, including runs that
            // skip the read.
            WriteLog("reading time", runTimeTotal.TotalMilliseconds);

        }


        /// <summary>
        /// Returns the grid kept from the last Execute; before any run it is null.
        /// </summary>
        public RegGridND GetOutput()
        {
            return (RegGridND)outputGrid;
        }


        private void ReadDataDescFromProperties()
        {
            moduleSetings.DataFilePath = this.dataFilePath;
            moduleSetings.DataDim = this.dataDim;
            moduleSetings.HeaderSize = headerSize;
            // Builds the single-attribute description "name,type[dim]". For example, "Values",
            // float32 and "1" give "Values,float32[1]". Without a type, only "name," is set.
            if (attrName != null)
            {
                moduleSetings.DataDesc = attrName + ",";
            }
            if (attrType != null)
            {
                moduleSetings.DataDesc += attrType + "[" + attrDim.ToString()  + "]";
            }
            // Wrapped in a one-element array, one flag for the single attribute this module
            // describes.
            moduleSetings.InvertEndian = new bool[] {invertEndian};
            moduleSetings.Mins = mins;
            moduleSetings.Maxs = maxs;
            moduleSetings.Sizes = sampleNums;
            moduleSetings.MinIndeces = minIndeces;
            moduleSetings.MaxIndeces = maxIndeces;
            moduleSetings.PointOrCells = pointOrCells;
        }

        private void OverridePropSettingsByPorts()
        {
            // A linked FileName port replaces the DataFilePath property for this run only; the
            // property itself is not changed.
            if (this.GetInPort(fileNamePort).Link != null)
            {
                FennoniaString fileName = (FennoniaString)this.GetInput(fileNamePort);
                moduleSetings.DataFilePath = fileName.Value;
            }


            if (this.GetInPort(dataSubsetDefinitionPort).Link != null)
            {
                Numerics.VectorND subsetDef = (Numerics.VectorND)this.GetInput(dataSubsetDefinitionPort);
                // The vector must hold dataDim minimum indices followed by dataDim maximum
                // indices. The check uses the property dimension because the VIF header has not
                // been applied yet.
                if (subsetDef.Length != dataDim * 2)
                {
                    throw new FennoniaException(this, "Incorrect dimension of data subset definition.");
                }
                moduleSetings.MinIndeces = "";
                int i = 0;
                for (; i < dataDim; i++)
                {
                    moduleSetings.MinIndeces += subsetDef.Array[i].ToString() + ";";
                }
                // Each number is followed by ';', so the trailing ';' is cut off. For dataDim 3,
                // the vector (0,0,0,9,9,4) gives "0;0;0" here and "9;9;4" as the maximum indices.
                moduleSetings.MinIndeces = moduleSetings.MinIndeces.Substring(0, moduleSetings.MinIndeces.Length - 1);

                moduleSetings.MaxIndeces = "";
                for(i = dataDim; i < dataDim * 2; i++)
                {
                    moduleSetings.MaxIndeces += subsetDef.Array[i].ToString() + ";";
                }
                moduleSetings.MaxIndeces = moduleSetings.MaxIndeces.Substring(0, moduleSetings.MaxIndeces.Length - 1);

            }

            if (this.GetInPort(vifHeaderFilePort).Link != null)
            {
                FennoniaString fileName = (FennoniaString)this.GetInput(vifHeaderFilePort);
                // Unlike the file name port, this writes the headerFilePath field itself, so the
                // port's path stays in the HeaderFilePath property after the run.
                headerFilePath = fileName.Value;
            }

        }
        private void OverrideSettingsByVif()
        {

            // Runs only for a non-empty path. ReadFromVif gets the already-merged settings, so
            // whatever it writes takes precedence.
            if (headerFilePath != null && !headerFilePath.Equals(""))
            {
                vifReader.ReadFromVif(headerFilePath, this.moduleSetings);

            }
        }
        private void SetFileTime()
        {
            // Timestamps are set only when the file exists. A missing file leaves the defaults of
            // the freshly created settings object.
            if (System.IO.File.Exists(moduleSetings.DataFilePath))
            {
                moduleSetings.DataFileCreationTime = System.IO.File.GetCreationTime(moduleSetings.DataFilePath);
                moduleSetings.DataFileLastWriteTime = System.IO.File.GetLastWriteTime(moduleSetings.DataFilePath);
            }
        }

        #region BL_IProgressInfo Members

        /// <summary>
        /// Forwards progress reported by the file reader to the module's own ProgressInfo.
        /// </summary>
        public void SetProgressInfo(double progress, int stage, int stageCount)
        {
            ProgressInfo(progress, stage, stageCount);
        }

        #endregion
    }
}
