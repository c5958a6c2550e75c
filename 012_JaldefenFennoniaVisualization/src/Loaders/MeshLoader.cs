/*
 * Loads a mesh file chosen through the FileName property or the FileName input port, and publishes
 * it on the Output port. The setter sorts the path by extension into a byte code. Execute then
 * goes through ReadFile to the matching reader class, whose DataSet is turned into a Mesh. The
 * newFileSelected flag ties these steps together: setting a name raises it, a load attempt lowers
 * it, and a failed load raises it again so the next Execute retries; otherwise the cached mesh is
 * sent again. WriteConfig and ReadConfig save and restore the path and the type code.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Strings;
using System.Xml;

namespace Jaldefen.Fennonia.Visualization.Loaders
{
    /// <summary>
    /// Module for object loading - ply, tri, stl and cmx format are supported
    /// </summary>
    [PortInfo("Output", "Jaldefen.Fennonia.Visualization.Mesh - contains triangle mesh (tri, stl, cmx format) or polygons (ply format).")]
    public class MeshLoader : Module
    {
        /// <summary>
        /// Extension code from tellFileType: 1 tri, 2 stl, 3 ply, 4 cmx, 5 wrl, 0 unknown; ReadFile
        /// switches on the same values.
        /// </summary>
        internal byte typeOfFile;
        internal String nameOfFile;
        private DataSet dataSet;//STORES LOADED MESH

        /// <summary>
        /// Last mesh built from dataSet; it is sent again unchanged on Execute calls that do not
        /// load a file.
        /// </summary>
        private Mesh mesh = null;



        [Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public String FileName
        {
            get { return nameOfFile; }
            set
            {
                // The message boxes only warn: the name and type are stored either way, and
                // Execute loads nothing while the type is 0.
                if (!File.Exists(value))
                    MessageBox.Show("Invalid file name!\n\nClick Cancel or choose existing file.", "Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);

                byte type;
                // Lowercasing lets tellFileType match a path such as "Part.STL" as "part.stl",
                // giving code 2.
                if ((type = tellFileType(value.ToLower())) == 0)
                    MessageBox.Show("Unknown file format!\n\nSee help for list of supported file types.", "Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);

                nameOfFile = value;
                typeOfFile = type;
                newFileSelected = true;
            }
        }

        internal bool newFileSelected = true;       //need to reload new file?


        public MeshLoader()
        {
            AddOutPort("Output", typeof(Mesh));
            AddInPort("FileName", typeof(FennoniaString), false);
        }


        public override void Execute()
        {
            // A linked FileName port overrides the property, but only when IsAllDataSame() returns
            // false; going through the setter raises newFileSelected again.
            if (GetInPort("FileName").Link != null && IsAllDataSame() == false)
                FileName = ((FennoniaString)GetInput("FileName")).Value;

            if (newFileSelected && typeOfFile != 0)
            {
                // Cleared before reading, so a successful load leaves it down; each catch raises
                // it again so the next Execute retries the same file.
                newFileSelected = false;

                try
                {
                    // Checked again here because the setter only warns, and ReadConfig sets the
                    // name with no check at all.
                    if (!File.Exists(nameOfFile)) throw new FileNotFoundException("");

                    int time = System.Environment.TickCount;
                    ReadFile();                     //read whole file
                    time = System.Environment.TickCount - time;
                    Console.WriteLine("File loaded in {0} ms", time);
                    
                }
                catch (FennoniaException)
                {
                    newFileSelected = true;
                    throw;
                }
                catch (FileNotFoundException)
                {
                    newFileSelected = true;
                    throw new FennoniaException(this, "Input file not found.");
                }
                catch (Exception)
                {
                    newFileSelected = true;
                    throw new FennoniaException(this, "Fatal error in meshLoader - uncaught System exception.");
                }
                // Reached only after ReadFile returned normally, so dataSet holds the newly read
                // data.
                mesh = dataSet.GetMesh();
                SetOutput("Output", mesh);
            }
            else
                SetOutput("Output", mesh, true);
        }

        public override ModuleSetup InvokeSetup()
        {
            return new MeshLoaderSetup(this, nameOfFile);
        }

        public override void WriteConfig(XmlElement config)
        {
            // Path and type code are stored as attributes of one child element; ReadConfig reads
            // them back from the first child.
            var el = config.OwnerDocument.CreateElement("Output_file");
            el.SetAttribute("path", nameOfFile);
            el.SetAttribute("type", typeOfFile.ToString());
            config.AppendChild(el);
        }

        public override void ReadConfig(XmlElement config)
        {
            XmlNodeList res = config.ChildNodes;
            try
            {
                // An empty path becomes null; a missing child or attribute, or a type that
                // byte.Parse rejects, falls into the catch and resets both fields to null and 0.
                if ((nameOfFile = res[0].Attributes["path"].Value) == "") nameOfFile = null;
                typeOfFile = byte.Parse(res[0].Attributes["type"].Value);
            }
            catch
            {
                nameOfFile = null;
                typeOfFile = 0;
            }
        }


        /// <summary>
        /// Matches only the end of the string, so the caller must pass it lowercased; unknown or
        /// missing extensions give 0.
        /// </summary>
        byte tellFileType(string path)
        {
            if (path.EndsWith(".tri")) return 1;
            if (path.EndsWith(".stl")) return 2;
            if (path.EndsWith(".ply")) return 3;
            if (path.EndsWith(".cmx")) return 4;
            if (path.EndsWith(".wrl")) return 5;
            return 0;
        }

        private void ReadFile()
        {
            switch (typeOfFile)
            {
                case 1: ReadTriFile(); break;
                case 2: ReadStlFile(); break;
                case 3: ReadPlyFile(); break;
                case 4: ReadCmxFile(); break;
                case 5: ReadWrlFile(); break;
            }
        }

        private void ReadTriFile()
        {
            ReaderTri r = new ReaderTri();
            dataSet = r.ReadFile(nameOfFile);
        }

        private void ReadWrlFile()
        {
            ReaderWrl r = new ReaderWrl();
            dataSet = r.ReadFile(nameOfFile);
        }







        /// <summary>
        /// Choose method of reading .stl file
        /// </summary>
        private void ReadStlFile()
        {
            //opens file and find if it's storing in binary format or ascii -reading first line of file
            using (StreamReader sr = new StreamReader(nameOfFile))
            {
                // An empty file makes ReadLine return null so ToLower throws, which Execute
                // reports as the generic fatal error; a "solid" prefix selects the ASCII reader,
                // anything else the binary one.
                string firstLine = sr.ReadLine().ToLower();
                if (firstLine.StartsWith("solid"))  //file is in ASCII format
                    ReadAsciiStlFile();
                else
                    ReadBinStlFile(); //binary format
            }
        }


        /// <summary>
        /// Reads STL ASCII file.
        /// </summary>
        private void ReadAsciiStlFile()
        {
            ReaderStl r = new ReaderStl();
            dataSet = r.ReadFile(nameOfFile);
        }


        /// <summary>
        /// Reads STL binary file.
        /// </summary>
        private void ReadBinStlFile()
        {
            ReaderBinStl r = new ReaderBinStl();
            dataSet = r.ReadFile(nameOfFile);
        }

        private void ReadPlyFile()
        {
            ReaderPly r = new ReaderPly();
            dataSet = r.ReadFile(nameOfFile);
        }

        private void ReadCmxFile()
        {
            ReaderCmx r = new ReaderCmx();
            dataSet = r.ReadFile(nameOfFile);
        }
    }
}
