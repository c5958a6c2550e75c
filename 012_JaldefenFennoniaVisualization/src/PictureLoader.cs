//****************************************************************************
//* PictureLoader.cs
//*
//* Class is used to load pictures into RegGrid2D structure (loads JPEG, GIF and BMP)
//****************************************************************************
using System;
using System.Drawing;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization {
	/// <summary>
	/// Module for loading of 2D image from a file. Supported formats (JPEG,
	/// GIF, BMP). Image is returned as RegGrid2D.
	/// </summary>
    [PortInfo("Output", "Loaded image.")]
	[ModuleInfo("Petr Dvorak and Karel Svoboda", "Module for loading of 2D image from a file. Supported formats (JPEG, "+
        "GIF, BMP). Image is returned as RegGrid2D.", Assemblied = "2005-02-05", IconName = "PictureLoader.ico")]
	public class PictureLoader : Module {

		private bool			paramsChanged = true;
		private RegGrid2D		grid;
		private string			fileName;
        private bool            reload;

        [System.ComponentModel.Description("File to load picture from.")]
        [System.ComponentModel.Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string FileName {
			get { 
                return fileName;
			}
			set { 
				// Assigning the same name does not mark the module as changed, so the cached grid
				// is kept.
				if (fileName != value)
				{
					fileName = value;
					paramsChanged = true;
				}
			}
		}

        [System.ComponentModel.Description("Determines whether or not to reload data each time the modul is asked for result. "+
        "Set to true when the contens of the input files change, otherwise keep false.")]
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
		/// Module constructor
		/// </summary>
		public PictureLoader() {
            AddOutPort("Output", typeof(RegGrid2D));
            fileName = "";
            // Every simulation start forces a reload even if the file name is unchanged.
            SimulationStarted += new SimulationStartedEventHandler(PictureLoader_OnSimulationStartEvent);
        }

        private void PictureLoader_OnSimulationStartEvent(object source) {
            paramsChanged = true;
        }

        public override void ReadConfig(XmlElement config) {
            // The file name is stored as the element's inner text and trimmed when read back.
            FileName = config.InnerText.Trim();        
        }

        public override void WriteConfig(XmlElement config) {
            config.InnerText = FileName;
        }

		/// <summary>
		/// Function that first checks if there is a change in parameters. Then this function constructs a new grid along
		/// with new attributes and returns it on "Output" port. If there was no change in parameters, then the grid is only returned 
		/// on the output port again without recalculating.
		/// </summary>
		public override void Execute () {
            // The empty-name check runs before any cache test, so the cached grid is never
            // returned without a file name.
            if (fileName == "")
            {
                throw new FennoniaException(this, this.GetType().Name + " \"" + this.Name + "\" error: Pleas enter the name of file with data.");
            }

            // If params changed reload picture
            if (paramsChanged || reload || grid == null)
            {
                try
                {
                    // Load picture into Image type container
                    UniformDataArray2D attr;
                    using (Image image = Image.FromFile(fileName))
                    {
                        // Convert to Bitmap
                        Bitmap bmp = (Bitmap)image;

                        // Create attribute array
                        attr = new UniformDataArray2D(typeof(ColorRGBA), bmp.Height, bmp.Width);

                        // Copy picture contents to attribute array
                        for (int row = 0; row < attr.Height; row++)
                        {
                            for (int col = 0; col < attr.Width; col++)
                            {
                                // The array is indexed [row, col], while GetPixel takes (x, y), so the
                                // arguments are swapped.
                                attr[row, col] = (ColorRGBA)bmp.GetPixel(col, row);
                            }
                        }
                    }

                    // Create grid
                    grid = new RegGrid2D(attr.Height,attr.Width);

                    // Register new attribute
                    grid.AddCellAttrs("ColorRGBA", attr);

                    // Switch off paramater change flag
                    paramsChanged = false;
                    
                    // Set output
					SetOutput("Output", grid);
                }
                catch (OutOfMemoryException)
                {
                    throw new FennoniaException(this, this.GetType().Name + " \"" + this.Name + "\" error: Invalid file"+
                        " type. File must include a picture (*.bmp, *.jpg, *.gif etc.)");
                }
                catch (Exception e)
                {
                    // Any other failure is reported as a missing file, with the exception message.
                    throw new FennoniaException(this, this.GetType().Name + " \"" + this.Name + "\" error: Could not "+
                        "find file \""+e.Message+"\"");
                }

            }
            else {
				SetOutput("Output", grid, true);
            }
		}
	}
}
