/*
 * Selects one file from a directory by the FileNumber input and outputs its full path and its bare
 * name. The sorted file list is cached in _files and reread only when Reload is set, a user
 * setting changed, or no list exists yet; a new FileNumber alone just indexes the cache. With
 * nothing changed, the previous outputs are re-sent flagged as unchanged.
 */
using System;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Core;


namespace Jaldefen.Fennonia.Strings
{
    class DirectoryLister : Module
    {

        [System.Runtime.InteropServices.DllImport("shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string psz1, string psz2);
        /// <summary>
        /// Orders names the way the shell's logical comparison does, treating digit runs as
        /// numbers, so "file2" sorts before "file10" where an ordinal comparison would put it
        /// after.
        /// </summary>
        private static int NaturalStringCompare(string x, string y)
        {
            return StrCmpLogicalW(x, y);
        }

        private string[] _files=null;
        #region Dir_name

        private string _dirName = ".";

        [System.ComponentModel.Editor(typeof(System.Windows.Forms.Design.FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string DirName
        {
            get
            {
                return _dirName;
            }
            set
            {
                _dirName = value;
            }
        }
        #endregion

        #region reload
        private bool _reload = false;
        /// <summary>
        /// While true, each Execute rescans the directory, and nothing in this class resets it.
        /// </summary>
        public bool Reload
        {
            get
            {
                return _reload;
            }
            set
            {
                _reload = value;
            }
        }
        #endregion

        private FennoniaString _res;
        private FennoniaString _resWithout;
        private Integer _count;
        
        public DirectoryLister()
        {
            AddInPort("FileNumber", typeof(Integer));
            AddOutPort("FileNameWithPath", typeof(FennoniaString));
            AddOutPort("FileName", typeof(FennoniaString));
        }
        
        
        public override void Execute()
        {
            if (_reload || !IsAllUserSettingsSame() || !IsAllDataSame())
            {
                if (_reload || !IsAllUserSettingsSame() || _files == null)
                {
                    // GetFullPath resolves the default "." against the current working directory,
                    // and GetFiles returns only files directly in that folder, not subdirectories.
                    _files = System.IO.Directory.GetFiles(System.IO.Path.GetFullPath(_dirName));
                    _count = (Integer)_files.Length;
                    // All paths share one directory prefix, so sorting full paths orders them by
                    // file name, and FileNumber 0 picks the first name in natural order.
                    Array.Sort(_files, NaturalStringCompare);
                }
                int fNum = (int)(Integer)GetInput("FileNumber");
                
                if (fNum >= _files.Length)
                {
                    throw new FennoniaException(this, "The directory contains less than "+fNum+"files.");
                }
                _res = (FennoniaString)_files[fNum];
                    
                // Takes the file name after the directory. For "C:\dir\a.txt" this gives "a.txt".
                _resWithout = (FennoniaString)System.IO.Path.GetFileName(_files[fNum]);
                                
                SetOutput("FileName", _resWithout, false);
                SetOutput("FileNameWithPath", _res, false);
                WriteLog("Directory", _dirName);
                WriteLog("File Name With Path", _res.Value);
                WriteLog("File Name", _resWithout.Value);
            }
            else
            {
                SetOutput("FileName", _resWithout, true);
                SetOutput("FileNameWithPath", _res, true);
            }
        }

    }

}
