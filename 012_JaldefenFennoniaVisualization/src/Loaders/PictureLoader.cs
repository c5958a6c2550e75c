using System;
using Jaldefen.Fennonia.Core;
using System.Xml;
using Jaldefen.Fennonia.Elementals;

using System.Drawing;

namespace Jaldefen.Fennonia.Visualization.Loaders
{
	/// <summary>
	/// Module for loading pictures into a regular grid.
	/// </summary>
	[PortInfo("Output", "Loaded image.")]
	public class PictureLoader : Module
	{
		#region constructors
		/// <summary>
		/// Creates an instance of PictureLoader, which loads pictures (bmp, gif, etc.)
		/// </summary>
        public PictureLoader() : base()
        {
            // Declares the output port type that SetOutput in Execute delivers on.
            AddOutPort("Output", typeof(RegGrid2D));
			fileName = "";
            SimulationStarted += new SimulationStartedEventHandler(this.PictureLoader_OnSimulationStartEvent);
        }

        /// <summary>
        /// Starts as true so that the first Execute always loads the file. Starting a simulation
        /// sets it to true again, which forces a fresh load.
        /// </summary>
        bool paramsChanged = true;

        private void PictureLoader_OnSimulationStartEvent(object source)
        {
            paramsChanged = true;
        }

		#endregion
        #region methods
        RegGrid2D grid;

        /// <summary>
        /// Loads configuration from an XML element.
        /// </summary>
        public override void ReadConfig(XmlElement config)
        {
			FileName = config.InnerText.Trim();
		}

        /// <summary>
        /// Writes configuration into an XML element.
        /// </summary>
        public override void WriteConfig(XmlElement config)
        {
            config.InnerText = FileName;
        }

        /// <summary>
        /// Executes the loading process.
        /// </summary>
        public override void Execute()
        {
            // Only an empty name is rejected here. A name for a missing file fails later, inside
            // the try block.
            if (fileName == "")
                throw new FennoniaException(this, this.GetType().Name + " \"" + Name + "\" error: Pleas enter the name of file with data.");
            
			// Loads again when the name changed, when a new simulation started, when Reload is
			// set, or when nothing has been loaded yet. Otherwise the cached grid is sent again.
			if (paramsChanged || reload || grid == null)
			{
				try
				{
					// Bitmap.FromFile throws OutOfMemoryException for files that are not valid
					// images, which is why that case is reported as a wrong file type.
					UniformDataArray2D myPixels;
					using (Bitmap myBitmap = (Bitmap)Bitmap.FromFile(fileName))
					{
					
					// Rows come first and columns second, so the array cell [i, j] reads pixel (x
					// = j, y = i). For example, a 640x480 image becomes 480 rows by 640 columns.
					myPixels = new UniformDataArray2D(typeof(ColorRGBA), myBitmap.Height, myBitmap.Width);
					
					for (int i = 0; i < myPixels.Height; i++)
						for (int j = 0; j < myPixels.Width; j++)
							myPixels[i, j] = (ColorRGBA)(myBitmap.GetPixel(j, i));
					}
						
					grid = new RegGrid2D(myPixels.Height, myPixels.Width);
					grid.AddCellAttrs(typeof(ColorRGBA).Name, myPixels);
					
					// The flag is cleared only after a successful load, so a failed load is
					// retried on the next Execute.
					paramsChanged = false;
                    
                    SetOutput("Output", grid);
				}
				catch (System.OutOfMemoryException)
				{
					throw new FennoniaException(this, this.GetType().Name + " \"" + Name + "\" error: Invalid file type. File must include a picture (*.bmp, *.jpg, *.gif etc.)");
				}
				catch (Exception e)
				{
					// Every other failure is reported as a missing file, and only the exception
					// message is shown.
					throw new FennoniaException(this, this.GetType().Name + " \"" + Name + "\" error: Could not find file \"" + e.Message + "\"");
				}
			}
			else
			{
				SetOutput("Output", grid, true);
			}
        }


        #endregion
        #region properties
        /// <summary>
        /// Flag asking if to reload data each time the modul is asked for result. Set to true when the contens of the input files change, otherwise keep false.
        /// </summary>
        [System.ComponentModel.Description("Determines whether or not to reload data each time the modul is asked for result. Set to true when the contens of the input files change, otherwise keep false.")]
        public bool Reload
		{
			get
			{
				return reload;
			}
			set
			{
				reload = value;
			}
		}

        /// <summary>
        /// Name of file to load.
        /// </summary>
        [System.ComponentModel.Description("File to load picture from.")]
        [System.ComponentModel.Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                // Setting the same name again keeps the cached grid. Only a real change forces a
                // reload.
                if (fileName != value)
                {
                    fileName = value;
                    paramsChanged = true;
                }
            }
        }
        string fileName;
		bool reload;


        #endregion
    }
}
