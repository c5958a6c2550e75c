using System.Xml;

namespace Jaldefen.Fennonia.Core {
	/// <summary>
	///  Configuration file handler, which sets paths to FENNONIA library.
	/// </summary>
	/// <remarks>
	///  <code>Example of use:
	///  <code>ConfigWrap cOld = System.Configuration.ConfigurationManager.GetSection("core/lib-paths");</code>
	/// 
	/// <code>CoreConfig c = System.Configuration.ConfigurationManager.GetSection("core");
	/// string[] paths = c.LibPaths;</code>
	/// </code>
	/// </remarks>
	public class CoreConfig : AbstractConfig {

		public const string LIBPATHS = "lib-paths";
		
		private string[] defPaths;

		protected override void Init() {			
			// Relative paths, so they resolve against the current working directory.
			defPaths = new string[] {".\\", ".\\libs", ".\\groups"};
		}

		#region Getters
		public bool UseTrace {
            // Reading the property also overwrites Globals.useTrace with the stored value,
            // defaulting to false when the setting is absent.
            get { return Globals.useTrace = base.GetAppSettingsBoolValue("use-trace", false); }
			set { 
                SetItems("use-trace", new string[] { value.ToString() });
                Globals.useTrace = value;
            }
		}
		#endregion
		#region Overrides

        /// <summary>
        /// Reads config-data and performs other neccessary initializations.
        /// Actually it is responsible for setting path to module library.
        /// </summary>
		protected override void Load() {

            base.Load();

            string[] paths = base.GetItemsOfConfigFileOfCallingAssembly(CoreConfig.LIBPATHS);
			// On first run the defaults are written into the config so later reads find the item.
			if(paths == null) {
                // create default config item because item doesn't exist in the config file and store it
                base.SetItems(CoreConfig.LIBPATHS, defPaths);
                Globals.SetLibPaths = defPaths;
			} else {
                Globals.SetLibPaths = paths;
			}

            // Reading UseTrace here refreshes the global trace flag along with the library paths.
            Globals.useTrace = UseTrace;
		}

		protected override XmlNode MakeXmlSchema() {

            XmlDocument doc = new XmlDataDocument();            
                doc.LoadXml(
                      "<configSections>" +
                      "<section name=\"" + LIBPATHS + "\" type=\"Jaldefen.Fennonia.Core.ListOfUniqueItemsHandler, FennoniaCore\" />" +
                      "</configSections>"
                        );
            
            return doc.DocumentElement;
		}
        

		#endregion

		#region Getters & Setters
        public string[] LibPaths
        {
            get
            {
                // Every read goes back to the config file and resets Globals, so the returned
                // array mirrors the file rather than a cached copy.
                string[] paths = base.GetItemsOfConfigFileOfCallingAssembly(CoreConfig.LIBPATHS);
                if (paths == null)
                {
                    // no items found in config file, creates default
                    base.SetItems(CoreConfig.LIBPATHS, defPaths);
                    Globals.SetLibPaths = defPaths;
                }
                else
                {
                    Globals.SetLibPaths = paths;
                }

                // Returns the global copy, which may differ from the raw paths if Globals
                // transforms them.
                return Globals.LibPaths;
            }
            set
            {
                // Persists the value first, then updates Globals, keeping the file and the runtime
                // paths in step.
                base.SetItems(CoreConfig.LIBPATHS, value);
                Globals.SetLibPaths = value;
            }
        }
		#endregion
	}
}
