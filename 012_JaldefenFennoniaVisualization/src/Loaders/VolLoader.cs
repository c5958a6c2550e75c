/*
 * Loads a volume from a binary .vol file and its text .vif descriptor into a RegGridND, which is
 * published on the "Out" port. Execute reloads when the input data differ or a property has set
 * paramsChanged. It takes the file name from a connected "FileName" input, otherwise from the
 * FileName property. LoadData parses the descriptor first, then hands it and a binary reader to
 * Vol, which reports progress through UpdateProgress. It then builds the grid from the
 * descriptor's resolution and the loaded values. The result is kept in grid3D and republished
 * unchanged while nothing changes.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.IO;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Strings;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization.Processing;



namespace Jaldefen.Fennonia.Visualization.Loaders
{
   /// <summary>
   /// Property-grid editor for FileName; the file dialog it opens is filtered to .vol files, with
   /// an all-files fallback.
   /// </summary>
   internal class FileNameEditorVOL : FileNameEditor
   {
      protected override void InitializeDialog(OpenFileDialog openFileDialog)
      {
         openFileDialog.Filter = "VOL files (*.vol)|*.vol|All files (*.*)|*.*";
      }
   }

   /// <summary>
   /// Module load volume data from .vol file format. 
   /// </summary>
   [ModuleInfo("Karel Dvorak, Tomas Horak",
               "Module load volume data from .vol file format.",
               IconName = "Default.ico",
               Category="Gsvd")]
   [PortInfo("Out", "RegGridND")]
   public class VolLoader : Module
   {
      #region Fields

      private string volFileName = String.Empty;
      private string vifFileName = String.Empty;
      
      /// <summary>
      /// Starts true so the first Execute loads; the property setters set it, and it is cleared
      /// only after a load succeeds.
      /// </summary>
      private bool paramsChanged = true;

      /// <summary>
      /// Name of grid attribute
      /// </summary>
      private string pointAttributName = "Values";

      /// <summary>
      /// Output GridND
      /// </summary>
      private RegGridND grid3D = null;

      #endregion

      #region Constructors
      /// <summary>
      /// Constructor for the .vol grid loader module.
      /// </summary>
      public VolLoader()
      {
         AddOutPort("Out", typeof(RegGridND));
         AddInPort("FileName", typeof(FennoniaString), false);
      }
      #endregion

      #region Methods

      public override void Execute()
      {
         // Reload when an input changed or a property set paramsChanged; otherwise the cached
         // grid3D is sent again without reading any file.
         if (!IsAllDataSame() || paramsChanged)
         {
            // A connected FileName input wins over the FileName property and overwrites
            // volFileName.
            if (GetInput("FileName") != null)
               volFileName = (string)(FennoniaString)GetInput("FileName");

            if (File.Exists(volFileName))
            {
               IsoSurfaceExtractor.GCClean();

               LoadData();

               SetOutput("Out", grid3D);
            }
            else
               throw new FileNotFoundException(string.Format("File {0} not exists. File name cannot be set to an empty string!", volFileName));
         }
         else
            SetOutput("Out", grid3D, true);
      }

      private void LoadData()
      {
         // Only the exact endings ".vol" and ".VOL" pass, so a mixed-case name such as "a.Vol"
         // ends in the format exception below.
         if (volFileName.EndsWith(".vol") || volFileName.EndsWith(".VOL"))
         {
            // The descriptor is the file of the same name with the extension ".vif".
            vifFileName = volFileName.Substring(0, volFileName.Length - 4) + ".vif";

            if (File.Exists(vifFileName))
            {

               int startTime = Environment.TickCount;

               StreamReader streamReader = new StreamReader(vifFileName, Encoding.ASCII);
               Vif vif = new Vif(streamReader.ReadToEnd(), vifFileName);


               Vol.ProgressHandler progresinfo = new Vol.ProgressHandler(UpdateProgress);

               FileStream fileStream = new FileStream(volFileName, FileMode.Open, FileAccess.Read, FileShare.None);
               BinaryReader br = new BinaryReader(fileStream);
               Vol vol = new Vol(br, vif, progresinfo);

               br.Close();
               fileStream.Close();
               streamReader.Close();

               double[] dist;
               dist = new double[3];

               double[] scaledStart = new double[] { vif.Distortion.X, vif.Distortion.Y, vif.Distortion.Z };
               // Each axis gets the descriptor's resolution minus one, so a resolution of 256 x
               // 256 x 128 gives 255, 255, 127; the start point comes from the descriptor's
               // Distortion values.
               grid3D = new RegGridND(dist, scaledStart, new int[] { (int)(vif.Resolution.X - 1), (int)(vif.Resolution.Y - 1), (int)(vif.Resolution.Z - 1) });

               grid3D.AddPointAttrs(pointAttributName, vol.Data);
               // The grid now holds the values; clearing vol.Data drops the Vol object's reference
               // to them.
               vol.Data = null;

               // Descriptor metadata and the value range found by Vol travel with the grid as user
               // tags.
               grid3D.UserTags.Add("Source", vif.Source);
               grid3D.UserTags.Add("Caption", vif.Caption);
               grid3D.UserTags.Add("Min", vol.Min);
               grid3D.UserTags.Add("Max", vol.Max);

               grid3D.UserTags.Add("Position", vif.Position);
               grid3D.UserTags.Add("Rotation", vif.Rotation);

               FileInfo fileInfo = new FileInfo(volFileName);
               System.Diagnostics.Debug.WriteLine(string.Format("File {0} loading time: {1} ms", fileInfo.Name, Environment.TickCount - startTime));

               IsoSurfaceExtractor.GCClean();

               // Cleared last, so a load that throws leaves the flag set and the next Execute
               // tries again.
               paramsChanged = false;
            }
            else
               throw new FileNotFoundException(string.Format("File \"{0}\" not found. Vif file is contain description of .vol file ", vifFileName));
         }
         else
            throw new FileNotFoundException(string.Format("Bad file \"{0}\" format, file should be .vol format.", volFileName));
      }

      /// <summary>
      /// Forwards Vol's progress callback to the module's progress reporting; the sender is
      /// ignored.
      /// </summary>
      private void UpdateProgress(object sender, double percent)
      {
         ProgressInfo(percent);
      }


      #endregion

      #region Public Properties
      /// <summary>
      /// File to load data from. Should be in the .vol format.
      /// </summary>
      [Editor(typeof(Loaders.FileNameEditorVOL), typeof(UITypeEditor))]
      [Description("File to load data from. Should be in the .vol format.")]
      public string FileName
      {
         // Any non-empty name is stored and forces a reload on the next Execute; an empty string
         // throws instead.
         set
         {
            if (value != "")
            {
               volFileName = value;
               paramsChanged = true;
            }
            else
            {
               throw new FennoniaException(this, "FileName property cannot be set to an empty string!");
            }
         }
         get
         {
            return volFileName;
         }
      }

      /// <summary>
      /// Set name of gridND point attributes. Default set to "Values"
      /// </summary>
      [Description("Set name of gridND point attributes. Default set to \"Values\"")]
      public string PointAttributeName
      {
         // Renaming forces a reload, because the name is applied only when LoadData attaches the
         // values to a new grid.
         set
         {
            if (value == String.Empty)
            {
               throw new FennoniaException(this, "Attribut property cannot be set to an empty string!");
            }
            else
            {
               pointAttributName = value;
               paramsChanged = true;
            }
         }
         get
         {
            return pointAttributName;
         }
      }
      #endregion
   }
}
