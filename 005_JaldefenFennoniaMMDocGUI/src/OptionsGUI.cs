/*
 * Settings object edited through a PropertyGrid. Its attributes supply categories, descriptions,
 * defaults and folder-picker editors. The constructor copies every value out of an MMDocCore
 * Options through the validating setters, and FactoryOptions builds a new Options from the current
 * values for saving or building. It also holds the list of library paths, which the main window
 * mirrors by index in its list box.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Jaldefen.Fennonia.MMDocCore;

namespace Jaldefen.Fennonia.MMDocGUI
{
    internal class OptionsGUI
    {
        private ArrayList libraries=new ArrayList();
        private OutTypes outType=OutTypes.chm;
        private string resourceDir=string.Empty;
        private string outputDirectory=".";
        private string outputName="library-doc";
        
        private Access rights=Access.Public;
        private bool includeProtected=true;
        private string title="FENNONIA2 Module Documentation";
        private bool showWarnings=false;

        public OptionsGUI(MMDocCore.Options o)
        {
             // These assignments go through the property setters, so their checks apply here too.
             // A destination folder that no longer exists, or an empty output name, makes
             // construction throw, and the whole project open fails.
             DestinationFolder= o.DestinationFolder;
             DocumentationType=o.DocumentationType;
             OutputName=o.OutputName;
             ResourceFolder=o.ResourceFolder;
             Title = o.Title;
            VisibleRightsLevel = o.VisibleRightsLevel;
            libraries=o.Libraries;
            ShowWarnings = o.ShowWarnings;
            IncludeProtected = o.IncludeProtected;
        }

        public IEnumerator GetLibsEnumerator()
        {return libraries.GetEnumerator ();
        }
        public void AddLibrary(string name)
        {
            // ArrayList.Contains uses string equality, which is case-sensitive. The same path
            // written in different letter case counts as a new entry.
            if (!libraries.Contains(name))
                libraries.Add(name);
            else throw new MMDocGUIException ("Library is allready in list.");
        }

        public void RemoveLibrary(int index)
        {if (index>-1 && index<libraries.Count)libraries.RemoveAt(index);
        }

        [DefaultValue (OutTypes.chm)]
        [Description("Format of the generated documentation.")]
        [Category("Behavior")]
        #region DocumentationType
        public OutTypes DocumentationType
        {
            get
            {
                return outType;
            }
            set
            {
               outType=value;
            }
        }
        #endregion

        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        [Category("Paths")]
        [DefaultValue ("")]
        [Description("A folder, where images and other files are referenced in the commentaries.They will be copied to a destination folder.")]
        #region ResourceFolder
        public string ResourceFolder
        {
            get { return resourceDir; }
            set {
                    // An existing directory is stored. An empty string is accepted without error
                    // but leaves the stored value unchanged. Any other value, including null, for
                    // which Directory.Exists is false, throws.
                    if (System.IO.Directory.Exists(value))
                resourceDir=value ;
                else if (value!=String.Empty )throw new MMDocGUIException("Directory doesn't exists.");
            }
        }
        #endregion

        [Category("Paths")]
        [Description("A destination folder, where documentation will be saved. Default is mmdoc directory.")]
        [Browsable(true)]
        [DefaultValue(".")]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        #region DestinationFolder
        public string DestinationFolder
        {
            get { return outputDirectory; }
            set {
               // Only an existing directory is accepted. Empty or null values fail
               // Directory.Exists and throw. A relative value such as "." is resolved against the
               // current directory.
               if (System.IO.Directory.Exists(value))outputDirectory=value ;
               else throw new MMDocGUIException("Directory doesn't exists.");

            }
        }
        #endregion
        [Category("Behavior")] 
        [Description ("Name of output directory or filename.")]
        [DefaultValue("library-doc")]
        #region outputDirectory
        public string OutputName
        {
            get { return outputName; }
            // Null or empty names are rejected, so outputName is never empty after construction.
            set { if (value!=null && value!=String.Empty)outputName=value ; else throw new MMDocGUIException("Cannost set output name."); }
        }
        #endregion
        
        #region Privileges
        [DefaultValue(Access.Public)]
        [Category("Appearance") ]
        [Browsable(false) ]
        [Description("Level of documentated class members.")]
        public Access VisibleRightsLevel
        {
            get {return rights;}
            set {rights =value ;}
        }
        #endregion

        #region includeprotected
        [Category("Behavior")]
        [Description("If true, then protected members (methods, properties, etc.) going to be included into documentation.")]
        [DefaultValue(true)]
        public bool IncludeProtected
        {
            get { return includeProtected; }
            set { includeProtected = value; }
        }
        #endregion

        [Category("Appearance")]
        [DefaultValue("FENNONIA2 Module Documentation")]
        [Description("Caption of generated documentation.")]
        public string Title
        {
            get { return title; }
            set { title=value; }
        }
        [Description("If true, it shows warnings about missing comments and attributes.")]
        [DefaultValue(false)]
        [Category("Behavior")]
        public bool ShowWarnings
        {
            get { return showWarnings; }
            set { showWarnings=value; }
        }
        /// <summary>
        /// Each call creates a new Options. The library list is passed as this object's own list
        /// reference.
        /// </summary>
        public MMDocCore .Options FactoryOptions()
        {
            MMDocCore .Options op = new MMDocCore.Options();
            op.DestinationFolder = DestinationFolder;
            op.DocumentationType = DocumentationType;
            op.OutputName = OutputName;
            op.ResourceFolder = ResourceFolder;
            op.Title = Title;
           op.VisibleRightsLevel= VisibleRightsLevel;
           op.Libraries = libraries;
           op.IncludeProtected = IncludeProtected;
           op.ShowWarnings = ShowWarnings;
            return op;
        }
    }
}
