/*
 * Main window of the documentation tool. A list box of library files and a PropertyGrid both
 * reflect one OptionsGUI object, which is replaced wholesale when a project file is opened or New
 * is chosen. Saving converts that object back to an MMDocCore Options and writes it. Building runs
 * on a worker thread, and all Console output, from any thread, is redirected into a ProcessForm
 * whose visibility is kept in step with the checked state of the "Building info" menu item.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Jaldefen.Fennonia.MMDocCore;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms.Design;



namespace Jaldefen.Fennonia.MMDocGUI
{
	/// <summary>
	/// Summary description for MainForm.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		
		private const string PROJECT_FILTER="mmdoc project files (*.mmdoc)|*.mmdoc|All files (*.*)|*.*";
		private const string DLL_FILTER="FENNONIA2 libraries (*.dll)|*.dll|All files (*.*)|*.*";
        private System.Windows.Forms.PropertyGrid pg;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button butRemove;
		private System.Windows.Forms.Button butAdd;
		private System.Windows.Forms.ListBox cmbLibraries;
		private System.Windows.Forms.MainMenu mainMenu1;
		/// <summary>
		/// Current settings and the full library paths. The list box must stay index-aligned with
		/// this list, because Remove passes list-box indices straight to RemoveLibrary.
		/// </summary>
		private OptionsGUI ogui=new OptionsGUI(new Options());
		private System.Windows.Forms.MenuItem mnuOpen;
		private System.Windows.Forms.MenuItem mnuSave;
		private System.Windows.Forms.MenuItem mnuExit;
		private System.Windows.Forms.MenuItem mnuBuild;
		private System.Windows.Forms.MenuItem mnuAbout;
		private System.Windows.Forms.MenuItem mnuSaveAs;
		private System.Windows.Forms.MenuItem mnuBI;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The constructor combines this relative name with the startup folder, so the first Save
		/// as starts from the startup folder's default.mmdoc.
		/// </summary>
		private string projectFile="default.mmdoc";
		/// <summary>
		/// Last folder used in a dialog. Each open, add or save updates it, and each file dialog
		/// starts from it.
		/// </summary>
		string currentDir=Application.StartupPath ;	
		private System.Windows.Forms.OpenFileDialog openFileDialog =new OpenFileDialog ();
		private System.Windows.Forms.SaveFileDialog saveFileDialog=new SaveFileDialog ();
		private System.Windows.Forms.MenuItem mnuOnline;
		private System.Windows.Forms.MenuItem mnuNew;
		private System.Windows.Forms.Button butBuild;
		private System.Windows.Forms.MenuItem mnuFile;
		private System.Windows.Forms.MenuItem mnuSpace3;
		private System.Windows.Forms.MenuItem mnuDocumentation;
		private System.Windows.Forms.MenuItem mnuSpace2;
		private System.Windows.Forms.MenuItem mnuHelp;
		private System.Windows.Forms.MenuItem mnuSpace1;
		private ProcessForm processForm=new ProcessForm();
		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			pg.SelectedObject=ogui;
            projectFile=Path.Combine (currentDir,projectFile);
            this.Text="MMDoc - "+Path.GetFileName(projectFile);
           // Showing and at once hiding the form creates its window handle while keeping it out of
           // sight. Marshalling calls such as BeginInvoke need that handle before the first text
           // arrives.
           processForm.Show();
           processForm.Hide();
            cmbLibraries.SelectionMode=SelectionMode.MultiExtended;
            
            // From here on, every Console.Write in the process, including those on the build
            // thread, goes to the process form.
            Console.SetOut(processForm.Output);
            // When the user closes the process form, the toggle runs so the menu check no longer
            // shows it as visible.
            processForm.WindowClosed+=new NoPara (ViewBuildingInfo);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.pg = new System.Windows.Forms.PropertyGrid();
            this.panel1 = new System.Windows.Forms.Panel();
            this.butBuild = new System.Windows.Forms.Button();
            this.butRemove = new System.Windows.Forms.Button();
            this.butAdd = new System.Windows.Forms.Button();
            this.cmbLibraries = new System.Windows.Forms.ListBox();
            this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
            this.mnuFile = new System.Windows.Forms.MenuItem();
            this.mnuNew = new System.Windows.Forms.MenuItem();
            this.mnuOpen = new System.Windows.Forms.MenuItem();
            this.mnuSave = new System.Windows.Forms.MenuItem();
            this.mnuSaveAs = new System.Windows.Forms.MenuItem();
            this.mnuSpace3 = new System.Windows.Forms.MenuItem();
            this.mnuExit = new System.Windows.Forms.MenuItem();
            this.mnuDocumentation = new System.Windows.Forms.MenuItem();
            this.mnuBuild = new System.Windows.Forms.MenuItem();
            this.mnuSpace2 = new System.Windows.Forms.MenuItem();
            this.mnuBI = new System.Windows.Forms.MenuItem();
            this.mnuHelp = new System.Windows.Forms.MenuItem();
            this.mnuAbout = new System.Windows.Forms.MenuItem();
            this.mnuSpace1 = new System.Windows.Forms.MenuItem();
            this.mnuOnline = new System.Windows.Forms.MenuItem();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pg
            // 
            this.pg.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pg.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.pg.Location = new System.Drawing.Point(0, 104);
            this.pg.Name = "pg";
            this.pg.Size = new System.Drawing.Size(298, 319);
            this.pg.TabIndex = 4;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.butBuild);
            this.panel1.Controls.Add(this.butRemove);
            this.panel1.Controls.Add(this.butAdd);
            this.panel1.Controls.Add(this.cmbLibraries);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(296, 104);
            this.panel1.TabIndex = 1;
            // 
            // butBuild
            // 
            this.butBuild.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.butBuild.Location = new System.Drawing.Point(216, 72);
            this.butBuild.Name = "butBuild";
            this.butBuild.Size = new System.Drawing.Size(75, 23);
            this.butBuild.TabIndex = 3;
            this.butBuild.Text = "&Build";
            this.butBuild.Click += new System.EventHandler(this.butBuild_Click);
            // 
            // butRemove
            // 
            this.butRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.butRemove.Location = new System.Drawing.Point(216, 32);
            this.butRemove.Name = "butRemove";
            this.butRemove.Size = new System.Drawing.Size(75, 23);
            this.butRemove.TabIndex = 2;
            this.butRemove.Text = "&Remove";
            this.butRemove.Click += new System.EventHandler(this.butRemove_Click);
            // 
            // butAdd
            // 
            this.butAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.butAdd.Location = new System.Drawing.Point(216, 0);
            this.butAdd.Name = "butAdd";
            this.butAdd.Size = new System.Drawing.Size(75, 23);
            this.butAdd.TabIndex = 1;
            this.butAdd.Text = "&Add...";
            this.butAdd.Click += new System.EventHandler(this.butAdd_Click);
            // 
            // cmbLibraries
            // 
            this.cmbLibraries.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbLibraries.Location = new System.Drawing.Point(0, 0);
            this.cmbLibraries.Name = "cmbLibraries";
            this.cmbLibraries.Size = new System.Drawing.Size(208, 108);
            this.cmbLibraries.TabIndex = 0;
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuFile,
            this.mnuDocumentation,
            this.mnuHelp});
            // 
            // mnuFile
            // 
            this.mnuFile.Index = 0;
            this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuNew,
            this.mnuOpen,
            this.mnuSave,
            this.mnuSaveAs,
            this.mnuSpace3,
            this.mnuExit});
            this.mnuFile.Text = "&File";
            // 
            // mnuNew
            // 
            this.mnuNew.Index = 0;
            this.mnuNew.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
            this.mnuNew.Text = "&New";
            this.mnuNew.Click += new System.EventHandler(this.mnuNew_Click);
            // 
            // mnuOpen
            // 
            this.mnuOpen.Index = 1;
            this.mnuOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.mnuOpen.Text = "&Open";
            this.mnuOpen.Click += new System.EventHandler(this.mnuOpen_Click);
            // 
            // mnuSave
            // 
            this.mnuSave.Enabled = false;
            this.mnuSave.Index = 2;
            this.mnuSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.mnuSave.Text = "&Save";
            this.mnuSave.Click += new System.EventHandler(this.mnuSave_Click);
            // 
            // mnuSaveAs
            // 
            this.mnuSaveAs.Index = 3;
            this.mnuSaveAs.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
            this.mnuSaveAs.Text = "Save &as...";
            this.mnuSaveAs.Click += new System.EventHandler(this.mnuSaveAs_Click);
            // 
            // mnuSpace3
            // 
            this.mnuSpace3.Index = 4;
            this.mnuSpace3.Text = "-";
            // 
            // mnuExit
            // 
            this.mnuExit.Index = 5;
            this.mnuExit.Shortcut = System.Windows.Forms.Shortcut.AltF4;
            this.mnuExit.Text = "&Exit";
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // mnuDocumentation
            // 
            this.mnuDocumentation.Index = 1;
            this.mnuDocumentation.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuBuild,
            this.mnuSpace2,
            this.mnuBI});
            this.mnuDocumentation.Text = "&Documentation";
            // 
            // mnuBuild
            // 
            this.mnuBuild.Index = 0;
            this.mnuBuild.Shortcut = System.Windows.Forms.Shortcut.F5;
            this.mnuBuild.Text = "&Build";
            this.mnuBuild.Click += new System.EventHandler(this.mnuBuild_Click);
            // 
            // mnuSpace2
            // 
            this.mnuSpace2.Index = 1;
            this.mnuSpace2.Text = "-";
            // 
            // mnuBI
            // 
            this.mnuBI.Index = 2;
            this.mnuBI.Shortcut = System.Windows.Forms.Shortcut.F12;
            this.mnuBI.Text = "Building info...";
            this.mnuBI.Click += new System.EventHandler(this.mnuBI_Click);
            // 
            // mnuHelp
            // 
            this.mnuHelp.Index = 2;
            this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuAbout,
            this.mnuSpace1,
            this.mnuOnline});
            this.mnuHelp.Text = "&Help";
            // 
            // mnuAbout
            // 
            this.mnuAbout.Index = 0;
            this.mnuAbout.Text = "About...";
            this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
            // 
            // mnuSpace1
            // 
            this.mnuSpace1.Index = 1;
            this.mnuSpace1.Text = "-";
            // 
            // mnuOnline
            // 
            this.mnuOnline.Index = 2;
            this.mnuOnline.Text = "FENNONIA2 Online";
            this.mnuOnline.Click += new System.EventHandler(this.mnuOnline_Click);
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(298, 423);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pg);
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.MinimumSize = new System.Drawing.Size(306, 450);
            this.Name = "MainForm";
            this.Text = "MMDoc";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new MainForm());
		}

		private void butAdd_Click(object sender, System.EventArgs e)
		{try
		 {
             
             openFileDialog.InitialDirectory=currentDir ;
             openFileDialog .Filter=DLL_FILTER;
             openFileDialog.Multiselect =true;
             if (openFileDialog.ShowDialog()==DialogResult.OK)
             {
                 currentDir=Path.GetDirectoryName(openFileDialog .FileName);
               foreach( string path in openFileDialog.FileNames)
               {
                   // Only a DLL with a same-named XML file beside it is accepted. For example,
                   // C:\libs\Mod.dll needs C:\libs\Mod.xml. Files without one get a warning each
                   // and are skipped.
                   string documentation=Path.ChangeExtension(path,"xml");
                   if (File.Exists (documentation))
                   {  ogui.AddLibrary (path);
                       // The list box shows only the file name, while the settings object keeps
                       // the full path.
                       cmbLibraries.Items.Add(Path.GetFileName (path));
                   }else MMDocGUIException.Show("Xml file doesn't exists.");
               }
             }}
         catch(Exception ex){MMDocGUIException.Show(ex);}
		}

		private void butRemove_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (cmbLibraries.SelectedIndices.Count>0)
				{int[] indices=new int [cmbLibraries.SelectedIndices.Count];
					// The indices are copied first because removing items changes SelectedIndices
					// while the loop runs.
					cmbLibraries.SelectedIndices.CopyTo(indices,0);
					// Removing from the highest index down keeps the lower indices valid. With
					// items 1 and 3 selected, 3 goes first and then 1. Removing 1 first would
					// shift the old item 3 to index 2.
					for (int i=indices.Length-1;i>-1;i--)
					{
						ogui.RemoveLibrary(indices[i]);
						cmbLibraries.Items.RemoveAt(indices[i]);
					}
				}else throw new MMDocGUIException("First, select the library in the list.");
			}
			catch(Exception ex){MMDocGUIException .Show (ex);}
		}

		private void mnuOpen_Click(object sender, System.EventArgs e)
		{try
		 {
             openFileDialog .InitialDirectory =currentDir ;
             openFileDialog.Filter =PROJECT_FILTER ;
             openFileDialog .Multiselect =false;
             if (openFileDialog.ShowDialog()==DialogResult .OK )
             {projectFile= openFileDialog.FileName  ;
                 currentDir=Path .GetDirectoryName(projectFile);
                
                 Options op=Options.Read (projectFile);
                 // The loaded settings replace the old object entirely, so the grid is rebound and
                 // the list box is rebuilt from the loaded library list.
                 ogui=new OptionsGUI (op);
                 pg.SelectedObject=ogui;
                 pg.Update();
                LoadLibraries (ogui.GetLibsEnumerator ());
                 this.Text="MMDoc - "+Path.GetFileName(projectFile);
                 // Save becomes available only once projectFile names a file that was opened or
                 // saved as. New disables it again.
                 mnuSave.Enabled =true;
             }
		 }catch(Exception ex){MMDocGUIException .Show (ex);}
		}

		private void mnuSave_Click(object sender, System.EventArgs e)
		{try
		 {
             // A fresh Options snapshot of the current grid settings is built and written over the
             // project file.
             ogui.FactoryOptions().Write(projectFile);
		 }catch(Exception ex){MMDocGUIException.Show (ex);}
		}

		private void mnuSaveAs_Click(object sender, System.EventArgs e)
		{try
		 {
             saveFileDialog.InitialDirectory=currentDir ;
             // The dialog is preset with the current project path, which after the constructor is
             // a full path under the startup folder.
             saveFileDialog .FileName =projectFile;
             saveFileDialog.Filter=PROJECT_FILTER;
             if (saveFileDialog.ShowDialog()==DialogResult.OK )
             {
                 projectFile =saveFileDialog.FileName  ;
                 currentDir=Path .GetDirectoryName(projectFile);
				
                 ogui.FactoryOptions ().Write (projectFile);
                 this.Text="MMDoc - "+Path.GetFileName(projectFile);
                 mnuSave.Enabled =true;
               }
		 }catch(Exception ex){MMDocGUIException.Show (ex);}
		}

        
		private void mnuBuild_Click(object sender, System.EventArgs e)
		{try
		{
            // The process form is cleared and shown, and its menu item checked, before the worker
            // starts. This keeps the check and the form's visibility in agreement.
            processForm .Output.Clear ();
            mnuBI.Checked=true;
            processForm.Show ();
            Console.WriteLine("Generating of documentation...");
            // Build runs on a separate thread so the UI keeps responding. Its progress reaches the
            // user only through Console output.
            Thread th=new Thread (new ThreadStart (Build));
            th.Start ();
			}catch(Exception ex){MMDocGUIException.Show (ex);}
		}

		private void mnuBI_Click(object sender, System.EventArgs e)
		{try
		 {ViewBuildingInfo();
		
		 }catch(Exception ex){MMDocGUIException .Show (ex);}
		}

		private void mnuExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void mnuAbout_Click(object sender, System.EventArgs e)
		{
			AboutForm a=new AboutForm ();
			a.ShowDialog (this);
		}

		private void mnuOnline_Click(object sender, System.EventArgs e)
		{
			System.Diagnostics.Process.Start("http://project-site.example/research/fennonia2/");
		}

		private void mnuNew_Click(object sender, System.EventArgs e)
		{
			// Settings and the list box go back to defaults. projectFile and the window caption
			// keep their previous values.
			ogui=new OptionsGUI (new Options());
			pg.SelectedObject=ogui;
			cmbLibraries.Items.Clear();
			mnuSave.Enabled=false;
		}
        
		private void butBuild_Click(object sender, System.EventArgs e)
		{
			mnuBuild_Click(sender,e);
		}
        /// <summary>
        /// Each enumerated item is cast to string, so the enumerator must yield path strings. Only
        /// their file names are displayed.
        /// </summary>
        private  void LoadLibraries(IEnumerator e)
         {cmbLibraries.Items.Clear();
             while (e.MoveNext())
                 cmbLibraries.Items.Add(Path.GetFileName ((string)e.Current));
         }

        /// <summary>
        /// Runs mmdoc.exe from the startup folder with the given arguments, with no window and with
        /// standard output redirected. Each output line is echoed to Console as it is read.
        /// Failures are printed to Console instead of being thrown to the caller.
        /// </summary>
        void RunCompilation(string processArgs)
        {Process pr =new Process();
             try
		     {
		    	ProcessStartInfo psi=new ProcessStartInfo ("mmdoc.exe") ;
				psi.Arguments=" "+processArgs;
				psi.CreateNoWindow =true;
				psi.ErrorDialog =true;
				psi.RedirectStandardOutput =true;
				psi.UseShellExecute =false;
				psi.WindowStyle =ProcessWindowStyle.Hidden ;
				psi.CreateNoWindow=true;
				psi.WorkingDirectory =Application .StartupPath ;
		    	pr.StartInfo=psi;
				
		    	pr.Start();
				
				
				string output;
				// ReadLine returns null only when the child closes its output, so this loop ends
				// at process exit or when the stream closes.
				while((output=pr.StandardOutput .ReadLine ())!=null)
				{
					Console.WriteLine (output);
					
				}
				// The wait is 300000 ms, which is five minutes. If it times out, the exception
				// goes to the catch below and is printed.
				if (!pr.WaitForExit(300000)) throw new MMDocGUIException( "Process was killed.");
                output=pr.StandardOutput .ReadToEnd ();
                Console.Write (output);
				// A non-zero exit code is reported the same way as the timeout, through the catch.
				if (pr.ExitCode!=0) throw new MMDocGUIException ("mmdoc.exe ends with fault.");
				}
                catch(Exception ex){Console.WriteLine(ex.Message+ex.StackTrace);return ;}
             finally{if (pr!=null)pr.Close();}
		}//RunComp

        /// <summary>
        /// Flips the menu check and shows or hides the form to match. It serves both the menu item
        /// and the form's closed event. Closing the form while the item is checked therefore
        /// unchecks it and hides the form.
        /// </summary>
        private void ViewBuildingInfo()
        {
            mnuBI.Checked=!mnuBI.Checked ;
          
            if (mnuBI.Checked ) processForm .Show ();
            else processForm.Hide() ;
        }

        /// <summary>
        /// Worker-thread body. It builds from a fresh Options snapshot, and any exception is
        /// written to Console because no UI handler is on this thread's stack.
        /// </summary>
        private void Build()
        {try
         {
             LibrariesDoc cl=new LibrariesDoc(ogui.FactoryOptions ());
             cl.Build ();
 
         }catch(Exception ex){Console.WriteLine("Generating wasn't successful: "+ex.Message );}
        }//Build
    }//class
}
