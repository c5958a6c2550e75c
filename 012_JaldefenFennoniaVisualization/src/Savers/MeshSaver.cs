using System;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Xml;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Strings;

namespace Jaldefen.Fennonia.Visualization.Savers
{
    /// <summary>
    /// Saves the mesh to the disk hard drive.
    /// The input is an instance of the FENNONIA.Visualization.Mesh, which stores the mesh points (vertices) and cells (triangles or polygons). 
    /// The  file to save can be specified either using a string projection connected to the FileName input or 
    /// using the NameOfFile property.
    /// The Save triangles toggle specifies whether to export  the triangles/polygon. 
    /// The Save vertex normals toggle specifies whether to save the point normals,
    /// the Save triangle neighbours toggle specifies whether to save the triangle neighbours. 
    /// The Save triangle normals toggle specifies whether to save the  triangle normals.
    /// The previous module in the pipeline must be able to generate the mesh data.
    /// </summary>
    [PortInfo("Input", "Jaldefen.Fennonia.Visualization.Mesh - must contains vertices, triangles or polygons (for ply format), ...")]
    public class MeshSaver : Module
    {
        /// <summary>
        /// 1 = tri
        /// 2 = stl
        /// 3 = ply
        /// </summary>
        internal byte typeOfFile;
        private string nameOfFile;
        public string NameOfFile
        {
            get { return nameOfFile; }
            set { nameOfFile = value; }
        }
        private Mesh mesh;
        
        /// <summary>
        /// array of boolean used to determine which of property (attribute) should be saved.
        /// flags[0]= Triangles
        /// flags[1]= Triangle_Normals
        /// flags[2]= Triangle_Neighbours
        /// flags[3]= Vertex_Normals
        /// </summary>
        internal bool[] flags = new bool[] { true, true, true, true };

        public bool SaveTriangles
        {
            get { return flags[0]; }
            set { flags[0] = value; }
        }
        public bool SaveTriangleNormals
        {
            get { return flags[1]; }
            set { flags[1] = value; }
        }
        public bool SaveTriangleNeighbours
        {
            get { return flags[2]; }
            set { flags[2] = value; }
        }

        public bool SaveVertexNormals
        {
            get { return flags[3]; }
            set { flags[3] = value; }
        }

        public MeshSaver()
            : base()
        {
            AddInPort("Input", typeof(Mesh));
            AddInPort("FileName", typeof(FennoniaString), false);
            AddOutPort("Output", typeof(Mesh));
        }
        public override void Execute()
        {
            mesh = (Mesh)GetInput("Input");

            // Saving happens before the output is set, so the mesh passes downstream unchanged
            // whether or not a file was written.
            SaveFile();

            SetOutput("Output", mesh);
        }
        public override ModuleSetup InvokeSetup()
        {
            return new MeshSaverSetup(this, nameOfFile);
        }
        public override void WriteConfig(XmlElement config)
        {
            XmlElement cfg = config.OwnerDocument.CreateElement("Output_file");
            cfg.SetAttribute("path", nameOfFile);
            cfg.SetAttribute("type", typeOfFile.ToString());
            config.AppendChild(cfg);

            cfg = config.OwnerDocument.CreateElement("TRI_attributes");
            cfg.SetAttribute("Triangles", flags[0].ToString());
            cfg.SetAttribute("Triangles_normals", flags[1].ToString());
            cfg.SetAttribute("Triangles_neighbors", flags[2].ToString());
            cfg.SetAttribute("Vertices_normals", flags[3].ToString());
            config.AppendChild(cfg);
        }

        public override void ReadConfig(XmlElement config)
        {
            XmlNodeList childs = config.ChildNodes;
            try
            {
                // An empty stored path is treated as no file.
                if ((nameOfFile = childs[0].Attributes["path"].Value) == "")
                {
                    nameOfFile = null;
                }
                // This value is only restored here. SaveFile recomputes it from the file extension
                // before writing.
                typeOfFile = byte.Parse(childs[0].Attributes["type"].Value);

                // The children are read by position, so the order must match WriteConfig:
                // Output_file first, TRI_attributes second. bool.Parse accepts the "True"/"False"
                // text written by bool.ToString.
                flags[0] = bool.Parse(childs[1].Attributes["Triangles"].Value);
                flags[1] = bool.Parse(childs[1].Attributes["Triangles_normals"].Value);
                flags[2] = bool.Parse(childs[1].Attributes["Triangles_neighbors"].Value);
                flags[3] = bool.Parse(childs[1].Attributes["Vertices_normals"].Value);
            }
            catch
            {
                nameOfFile = null;
                typeOfFile = 0;
                flags[0] = true;
                flags[1] = true;
                flags[2] = true;
                flags[3] = true;
            }
        }

        /// <summary>
        /// Takes a name or path and tell the type according to filename.
        /// </summary>
        /// <param name="path"></param>
        /// <returns>byte = ie 0=unknown, 1=tri, 2=stl, 3=ply</returns>
        private static byte tellFileType(string path)
        {
            // The extension check is case-sensitive, so a name such as ".TRI" maps to 0 and
            // nothing is written.
            if (path == null)
                return 0;
            if (path.EndsWith(".tri"))
                return 1;
            if (path.EndsWith(".stl"))
                return 2;
            if (path.EndsWith(".ply"))
                return 3;
            return 0;
        }
        private void SaveFile()
        {
            // The FileName port is optional. When it is linked, its value replaces NameOfFile and
            // persists in later configuration writes.
            if (GetInPort("FileName").Link != null)
            {
                FennoniaString result = (FennoniaString)GetInput("FileName");
                this.nameOfFile = result.Value;

            }
            this.typeOfFile = tellFileType(this.nameOfFile);
            switch (typeOfFile)
            {
                case 1: SaveTriFile(); break;
                case 2: SaveStlFile(); break;
                case 3: SavePlyFile(); break;
                // For an unknown or missing extension, no file is written, but Execute still
                // forwards the mesh to Output.
                default: break;
            } 
        }

        /// <summary>
        /// Saves input dataset to a file in the .TRI format.
        /// </summary>
        private void SaveTriFile()
        {
            // Only the TRI writer receives the attribute flags. STL and PLY output ignore the Save
            // toggles.
            SaverTri saver = new SaverTri(flags);
            saver.SaveFile(mesh, nameOfFile);
        }
        private void SaveStlFile()
        {
            SaverStl sim = new SaverStl();
            sim.SaveFile(mesh, nameOfFile);
        }
        private void SavePlyFile()
        {
            SaverPly spf = new SaverPly();
            spf.SaveFile(mesh, nameOfFile);
        }
    }
}
