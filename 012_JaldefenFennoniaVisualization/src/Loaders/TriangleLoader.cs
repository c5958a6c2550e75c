/*
 * Loads a triangle mesh from a sectioned text file and publishes it on the "Output" port as a
 * TriangleMesh. Execute takes the file name from the linked FileName port or the FileName
 * property, then either rebuilds the mesh or republishes the cached one. ReadTriFile walks the
 * file section by section and hands each data line to AddPoint, AddTriangle or AddNormal. Those
 * call the split helpers and fill four lists, which Execute then turns into mesh points, cells and
 * attributes. The paramsChanged flag is shared between the property setters and Execute and
 * decides when the cache is stale.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Strings;

namespace Jaldefen.Fennonia.Visualization.Loaders
{

    /// <summary>
    /// Output: Loaded Mesh.
    /// FileName: Name of the file to load from. Not required, when no link connected, then the value of the FileName property is used.
    /// File name to load from should be in the .tri format.
    /// </summary>
    
    [PortInfo("FileName", "Name of the file to load from. Not required, when no link connected, then the value of the FileName property is used.")]
    [PortInfo("Output", "Loaded Mesh.")]
    public class TriangleLoader : Module
    {
        /// <summary>
        /// Starts true so the first Execute always reads the file; FileName and InvertNormals set
        /// it again, and only a successful load clears it.
        /// </summary>
        private bool paramsChanged = true;
        private string fileName;
        
        #region Properties
        /// <summary>
		/// File to load data from. Should be in the .tri format. The property has no effect when
		/// there's a connection at the Filename port.
		/// </summary>
		[Description("File to load data from. Should be in the .tri format. The property has no effect when there's a connection at the Filename port.")]
        [Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string FileName
        {
            get { return fileName; }
            set 
            {
                // Assigning the same name again leaves paramsChanged alone, so a linked port that
                // delivers an unchanged name each run does not force a reload.
                if (fileName != value)
                {
                    this.fileName = value;
                    this.paramsChanged = true;
                }
            }
        }

		/// <summary>
		/// Underlying values run from NONE = 0 to CMX = 4, and tellFileType returns them cast to
		/// byte.
		/// </summary>
		public enum TypeOfFile
		{
			NONE,
			TRI,
			STL,
		    PLY,
            CMX
		};
		
		/// <summary>
		/// The suffix test is case-sensitive, so "mesh.TRI" yields NONE, and a path with none of
		/// the four endings also yields NONE.
		/// </summary>
		private byte tellFileType(String path)
		{
			if (path.EndsWith(".tri"))
				return (byte)TypeOfFile.TRI;
			if (path.EndsWith(".stl"))
				return (byte)TypeOfFile.STL;
			if (path.EndsWith(".ply"))
				return (byte)TypeOfFile.PLY;
            if (path.EndsWith(".cmx"))
                return (byte)TypeOfFile.CMX;
			return (byte)TypeOfFile.NONE;
		}
		
		/// <summary>
		/// Indicates whether to load again each time the modul is executed, or not. This enables the modul to use it's cache in the period between the modul is empty, and when nothing changed on the input.
		/// Set to true when the contens of the input files changes, otherwise keep false.
		/// </summary>
		[Description("Determines whether or not to reload data each time the modul is asked for result. Set to true when the contens of the input files change, otherwise keep false.")]
		public bool Reload
		{
		    get
		    {
		        return reload;
		    }
		    set
		    {
		        // Changing Reload does not touch paramsChanged, because a true value alone already
		        // makes every Execute re-read the file.
		        this.reload = value;
		    }
        }
		
		/// <summary>
		/// Indicates whether to invert normals or not.
		/// </summary>
		[Description("Use this option if you are importing files originally made for right-handed coordinate systems.")]
		[DefaultValue(false)]
		public bool InvertNormals
		{
		    get
		    {
		        return this.invertNormals;
		    }
		    set
		    {
		        // Set even when the value is unchanged, because inverted normals are baked into
		        // the cached mesh at read time and need a fresh read.
		        this.invertNormals = value;
		        this.paramsChanged = true;
		    }
		}
		
		#endregion Properties
		
		private TriangleMesh mesh;
		private bool reload;
		private bool invertNormals;
        
		public TriangleLoader()
		{
		    this.AddOutPort("Output", typeof(TriangleMesh));
		    this.AddInPort("FileName", typeof(FennoniaString), false);
            // Starts empty so that Execute reports a missing file name until one is given through
            // the property or the port.
            fileName = "";
            this.SimulationStarted += new Jaldefen.Fennonia.Core.Module.SimulationStartedEventHandler(TriangleLoader_OnSimulationStartEvent);
		}

        void TriangleLoader_OnSimulationStartEvent(object source)
        {
            
        }

 
        #region Modul's methods
		
		public override void Execute()
		{
		    // A linked port overrides the property by writing through the FileName setter, so a
		    // new name from the port also marks the cache stale.
		    if (GetInPort("FileName").Link != null)
		    {
		        FennoniaString filename = (FennoniaString)GetInput("FileName");
		        this.FileName = filename.Value;
		    }

            if (fileName == "")
                throw new FennoniaException(this, this.GetType().Name + " \"" + this.Name + "\" error: Please enter the name of a file with data.");

            // The file is read again when a setting changed, when Reload is on, or before the
            // first successful load; otherwise the cached mesh is sent.
            if (paramsChanged || reload || mesh == null)
            {
                StreamReader sr = null;
                try
                {
                    sr = new StreamReader(fileName);
                    ArrayList pts = new ArrayList();
                    ArrayList tri = new ArrayList();
                    ArrayList ptsnorm = new ArrayList();
                    ArrayList trinorm = new ArrayList();

                    // Fills the four lists in file order. Any parse error comes back as a
                    // FennoniaException carrying the line number, and the mesh field keeps its
                    // previous value.
                    ReadTriFile(sr, pts, tri, ptsnorm, trinorm);

                    this.mesh = new TriangleMesh();
                    // Points are always assigned, even when the list is empty; cells and
                    // attributes are added only for sections that produced data.
                    mesh.Points = UniformDataArray.FromArrayList(typeof(Point3D), pts);
                    if (tri.Count != 0) this.mesh.AddCells(typeof(Triangle).Name, UniformDataArray.FromArrayList(typeof(Triangle), tri));
                    // Triangle normals are attached per cell under the Normal3D type name, so
                    // their order must match the [Triangles] section one to one.
                    if (trinorm.Count != 0) this.mesh.AddCellAttrs(typeof(Triangle).Name, typeof(Normal3D).Name, UniformDataArray.FromArrayList(typeof(Normal3D), trinorm));
                    if (ptsnorm.Count != 0) this.mesh.AddPointAttrs(typeof(Normal3D).Name, UniformDataArray.FromArrayList(typeof(Normal3D), ptsnorm));

                    // Cleared only after every list converted without error, so a failed read is
                    // retried on the next Execute.
                    paramsChanged = false;
                    SetOutput("Output", mesh, false);
                }
                catch (FileNotFoundException)
                {
                    // The two not-found cases are rewrapped with the file name; other I/O errors
                    // propagate unchanged, and the finally block still closes the reader.
                    throw new FennoniaException(this, this.GetType().Name + " \"" + this.Name + "\" error: can not find file: \"" + fileName + "\"");
                }
                catch (DirectoryNotFoundException)
                {
                    throw new FennoniaException(this, this.GetType().Name + " \"" + this.Name + "\" error: can not find directory: \"" + fileName + "\"");
                }
                finally
                {
                    if (sr != null) sr.Close();
                }
            }
            else SetOutput("Output", mesh, true);
        }

		public override ModuleSetup InvokeSetup()
		{
			return new TriangleLoaderSetup(this);
		}
		#endregion Modul's methods
        private void ReadTriFile(StreamReader sr, ArrayList pts, ArrayList trs, ArrayList ptsNorm, ArrayList trsNorm)
        {
            int current = 1; // indikuje ktery radek se zpracovava   
            // current is 1 while the first line is held; each later successful read increments it,
            // so the error message names the offending line.
            string line = sr.ReadLine();
            try
            {
                while (line != null)
                {
                    // Headers must match exactly after trimming, so "[vertices]" or "[Vertices] x"
                    // is not recognised, and any unknown line outside a section is skipped.
                    switch (line.Trim())
                    {
                        case "[Vertices]":
                            // nacitani bodu
                            line = sr.ReadLine(); current++;
                            // A section ends at end of file or at the first line containing "[",
                            // which is usually the next header.
                            while (line != null && line.IndexOf("[") == -1)
                            {
                                AddPoint(pts, line);
                                line = sr.ReadLine();
                                if (line != null) current++;
                            }
                            // The continue restarts the outer loop without reading, so the line
                            // that ended the section is itself matched as a header. Example: after
                            // the data lines of "[Vertices]", the line "[Triangles]" is switched
                            // on directly.
                            continue;
                        case "[Triangles]":
                            // nacitani trojuhelniku
                            line = sr.ReadLine(); current++;
                            while (line != null && line.IndexOf("[") == -1)
                            {
                                AddTriangle(trs, line);
                                line = sr.ReadLine();
                                if (line != null) current++;
                            }
                            continue;

                        case "[Vertices' Normals]": // obsluha normal bodu

                            line = sr.ReadLine(); current++;
                            while (line != null && line.IndexOf("[") == -1)
                            {
                                AddNormal(ptsNorm, line);
                                line = sr.ReadLine();
                                if (line != null) current++;
                            }
                            continue;

                        case "[Triangles' Normals]": // obsluha normal trojuhelniku

                            line = sr.ReadLine(); current++;
                            while (line != null && line.IndexOf("[") == -1)
                            {
                                AddNormal(trsNorm, line);
                                line = sr.ReadLine();
                                if (line != null) current++;
                            }
                            continue;
                    }
                    // Reached only for lines that are not known headers, which are dropped.
                    line = sr.ReadLine(); current++;
                }
            }
            catch (Exception)
            {
                // Every failure inside the sections, including format, overflow and token-count
                // errors from the helpers, is reported as a bad line at current.
                throw new FennoniaException(this, this.GetType().Name + " \"" + this.Name + "\" error: Invalid data format at line: " 
                        + current + " in file \"" + fileName + "\"");
            }
        }

        private void SplitAndCorrectLineDouble(String line, out double x, out double y, out double z)
        {
            x = y = z = 0;

            // rozsekani radky podle mezer
            char[] sep = { ' ', '\t' };
            // Runs of spaces and tabs count as one separator. Example: "  1.5\t-2  3 " gives the
            // tokens "1.5", "-2" and "3".
            string[] splt = line.Trim().Split(sep, StringSplitOptions.RemoveEmptyEntries);

            // Exactly three numbers are required; "1 2" or "1 2 3 4" throws, and ReadTriFile
            // rewraps the error with the line number.
            if (splt.Length != 3)
                throw new FennoniaException(this, "Invalind number of elements ...");

            x = Double.Parse(splt[0], Globals.nfi);
            y = Double.Parse(splt[1], Globals.nfi);
            z = Double.Parse(splt[2], Globals.nfi);
        }

        private void SplitAndCorrectLineInt32(String line, out int x, out int y, out int z)
        {
            x = y = z = 0;

            // rozsekani radky podle mezer

            string[] splt = line.Trim().Split(new Char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

            if (splt.Length != 3)
                throw new FennoniaException(this, "Invalind number of elements ...");

            // Triangle corner indices are taken as written and not checked against the number of
            // points read.
            x = int.Parse(splt[0], Globals.nfi);
            y = int.Parse(splt[1], Globals.nfi);
            z = int.Parse(splt[2], Globals.nfi);
        }

        private void AddPoint(ArrayList triangles, String line)
        {
            // Only a truly empty line is skipped; a line of blanks reaches the splitter, gives
            // zero tokens and fails the count check.
            if (line == "")
                return;
            double x, y, z;
            SplitAndCorrectLineDouble(line, out x, out y, out z);
            triangles.Add(new Point3D(x, y, z));
        }

        private void AddTriangle(ArrayList triangles, String line)
        {
            if (line == "")
                return;
            int x, y, z;
            SplitAndCorrectLineInt32(line, out x, out y, out z);
            triangles.Add(new Triangle(x, y, z));
        }

        private void AddNormal(ArrayList normals, String line)
        {
            if (line == "")
                return;
            double x, y, z;
            SplitAndCorrectLineDouble(line, out x, out y, out z);

            // Negates every component, so (0, 0, 1) is stored as (0, 0, -1); the sign is fixed at
            // load time.
            if (this.invertNormals == true)
                normals.Add(new Normal3D(-x, -y, -z));
            else
                normals.Add(new Normal3D(x, y, z));
        }
	}
}
