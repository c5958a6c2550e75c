/*
 * Hosts the open maps as MDI children and routes every menu, toolbar and status-strip command to
 * the active map. The constructor reads the config, builds the controls and tool windows, and
 * sends Console and Trace output to the consoles before the module libraries load. OnLoad then
 * places the tool windows and opens the maps. ShowMap subscribes to each map's state, step and
 * progress events, which may arrive from the run thread, and marshals them onto the window thread
 * with BeginInvoke. Maps call back through the internal members to enable items, cancel closing,
 * ask about missing modules, show errors and read the option flags.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Fennonia.Tests")]

namespace Jaldefen.Fennonia.MapEditor
{
	/// <summary>
	/// Main window of the editor: an MDI container of the maps (GMap) with the menus, the toolbar, the
	/// status strip and the tool windows (module view, output and debug consoles, experiment log, memory view).
	/// </summary>
	public class MapEditor : Form
	{
		/// <summary>
		/// Same signature as ErrorDialog, so that method can Invoke itself on the owner's thread.
		/// </summary>
		private delegate DialogResult ErrorDialogCallBack(IWin32Window owner, Exception e, ExceptionState s);

		/// <summary>
		/// Milliseconds a run gets to stop by itself before it is aborted.
		/// </summary>
		private const int STOP_TIMEOUT_MS = 2000;

		private MEConfig meConfig;
		private ModuleView moduleView;
		private TextConsole output;
		private TextConsole debug;
		private ExperimentLogView experimentLogView;
		private MemoryView memoryView;
		/// <summary>
		/// Kept until OnLoad, where these files are opened after the ones from the last session.
		/// </summary>
		private string[] args;
		/// <summary>
		/// Filled by Cut or Copy; clipboardFull turns true then and gates Paste, since the
		/// clipboard is null until the first copy.
		/// </summary>
		private MapCopy clipboard;
		private bool clipboardFull = false;

		/// <summary>
		/// Field initializers run before the constructor body, so these values are already set when
		/// InitializeComponent copies them into the checked state of the menu items.
		/// </summary>
		private bool snapToGrid = true;
		private bool alignToNeighbour = false;
		private bool alignToNearPoint = false;
		private bool moveAdjancetControlPoints = true;
		private bool showStatusChange = true;
		private bool autoExperimentIncrement = true;
		private bool lineAntialiasing = true;
		/// <summary>
		/// Reset at the start of OnClosing and set through CancelClosing or the CancelClose
		/// property when a map refuses to close.
		/// </summary>
		private bool cancelClose = false;
		/// <summary>
		/// Guarded by lock(this); true while an UpdateRunInfo call is queued and has not yet
		/// started.
		/// </summary>
		private bool runInfoPosted = false;

		private MenuStripEx menuStrip;
		private ToolStripMenuItem menuFile;
		private ToolStripMenuItem itemNew;
		private ToolStripMenuItem itemOpen;
		private ToolStripMenuItem itemSave;
		private ToolStripMenuItem itemSaveAs;
		private ToolStripMenuItem itemClose;
		private ToolStripMenuItem itemRecent;
		private ToolStripMenuItem itemExit;
		private ToolStripMenuItem menuEdit;
		private ToolStripMenuItem itemCut;
		private ToolStripMenuItem itemCopy;
		private ToolStripMenuItem itemPaste;
		private ToolStripMenuItem itemDelete;
		private ToolStripMenuItem itemSelectAll;
		private ToolStripMenuItem itemRotate;
		private ToolStripMenuItem itemGroup;
		private ToolStripMenuItem itemUngroup;
		private ToolStripMenuItem menuRun;
		private ToolStripMenuItem itemStart;
		private ToolStripMenuItem itemStop;
		private ToolStripMenuItem itemCatchExceptions;
		private ToolStripMenuItem itemAutoExperimentIncrement;
		private ToolStripMenuItem menuView;
		private ToolStripMenuItem itemModuleView;
		private ToolStripMenuItem itemOutput;
		private ToolStripMenuItem itemDebug;
		private ToolStripMenuItem itemExperimentLog;
		private ToolStripMenuItem itemMemory;
		private ToolStripMenuItem itemMapLevels;
		private ToolStripMenuItem itemShowStatusChange;
		private ToolStripMenuItem itemLineAntialiasing;
		private ToolStripMenuItem menuOptions;
		private ToolStripMenuItem itemSnapToGrid;
		private ToolStripMenuItem itemAlignToNeighbour;
		private ToolStripMenuItem itemAlignToNearPoint;
		private ToolStripMenuItem itemMoveAdjacentControlPoints;
		private ToolStripMenuItem itemLibraryPaths;
		private ToolStripMenuItem menuWindow;
		private ToolStripMenuItem menuHelp;
		private ToolStripMenuItem itemAbout;

		private ToolStrip toolStrip;
		private ToolStripButton buttonNew;
		private ToolStripButton buttonOpen;
		private ToolStripButton buttonSave;
		private ToolStripButton buttonStart;
		private ToolStripButton buttonStop;
		private ToolStripNumericUpDown gridSize;

		private StatusStrip statusStrip;
		private ToolStripClippingStatusLabel statusLabel;
		private ToolStripProgressBar progressBar;
		private ToolStripStatusLabel stepLabel;

		private OpenFileDialog openFileDialog;
		private SaveFileDialog saveFileDialog;

		/// <summary>
		/// Creates the main window; the map files in args are opened when it is shown.
		/// </summary>
		public MapEditor(string[] args)
		{
			this.args = args;
			// The count matches the four Loader.Step calls below, so adding or removing a step
			// needs this number changed too.
			Loader.SetCountSteps(4);

			Loader.Step("Reading configuration");
			meConfig = new MEConfig();

			Loader.Step("Creating main window");
			InitializeComponent();

			Loader.Step("Creating tool windows");
			// Must follow InitializeComponent, because the Item links below use menu items created
			// there.
			output = new TextConsole(this, "Output", MEConfig.OUTPUT);
			debug = new TextConsole(this, "Debug", MEConfig.DEBUG);
			moduleView = new ModuleView(this);
			output.Item = itemOutput;
			debug.Item = itemDebug;
			moduleView.Item = itemModuleView;

			// Console output goes to the Output window, Debug and Trace to the Debug window
			Console.SetOut(output.StringOut);
			// Redirected before LoadLibraries, so anything written while the libraries load lands
			// in the Output window.
			Console.SetError(output.StringOut);
			Trace.Listeners.Add(new TextWriterTraceListener(debug.StringOut));

			Loader.Step("Loading module libraries");
			moduleView.LoadLibraries();

			// Starts with no map, so Save, Close, the run items and the selection items are
			// disabled.
			ActivateMapItems(false, false);
			ActivateEditItems(false, ModuleItems.None);
		}

		private void InitializeComponent()
		{
			this.menuStrip = new MenuStripEx();
			this.menuFile = new ToolStripMenuItem("&File");
			this.itemNew = new ToolStripMenuItem("&New Map", null, new EventHandler(this.itemNew_Click)) { ShortcutKeys = Keys.Control | Keys.N };
			this.itemOpen = new ToolStripMenuItem("&Open Map...", null, new EventHandler(this.itemOpen_Click)) { ShortcutKeys = Keys.Control | Keys.O };
			this.itemSave = new ToolStripMenuItem("&Save", null, new EventHandler(this.itemSave_Click)) { ShortcutKeys = Keys.Control | Keys.S };
			this.itemSaveAs = new ToolStripMenuItem("Save &As...", null, new EventHandler(this.itemSaveAs_Click));
			this.itemClose = new ToolStripMenuItem("&Close", null, new EventHandler(this.itemClose_Click)) { ShortcutKeys = Keys.Control | Keys.F4 };
			this.itemRecent = new ToolStripMenuItem("&Recent Maps");
			this.itemExit = new ToolStripMenuItem("E&xit", null, new EventHandler(this.itemExit_Click));
			this.menuEdit = new ToolStripMenuItem("&Edit");
			this.itemCut = new ToolStripMenuItem("Cu&t", null, new EventHandler(this.itemCut_Click)) { ShortcutKeys = Keys.Control | Keys.X };
			this.itemCopy = new ToolStripMenuItem("&Copy", null, new EventHandler(this.itemCopy_Click)) { ShortcutKeys = Keys.Control | Keys.C };
			this.itemPaste = new ToolStripMenuItem("&Paste", null, new EventHandler(this.itemPaste_Click)) { ShortcutKeys = Keys.Control | Keys.V };
			this.itemDelete = new ToolStripMenuItem("&Delete", null, new EventHandler(this.itemDelete_Click));
			this.itemSelectAll = new ToolStripMenuItem("Select &All", null, new EventHandler(this.itemSelectAll_Click)) { ShortcutKeys = Keys.Control | Keys.A };
			this.itemRotate = new ToolStripMenuItem("&Rotate", null, new EventHandler(this.itemRotate_Click)) { ShortcutKeys = Keys.Control | Keys.R };
			this.itemGroup = new ToolStripMenuItem("&Group", null, new EventHandler(this.itemGroup_Click)) { ShortcutKeys = Keys.Control | Keys.G };
			this.itemUngroup = new ToolStripMenuItem("&Ungroup", null, new EventHandler(this.itemUngroup_Click));
			this.menuRun = new ToolStripMenuItem("&Run");
			this.itemStart = new ToolStripMenuItem("&Start", null, new EventHandler(this.itemStart_Click)) { ShortcutKeys = Keys.F5 };
			this.itemStop = new ToolStripMenuItem("S&top", null, new EventHandler(this.itemStop_Click)) { ShortcutKeys = Keys.Shift | Keys.F5 };
			this.itemCatchExceptions = new ToolStripMenuItem("&Catch Exceptions");
			this.itemAutoExperimentIncrement = new ToolStripMenuItem("&Auto Experiment Increment", null, new EventHandler(this.itemOption_Click));
			this.menuView = new ToolStripMenuItem("&View");
			this.itemModuleView = new ToolStripMenuItem("&Modules", null, new EventHandler(this.itemToolWindow_Click));
			this.itemOutput = new ToolStripMenuItem("&Output", null, new EventHandler(this.itemToolWindow_Click));
			this.itemDebug = new ToolStripMenuItem("&Debug", null, new EventHandler(this.itemToolWindow_Click));
			this.itemExperimentLog = new ToolStripMenuItem("&Experiment Log", null, new EventHandler(this.itemExperimentLog_Click));
			this.itemMemory = new ToolStripMenuItem("M&emory", null, new EventHandler(this.itemMemory_Click));
			this.itemMapLevels = new ToolStripMenuItem("Map &Levels", null, new EventHandler(this.itemMapLevels_Click));
			this.itemShowStatusChange = new ToolStripMenuItem("Show &State Changes", null, new EventHandler(this.itemOption_Click));
			this.itemLineAntialiasing = new ToolStripMenuItem("Line &Antialiasing", null, new EventHandler(this.itemOption_Click));
			this.menuOptions = new ToolStripMenuItem("&Options");
			this.itemSnapToGrid = new ToolStripMenuItem("&Snap to Grid", null, new EventHandler(this.itemOption_Click));
			this.itemAlignToNeighbour = new ToolStripMenuItem("Align to &Neighbour", null, new EventHandler(this.itemOption_Click));
			this.itemAlignToNearPoint = new ToolStripMenuItem("Align to Near &Point", null, new EventHandler(this.itemOption_Click));
			this.itemMoveAdjacentControlPoints = new ToolStripMenuItem("&Move Adjacent Control Points", null, new EventHandler(this.itemOption_Click));
			this.itemLibraryPaths = new ToolStripMenuItem("&Library Paths...", null, new EventHandler(this.itemLibraryPaths_Click));
			this.menuWindow = new ToolStripMenuItem("&Window");
			this.menuHelp = new ToolStripMenuItem("&Help");
			this.itemAbout = new ToolStripMenuItem("&About", null, new EventHandler(this.itemAbout_Click));
			this.toolStrip = new ToolStrip();
			this.buttonNew = new ToolStripButton("New", null, new EventHandler(this.itemNew_Click));
			this.buttonOpen = new ToolStripButton("Open", null, new EventHandler(this.itemOpen_Click));
			this.buttonSave = new ToolStripButton("Save", null, new EventHandler(this.itemSave_Click));
			this.buttonStart = new ToolStripButton("Start", null, new EventHandler(this.itemStart_Click));
			this.buttonStop = new ToolStripButton("Stop", null, new EventHandler(this.itemStop_Click));
			this.gridSize = new ToolStripNumericUpDown();
			this.statusStrip = new StatusStrip();
			this.statusLabel = new ToolStripClippingStatusLabel();
			this.progressBar = new ToolStripProgressBar();
			this.stepLabel = new ToolStripStatusLabel();
			this.openFileDialog = new OpenFileDialog();
			this.saveFileDialog = new SaveFileDialog();
			this.menuStrip.SuspendLayout();
			this.toolStrip.SuspendLayout();
			this.statusStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuStrip
			// 
			this.itemRecent.DropDownItems.Add(new ToolStripSeparator());
			this.itemRecent.DropDownOpening += new EventHandler(this.itemRecent_DropDownOpening);
			this.menuFile.DropDownItems.AddRange(new ToolStripItem[] {
				this.itemNew, this.itemOpen, this.itemSave, this.itemSaveAs, this.itemClose,
				new ToolStripSeparator(), this.itemRecent, new ToolStripSeparator(), this.itemExit });
			this.menuEdit.DropDownItems.AddRange(new ToolStripItem[] {
				this.itemCut, this.itemCopy, this.itemPaste, this.itemDelete, new ToolStripSeparator(),
				this.itemSelectAll, this.itemRotate, new ToolStripSeparator(), this.itemGroup, this.itemUngroup });
			this.itemCatchExceptions.Checked = true;
			this.itemCatchExceptions.CheckOnClick = true;
			this.itemAutoExperimentIncrement.Checked = autoExperimentIncrement;
			this.menuRun.DropDownItems.AddRange(new ToolStripItem[] {
				this.itemStart, this.itemStop, new ToolStripSeparator(), this.itemCatchExceptions,
				this.itemAutoExperimentIncrement });
			this.itemShowStatusChange.Checked = showStatusChange;
			this.itemLineAntialiasing.Checked = lineAntialiasing;
			this.menuView.DropDownItems.AddRange(new ToolStripItem[] {
				this.itemModuleView, this.itemOutput, this.itemDebug, this.itemExperimentLog, this.itemMemory,
				new ToolStripSeparator(), this.itemMapLevels, this.itemShowStatusChange, this.itemLineAntialiasing });
			this.itemSnapToGrid.Checked = snapToGrid;
			this.itemAlignToNeighbour.Checked = alignToNeighbour;
			this.itemAlignToNearPoint.Checked = alignToNearPoint;
			this.itemMoveAdjacentControlPoints.Checked = moveAdjancetControlPoints;
			this.menuOptions.DropDownItems.AddRange(new ToolStripItem[] {
				this.itemSnapToGrid, this.itemAlignToNeighbour, this.itemAlignToNearPoint,
				this.itemMoveAdjacentControlPoints, new ToolStripSeparator(), this.itemLibraryPaths });
			this.menuHelp.DropDownItems.Add(this.itemAbout);
			this.menuStrip.Items.AddRange(new ToolStripItem[] {
				this.menuFile, this.menuEdit, this.menuRun, this.menuView, this.menuOptions, this.menuWindow, this.menuHelp });
			this.menuStrip.MdiWindowListItem = this.menuWindow;
			this.menuStrip.Name = "menuStrip";
			// 
			// toolStrip
			// 
			this.gridSize.Minimum = 1;
			this.gridSize.Maximum = 100;
			this.gridSize.Value = 10;
			this.gridSize.ToolTipText = "Grid size";
			this.gridSize.AutoSize = false;
			this.gridSize.Width = 48;
			this.toolStrip.Items.AddRange(new ToolStripItem[] {
				this.buttonNew, this.buttonOpen, this.buttonSave, new ToolStripSeparator(),
				this.buttonStart, this.buttonStop, new ToolStripSeparator(),
				new ToolStripLabel("Grid:"), this.gridSize });
			this.toolStrip.Name = "toolStrip";
			// 
			// statusStrip
			// 
			this.statusLabel.Spring = true;
			this.statusLabel.TextAlign = ContentAlignment.MiddleLeft;
			this.statusLabel.Text = "Ready";
			this.progressBar.Size = new Size(120, 16);
			this.stepLabel.Text = "";
			this.statusStrip.Items.AddRange(new ToolStripItem[] {
				this.statusLabel, this.progressBar, this.stepLabel });
			this.statusStrip.Renderer = new ClippingToolStripRenderer();
			this.statusStrip.Name = "statusStrip";
			// 
			// file dialogs
			// 
			this.openFileDialog.Filter = "Map files (*.xml)|*.xml|All files|*.*";
			this.saveFileDialog.Filter = "Map files (*.xml)|*.xml|All files|*.*";
			this.saveFileDialog.DefaultExt = "xml";
			// 
			// MapEditor
			// 
			this.ClientSize = new Size(1000, 700);
			this.Controls.Add(this.statusStrip);
			this.Controls.Add(this.toolStrip);
			this.Controls.Add(this.menuStrip);
			this.IsMdiContainer = true;
			this.MainMenuStrip = this.menuStrip;
			this.Name = "MapEditor";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "FENNONIA Map Editor";
			this.menuStrip.ResumeLayout(false);
			this.menuStrip.PerformLayout();
			this.toolStrip.ResumeLayout(false);
			this.toolStrip.PerformLayout();
			this.statusStrip.ResumeLayout(false);
			this.statusStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#region Start and end

		/// <summary>
		/// Shows the tool windows as the config says and opens the maps given on the command line.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The positions are defaults relative to the main window. For example, the module view
			// sits 214 pixels left of its right edge and is 200 wide. The debug console is hidden
			// unless the config says otherwise.
			ShowToolWindow(moduleView, itemModuleView, MEConfig.MODULE_VIEW, new Point(Right - 214, Top + 80), new Size(200, 420), true);
			ShowToolWindow(output, itemOutput, MEConfig.OUTPUT, new Point(Left + 4, Bottom - 210), new Size(600, 200), true);
			ShowToolWindow(debug, itemDebug, MEConfig.DEBUG, new Point(Left + 608, Bottom - 210), new Size(380, 200), false);
			// the maps open at the last end, then the ones given
			System.Collections.Generic.List<string> files = new System.Collections.Generic.List<string>();
			// Files from the last session are kept only if they still exist. Arguments are made
			// absolute and skipped when already listed. For example, "a.xml" run from /m becomes
			// "/m/a.xml".
			foreach (string file in meConfig.OpenFiles)
				if (File.Exists(file)) files.Add(file);
			foreach (string file in args)
				if (!files.Contains(Path.GetFullPath(file))) files.Add(Path.GetFullPath(file));
			foreach (string file in files)
				OpenMap(file);
		}

		/// <summary>
		/// The window is shown once before it gets its kept position and size, since showing scales it to the font.
		/// </summary>
		private void ShowToolWindow(Form window, ToolStripMenuItem item, string name, Point position, Size size, bool display)
		{
			position = meConfig.GetWindowPosition(name, position);
			size = meConfig.GetWindowSize(name, size);
			item.Checked = meConfig.IsWindowDiplayed(name, display);
			window.Owner = this;
			window.Show();
			window.Location = position;
			window.Size = size;
			window.Visible = item.Checked;
		}

		/// <summary>
		/// Closes the maps one by one; a map whose save prompt is cancelled stops the closing.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			cancelClose = false;
			System.Collections.Generic.List<string> openFiles = new System.Collections.Generic.List<string>();
			// Names are gathered before any map closes; untitled maps (no FileName) are not
			// remembered.
			foreach (Form child in MdiChildren)
				if (((GMap)child).FileName != null) openFiles.Add(((GMap)child).FileName);
			foreach (Form child in MdiChildren)
			{
				// Closing a map can lead into its save prompt, and cancelling there sets
				// cancelClose. That stops both this loop and the main window's closing, while maps
				// closed before it stay closed.
				child.Close();
				if (cancelClose)
				{
					e.Cancel = true;
					return;
				}
			}
			// The open-file list is stored only once every map has closed.
			meConfig.OpenFiles = openFiles.ToArray();
			base.OnClosing(e);
		}

		/// <summary>
		/// The consoles dispose through their window's thread, so they go while it still runs.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			output.Dispose();
			debug.Dispose();
			base.OnClosed(e);
		}

		#endregion

		#region File

		private void itemNew_Click(object sender, EventArgs e)
		{
			GMap gMap = new GMap(this);
			// An untitled map has no FileName, so its first Save goes to Save As.
			gMap.Text = "Untitled";
			ShowMap(gMap);
		}

		private void itemOpen_Click(object sender, EventArgs e)
		{
			// A relative LastMapDir is resolved against the current directory.
			openFileDialog.InitialDirectory = Path.GetFullPath(meConfig.LastMapDir);
			if (openFileDialog.ShowDialog(this) != DialogResult.OK) return;
			OpenMap(openFileDialog.FileName);
		}

		/// <summary>
		/// Opens a map file in a new map window.
		/// </summary>
		internal GMap OpenMap(string fileName)
		{
			GMap gMap;
			try
			{
				// A failed load surfaces as an exception here, is shown in the error dialog and
				// gives null.
				gMap = new GMap(this, fileName);
			}
			catch (Exception e)
			{
				ErrorDialog(this, e, ExceptionState.Error);
				return null;
			}
			// the map closes itself when its loading was stopped
			if (gMap.closing) return null;
			// The folder and history change only for a map that loaded and stayed open.
			meConfig.LastMapDir = Path.GetDirectoryName(fileName);
			meConfig.InsertMapIntoHistory(fileName);
			ShowMap(gMap);
			return gMap;
		}

		private void ShowMap(GMap gMap)
		{
			// no scaling to the font when shown: it would move the modules off their map positions
			gMap.AutoScale = false;
			// MdiParent and the handlers are set before Show, so the map opens inside this window
			// and no early event is missed.
			gMap.MdiParent = this;
			gMap.StateChanged += new EventHandler(gMap_StateChanged);
			gMap.StepChanged += new EventHandler(gMap_StepChanged);
			gMap.ProgressInfoChanged += new EventHandler(gMap_ProgressInfoChanged);
			gMap.Show();
			ActivateMapItems(true, gMap.MapSave);
		}

		/// <summary>
		/// Saves the map (sender if it is a map, else the active one) to its file, or asks for one.
		/// </summary>
		internal void itemSave_Click(object sender, EventArgs e)
		{
			GMap gMap = (sender as GMap) ?? (ActiveMdiChild as GMap);
			if (gMap == null) return;
			if (gMap.FileName == null)
			{
				// The map itself is passed as sender so Save As acts on this map and not on
				// whichever is active. Passing e on lets a cancel still stop a close.
				itemSaveAs_Click(gMap, e);
				return;
			}
			SaveMap(gMap, gMap.FileName, e);
		}

		/// <summary>
		/// Asks for a file and saves the map (sender if it is a map, else the active one) there.
		/// Cancelling while the map closes (e is CancelEventArgs) keeps the map open.
		/// </summary>
		internal void itemSaveAs_Click(object sender, EventArgs e)
		{
			GMap gMap = (sender as GMap) ?? (ActiveMdiChild as GMap);
			if (gMap == null) return;
			saveFileDialog.InitialDirectory = Path.GetFullPath(meConfig.LastMapDir);
			// Only the file name is proposed; the folder comes from LastMapDir, and an untitled
			// map gets an empty name.
			saveFileDialog.FileName = gMap.FileName == null ? "" : Path.GetFileName(gMap.FileName);
			if (saveFileDialog.ShowDialog(this) != DialogResult.OK)
			{
				// From the menu e is a plain EventArgs, so cancelling does nothing more. During a
				// close it keeps the map open.
				CancelClosing(e);
				return;
			}
			SaveMap(gMap, saveFileDialog.FileName, e);
		}

		private void SaveMap(GMap gMap, string fileName, EventArgs e)
		{
			try
			{
				// LastMapDir and the history change only if SaveToFile does not throw.
				gMap.SaveToFile(fileName);
				meConfig.LastMapDir = Path.GetDirectoryName(fileName);
				meConfig.InsertMapIntoHistory(fileName);
			}
			catch (Exception ex)
			{
				ErrorDialog(this, ex, ExceptionState.Error);
				// A failed save during a close keeps the map open, so its changes are not lost.
				CancelClosing(e);
			}
		}

		private void CancelClosing(EventArgs e)
		{
			// Only a CancelEventArgs carries a cancel. Setting cancelClose as well stops the loop
			// in OnClosing.
			CancelEventArgs ce = e as CancelEventArgs;
			if (ce == null) return;
			ce.Cancel = true;
			cancelClose = true;
		}

		/// <summary>
		/// Lists the maps last opened or saved, newest first.
		/// </summary>
		private void itemRecent_DropDownOpening(object sender, EventArgs e)
		{
			// Rebuilt on each opening; Clear also drops the separator placed there by
			// InitializeComponent.
			itemRecent.DropDownItems.Clear();
			string[] history = meConfig.HistoryOpenedMaps;
			// Read backwards, so a history of a, b, c lists c, b, a.
			for (int i = history.Length - 1; i >= 0; i--)
				itemRecent.DropDownItems.Add(history[i], null, new EventHandler(this.itemRecentMap_Click));
			if (history.Length == 0)
				itemRecent.DropDownItems.Add("(none)").Enabled = false;
		}

		private void itemRecentMap_Click(object sender, EventArgs e)
		{
			// The item's text is the stored path, used directly to open it.
			OpenMap(((ToolStripItem)sender).Text);
		}

		private void itemClose_Click(object sender, EventArgs e)
		{
			if (ActiveMdiChild != null) ActiveMdiChild.Close();
		}

		private void itemExit_Click(object sender, EventArgs e)
		{
			Close();
		}

		#endregion

		#region Edit

		/// <summary>
		/// The active map, unless none is open or it runs.
		/// </summary>
		private GMap EditedMap
		{
			get
			{
				GMap gMap = ActiveMdiChild as GMap;
				return gMap == null || gMap.Blocked ? null : gMap;
			}
		}

		private void itemCut_Click(object sender, EventArgs e)
		{
			GMap gMap = EditedMap;
			if (gMap == null) return;
			clipboard = gMap.SelectedGroup.Cut();
			// The chained assignment sets both the flag and the Paste item.
			clipboardFull = itemPaste.Enabled = true;
			gMap.Refresh();
		}

		private void itemCopy_Click(object sender, EventArgs e)
		{
			GMap gMap = EditedMap;
			if (gMap == null) return;
			clipboard = gMap.SelectedGroup.Copy();
			clipboardFull = itemPaste.Enabled = true;
		}

		private void itemPaste_Click(object sender, EventArgs e)
		{
			GMap gMap = EditedMap;
			// The flag guards against a null clipboard before the first Cut or Copy.
			if (gMap == null || !clipboardFull) return;
			gMap.SelectedGroup.Paste(clipboard);
		}

		private void itemDelete_Click(object sender, EventArgs e)
		{
			GMap gMap = EditedMap;
			if (gMap == null) return;
			gMap.SelectedGroup.Remove();
		}

		private void itemSelectAll_Click(object sender, EventArgs e)
		{
			GMap gMap = EditedMap;
			if (gMap == null) return;
			gMap.SelectedGroup.UnselectAll();
			gMap.SelectedGroup.SelectAll();
			gMap.Refresh();
		}

		private void itemRotate_Click(object sender, EventArgs e)
		{
			GMap gMap = EditedMap;
			if (gMap == null) return;
			gMap.SelectedGroup.Rotate();
		}

		private void itemGroup_Click(object sender, EventArgs e)
		{
			GMap gMap = EditedMap;
			if (gMap == null) return;
			gMap.SelectedGroup.CreateGroup();
		}

		private void itemUngroup_Click(object sender, EventArgs e)
		{
			GMap gMap = EditedMap;
			if (gMap == null) return;
			gMap.SelectedGroup.DisposeGroup();
		}

		#endregion

		#region Run

		private void itemStart_Click(object sender, EventArgs e)
		{
			GMap gMap = ActiveMdiChild as GMap;
			// Starts only from Idle; a map that is running or aborting ignores Start.
			if (gMap == null || gMap.State != MapState.Idle) return;
			// The catch option is handed to the map at each start.
			gMap.CatchExceptions = itemCatchExceptions.Checked;
			gMap.ShowMapLevel = false;
			// Clears the previous run's step and progress.
			stepLabel.Text = "";
			progressBar.Value = 0;
			gMap.Start(false, false);
		}

		private void itemStop_Click(object sender, EventArgs e)
		{
			GMap gMap = ActiveMdiChild as GMap;
			if (gMap == null) return;
			gMap.Stop(StopTimeoutMS);
		}

		/// <summary>
		/// Map state changes come from the run thread too; shown on the window's thread.
		/// </summary>
		private void gMap_StateChanged(object sender, EventArgs e)
		{
			GMap gMap = (GMap)sender;
			GUIState state;
			// Every state other than Running and Aborting is shown as idle.
			switch (gMap.State)
			{
				case MapState.Running: state = GUIState.MapRunning; break;
				case MapState.Aborting: state = GUIState.MapAborting; break;
				default: state = GUIState.MapIdle; break;
			}
			// Only the active map drives the items; another map's state is picked up by
			// ActivateMapItems when it becomes active. BeginInvoke needs a window handle and does
			// not make the run thread wait.
			if (gMap == ActiveMdiChild && IsHandleCreated)
				BeginInvoke(new ActivateRunItemsCallBack(ActivateRunItems), new object[] { state });
		}

		private void gMap_StepChanged(object sender, EventArgs e)
		{
			PostRunInfo();
		}

		private void gMap_ProgressInfoChanged(object sender, EventArgs e)
		{
			PostRunInfo();
		}

		/// <summary>
		/// Asks the window's thread to show the run info, once until it has done so.
		/// </summary>
		private void PostRunInfo()
		{
			lock (this)
			{
				// Many step and progress events from the run thread queue at most one
				// UpdateRunInfo until that call starts.
				if (runInfoPosted || !IsHandleCreated) return;
				runInfoPosted = true;
			}
			BeginInvoke(new MethodInvoker(UpdateRunInfo));
		}

		/// <summary>
		/// Shows the step and the progress of the active map's run.
		/// </summary>
		private void UpdateRunInfo()
		{
			// Cleared before the values are read, so a change during this update posts a new one
			// instead of being lost.
			lock (this) runInfoPosted = false;
			GMap gMap = ActiveMdiChild as GMap;
			if (gMap == null) return;
			// For example, step 3 of a map with NRuns 10 shows "Step: 3 / 10".
			stepLabel.Text = "Step: " + gMap.Step + " / " + gMap.ModuleMap.NRuns;
			ProgressInfoChangedEventArgs info = gMap.ProgressInfo;
			if (info == null)
			{
				progressBar.Value = 0;
				return;
			}
			// ModuleProgress is clamped to 0..1 and scaled to percent, so 0.425 gives 42, 1.3
			// gives 100 and -0.2 gives 0.
			progressBar.Value = (int)(100 * Math.Max(0, Math.Min(1, info.ModuleProgress)));
			// Names the running module and, if set, its stage description.
			statusLabel.Text = info.Module.Name + (info.StageDescription != null ? ": " + info.StageDescription : "");
		}

		private void ActivateRunItems(GUIState state)
		{
			// Start needs an idle map and Stop a running one, so while aborting or with no map
			// both are disabled.
			itemStart.Enabled = buttonStart.Enabled = state == GUIState.MapIdle;
			itemStop.Enabled = buttonStop.Enabled = state == GUIState.MapRunning;
			switch (state)
			{
				case GUIState.MapRunning: statusLabel.Text = "Running"; break;
				case GUIState.MapAborting: statusLabel.Text = "Stopping"; break;
				case GUIState.MapIdle: statusLabel.Text = "Ready"; break;
				default: statusLabel.Text = ""; break;
			}
		}

		#endregion

		#region Tool windows

		private void itemToolWindow_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem item = (ToolStripMenuItem)sender;
			Form window;
			string name;
			// Any item other than Output or Debug falls through to the module view.
			if (item == itemOutput) { window = output; name = MEConfig.OUTPUT; }
			else if (item == itemDebug) { window = debug; name = MEConfig.DEBUG; }
			else { window = moduleView; name = MEConfig.MODULE_VIEW; }
			item.Checked = !item.Checked;
			window.Visible = item.Checked;
			// The choice is stored in the config.
			meConfig.SetWindowDisplay(name, item.Checked);
		}

		private void itemExperimentLog_Click(object sender, EventArgs e)
		{
			// Created on first use and reused afterwards.
			if (experimentLogView == null)
			{
				experimentLogView = new ExperimentLogView();
				experimentLogView.Owner = this;
			}
			experimentLogView.Show();
			experimentLogView.Activate();
		}

		/// <summary>
		/// The memory view is made anew once it was closed.
		/// </summary>
		private void itemMemory_Click(object sender, EventArgs e)
		{
			if (memoryView == null || memoryView.IsDisposed)
			{
				memoryView = new MemoryView();
				memoryView.Owner = this;
			}
			memoryView.Show();
			memoryView.Activate();
		}

		/// <summary>
		/// Shows or hides the levels of the active map's modules, marked anew when shown.
		/// </summary>
		private void itemMapLevels_Click(object sender, EventArgs e)
		{
			GMap gMap = ActiveMdiChild as GMap;
			if (gMap == null) return;
			// Levels are marked just before they are switched on, so they match the current map.
			if (!gMap.ShowMapLevel) gMap.MarkModulesLvl();
			gMap.ShowMapLevel = !gMap.ShowMapLevel;
		}

		/// <summary>
		/// Switches the option of the clicked menu item.
		/// </summary>
		private void itemOption_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem item = (ToolStripMenuItem)sender;
			item.Checked = !item.Checked;
			// The item is toggled first, then its state is copied into the flag that matches it;
			// the maps read the flags through the properties below.
			if (item == itemSnapToGrid) snapToGrid = item.Checked;
			else if (item == itemAlignToNeighbour) alignToNeighbour = item.Checked;
			else if (item == itemAlignToNearPoint) alignToNearPoint = item.Checked;
			else if (item == itemMoveAdjacentControlPoints) moveAdjancetControlPoints = item.Checked;
			else if (item == itemShowStatusChange) showStatusChange = item.Checked;
			else if (item == itemAutoExperimentIncrement) autoExperimentIncrement = item.Checked;
			else if (item == itemLineAntialiasing)
			{
				lineAntialiasing = item.Checked;
				// Only this option repaints the open maps at once.
				foreach (Form child in MdiChildren) child.Refresh();
			}
		}

		/// <summary>
		/// Edits the library paths, one a line, and reads the module libraries again.
		/// </summary>
		private void itemLibraryPaths_Click(object sender, EventArgs e)
		{
			Form dialog = new Form();
			TextBox paths = new TextBox();
			Button ok = new Button();
			Button cancel = new Button();
			paths.Multiline = true;
			paths.ScrollBars = ScrollBars.Both;
			paths.WordWrap = false;
			paths.Bounds = new Rectangle(8, 8, 384, 120);
			// One path per line, as the Library Paths dialog edits them.
			paths.Lines = meConfig.LibPaths;
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.Bounds = new Rectangle(236, 136, 75, 23);
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.Bounds = new Rectangle(317, 136, 75, 23);
			dialog.Text = "Library Paths";
			dialog.ClientSize = new Size(400, 167);
			dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
			dialog.StartPosition = FormStartPosition.CenterParent;
			dialog.MaximizeBox = dialog.MinimizeBox = false;
			dialog.ShowInTaskbar = false;
			dialog.CancelButton = cancel;
			dialog.Controls.AddRange(new Control[] { paths, ok, cancel });
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();
				foreach (string line in paths.Lines)
					if (line.Trim() != "") lines.Add(line.Trim());
				meConfig.LibPaths = lines.ToArray();
				// The libraries are read again only on OK.
				moduleView.LoadLibraries();
			}
			// A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
			dialog.Dispose();
		}

		private void itemAbout_Click(object sender, EventArgs e)
		{
			AboutBox about = new AboutBox();
			about.ShowDialog(this);
			about.Dispose();
		}

		#endregion

		#region Called by the maps

		/// <summary>
		/// Enables the commands that need a map, and Save for a map that has a file.
		/// </summary>
		internal void ActivateMapItems(bool map, bool saved)
		{
			// Save needs both a map and a file for it; the toolbar button follows the menu item.
			itemSave.Enabled = buttonSave.Enabled = map && saved;
			itemSaveAs.Enabled = map;
			itemClose.Enabled = map;
			// Paste needs a map and something copied.
			itemPaste.Enabled = map && clipboardFull;
			itemSelectAll.Enabled = map;
			itemMapLevels.Enabled = map;
			GMap gMap = ActiveMdiChild as GMap;
			// The run items follow the active map's state; with no map both Start and Stop are
			// off.
			if (!map)
				ActivateRunItems(GUIState.NoMap);
			else if (gMap != null && gMap.State == MapState.Running)
				ActivateRunItems(GUIState.MapRunning);
			else if (gMap != null && gMap.State == MapState.Aborting)
				ActivateRunItems(GUIState.MapAborting);
			else
				ActivateRunItems(GUIState.MapIdle);
		}

		/// <summary>
		/// Enables the commands on the selection of the active map.
		/// </summary>
		internal void ActivateEditItems(bool enabled, ModuleItems items)
		{
			itemCut.Enabled = itemCopy.Enabled = itemDelete.Enabled = enabled;
			// Rotate and Group need at least one module item selected; Ungroup needs a selected
			// group.
			itemRotate.Enabled = itemGroup.Enabled = enabled && items != ModuleItems.None;
			itemUngroup.Enabled = enabled && items == ModuleItems.ModuleGroup;
		}

		protected override void OnMdiChildActivate(EventArgs e)
		{
			base.OnMdiChildActivate(e);
			GMap gMap = ActiveMdiChild as GMap;
			// The items and run info are refreshed at once, because posted updates only ever show
			// the active map.
			ActivateMapItems(gMap != null, gMap != null && gMap.MapSave);
			if (gMap != null) UpdateRunInfo();
		}

		/// <summary>
		/// Answers a module of a loaded map whose type was not found: true skips it, No stops loading.
		/// </summary>
		internal bool ShowModuleNotFound(string moduleName, string typeName)
		{
			if (MessageBox.Show(this, "Type " + typeName + " of module " + moduleName + " was not found. Skip the module?",
				"Module not found", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
				return true;
			// Answering No throws instead of returning false; the exception is what stops the
			// loading.
			throw new FennoniaException(this, "Stop loading the map.");
		}

		/// <summary>
		/// Offers the module selected in the module view instead of a type that was not found.
		/// </summary>
		internal string ShowFindModule(string typeName)
		{
			Type type = moduleView.SelectedModuleType;
			// Nothing selected, or a group, gives null and no offer.
			if (type == null || type == typeof(ModuleGroup)) return null;
			if (MessageBox.Show(this, "Type " + typeName + " was not found. Use " + type.FullName + " instead?",
				"Find module", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return null;
			return type.FullName;
		}

		/// <summary>
		/// Shows the error dialog for an exception, on the thread of the owner window.
		/// </summary>
		/// <returns>OK to continue, Cancel to break.</returns>
		internal static DialogResult ErrorDialog(IWin32Window owner, Exception e, ExceptionState s)
		{
			Control control = owner as Control;
			// From another thread, Invoke runs this same method on the owner's thread and returns
			// its result. An owner that is not a control, or has no handle yet, shows the dialog
			// on the calling thread.
			if (control != null && control.IsHandleCreated && control.InvokeRequired)
				return (DialogResult)control.Invoke(new ErrorDialogCallBack(ErrorDialog), new object[] { owner, e, s });
			// The global:: path is needed because this method, also named ErrorDialog, hides the
			// class of that name inside MapEditor.
			return global::Jaldefen.Fennonia.MapEditor.ErrorDialog.ShowError(e, s);
		}

		#endregion

		#region Options

		internal bool SnapToGrid
		{
			get { return snapToGrid; }
		}

		internal int GridSize
		{
			// The grid size control limits the value to 1..100.
			get { return (int)gridSize.Value; }
		}

		internal bool AlignToNeighbour
		{
			get { return alignToNeighbour; }
		}

		internal bool AlignToNearPoint
		{
			get { return alignToNearPoint; }
		}

		internal bool MoveAdjancetControlPoints
		{
			get { return moveAdjancetControlPoints; }
		}

		internal bool ShowStatusChange
		{
			get { return showStatusChange; }
		}

		internal bool AutoExperimentIncrement
		{
			get { return autoExperimentIncrement; }
		}

		internal bool LineAntialiasing
		{
			get { return lineAntialiasing; }
		}

		internal int StopTimeoutMS
		{
			get { return STOP_TIMEOUT_MS; }
		}

		/// <summary>
		/// Set by a map whose closing was cancelled, so that closing all maps stops.
		/// </summary>
		internal bool CancelClose
		{
			get { return cancelClose; }
			// Set by a map whose closing was cancelled.
			set { cancelClose = value; }
		}

		internal ModuleView ModuleView
		{
			get { return moduleView; }
		}

		internal MEConfig MEConfig
		{
			get { return meConfig; }
		}

		#endregion
	}
}
