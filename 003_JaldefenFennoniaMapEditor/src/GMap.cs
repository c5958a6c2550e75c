/*
 * Hosts one editable module map as a child form. It keeps the ModuleMap model and builds GModule
 * child controls and a list of GConnection drawings on top of it, and most edits update the model
 * first, then the visual objects, then call SetMapModified. A mouse-down finds the connection or
 * control point under the cursor and starts a drag; OnDragOver moves selections, previews links
 * and drags control points, and OnDragDrop commits positions and creates new modules. Runs execute
 * on a separate thread through Runtime, and blocked makes the mouse and drag handlers ignore input
 * until Execute's finally block or Stop clears it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data;
using Jaldefen.Fennonia.Core;
using System.Threading;

namespace Jaldefen.Fennonia.MapEditor
{
  /// <summary>
  /// Implements MAP.
  /// </summary>
  /// <include file='..\doc\docs.xml' path='docs/members[@name="GMap"]/GMap/*'/>
  public class GMap: Form
  {
    /// <summary>
    /// Default name for the group.
    /// </summary>
    internal const string DEFAULT_GROUP_NAME = "Group";
    /// <summary>
    /// Two context menus: controlPointMenu opens on a right-click over a control point,
    /// connectionMenu over a connection segment. Both Remove Connection items share one handler.
    /// </summary>
    private ContextMenu controlPointMenu;  private MenuItem itemRemovePoint;
    private MenuItem itemSeparatorII;      private MenuItem itemRemoveConnectionII;
    private ContextMenu connectionMenu;    private MenuItem itemAddPoint;
    private MenuItem itemSeparatorI;       private MenuItem itemRemoveConnectionI;
    /// <summary>
    /// Visual connections of this map. ReconstructMap rebuilds the list from the input ports' model
    /// links, and OnPaint draws every entry on each repaint.
    /// </summary>
    private ArrayList gConnections = new ArrayList(100);
    private MapEditor mapEditor;           private ModuleMap moduleMap;
    /// <summary>
    /// editConnection holds the hit from the last FindConnection. The menu and drag handlers act on
    /// it, so it is only meaningful until the next mouse-down.
    /// </summary>
    private SelectedGroup selectedGroup;   private GConnection editConnection = null;
    /// <summary>
    /// mouseLocation is in client (scrolled) coordinates. partEditConnection is -1 when the hit was
    /// a control point or nothing; otherwise it is the index of the segment hit, later used as the
    /// insertion index for a new control point.
    /// </summary>
    private Point mouseLocation;           private int partEditConnection = -1;
    private GControlPoint editControlPoint = null;
    /// <summary>
    /// For a connection preview these are the two line ends; for a selection, startPoint is the
    /// top-left corner and endPoint holds width and height, not the second corner.
    /// </summary>
    private Point startPoint;              private Point endPoint;
    /// <summary>
    /// Picks the temporary overlay OnPaint draws last; Refresh(true) resets it to None.
    /// </summary>
    private DrawGraphics drawGraphics = DrawGraphics.None;
    private static Pen selectionPen;       private static SolidBrush descriptionBrush;
    private static Font  descriptionFont;
    private string fileName = null;        
    /// <summary>
    /// refreshAllow suppresses repaints while ReconstructMap rebuilds; showMapLevel makes OnPaint
    /// label each module with its level.
    /// </summary>
    private bool refreshAllow = true;      private bool showMapLevel = false;
    /// <summary>
    /// blocked is true while a run executes; mouse, drag-over and add/remove point handlers return
    /// early while it is set.
    /// </summary>
    private bool blocked = false;          private bool modified = false;
    /// <summary>
    /// mapSave becomes true once the map has a file from loading or saving, and decides between
    /// Save and Save As in OnClosing. closing is set when the user stops a load.
    /// </summary>
    private bool mapSave = false;          internal bool closing = false;
    /// <summary>
    /// threadExecute is shared by the UI thread and the run thread and is read and cleared under
    /// lock(this).
    /// </summary>
    private Runtime runtime;               private Thread threadExecute = null;
    internal int programPosition = 0;      private bool catchExceptions;
    private MapState state;

    /// <summary>
    /// Whether to catch the exceptions when executed the modules or not.
    /// </summary>
    /// <include file='..\doc\docs.xml' path='docs/members[@name="GMap"]/CatchExceptions/*'/>
    public bool CatchExceptions {
      get {
        return catchExceptions;
      }
      set {
        catchExceptions = value;
      }
    }

    /// <summary>
    /// Occurs when translation has ended.
    /// </summary>
    /// <include file='..\doc\docs.xml' path='docs/members[@name="GMap"]/SimulationEnding/*'/>
    public event Jaldefen.Fennonia.Core.Module.SimulationEndingEventHandler SimulationEnding;

    /// <summary>
    /// Drawing objects shared by all map windows: a dotted pen for the rubber-band rectangle and a
    /// brush and bold font for level labels.
    /// </summary>
    static GMap() {
      selectionPen = new Pen(Color.Black);
      selectionPen.DashStyle = DashStyle.Dot;
      descriptionBrush = new SolidBrush(Color.Black);
      descriptionFont = new Font("Arial", 9f, FontStyle.Bold);
    }

    /// <summary>
    /// Double-buffered user painting avoids flicker when connections are redrawn. The new empty
    /// ModuleMap is bound to the Runtime, and the window's state and size are taken from the
    /// model's defaults.
    /// </summary>
    internal GMap(MapEditor mapEditor) {
      TabStop = false;
      SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
        ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
      InitializeComponent();
      this.mapEditor = mapEditor;
      selectedGroup = new SelectedGroup(this);
      moduleMap = new ModuleMap();
      runtime = new Runtime();
      runtime.Map = moduleMap;
      WindowState = moduleMap.mapWindowState;
      Size = moduleMap.mapSize;
    }

    /// <summary>
    /// Loads the file right after construction; if the user stopped the load, LoadFromFile set
    /// closing and the form closes at once.
    /// </summary>
    internal GMap(MapEditor mapEditor, string nameLoadFile) : this(mapEditor) {
      LoadFromFile(nameLoadFile);
      if (closing) Close();
    }

    private void InitializeComponent() {
      this.controlPointMenu = new System.Windows.Forms.ContextMenu();
      this.itemRemovePoint = new System.Windows.Forms.MenuItem();
      this.itemSeparatorII = new System.Windows.Forms.MenuItem();
      this.itemRemoveConnectionII = new System.Windows.Forms.MenuItem();
      this.connectionMenu = new System.Windows.Forms.ContextMenu();
      this.itemAddPoint = new System.Windows.Forms.MenuItem();
      this.itemSeparatorI = new System.Windows.Forms.MenuItem();
      this.itemRemoveConnectionI = new System.Windows.Forms.MenuItem();
      // 
      // controlPointMenu
      // 
      this.controlPointMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
        this.itemRemovePoint,
        this.itemSeparatorII,
        this.itemRemoveConnectionII});
      // 
      // itemRemovePoint
      // 
      this.itemRemovePoint.Index = 0;
      this.itemRemovePoint.Text = "Remove Control Point";
      this.itemRemovePoint.Click += new System.EventHandler(this.itemRemovePoint_Click);
      // 
      // itemSeparatorII
      // 
      this.itemSeparatorII.Index = 1;
      this.itemSeparatorII.Text = "-";
      // 
      // itemRemoveConnectionII
      // 
      this.itemRemoveConnectionII.Index = 2;
      this.itemRemoveConnectionII.Text = "Remove Connection";
      this.itemRemoveConnectionII.Click += new System.EventHandler(this.itemRemoveConnection_Click);
      // 
      // connectionMenu
      // 
      this.connectionMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
        this.itemAddPoint,
        this.itemSeparatorI,
        this.itemRemoveConnectionI});
      // 
      // itemAddPoint
      // 
      this.itemAddPoint.Index = 0;
      this.itemAddPoint.Text = "Add Control Point";
      this.itemAddPoint.Click += new System.EventHandler(this.itemAddPoint_Click);
      // 
      // itemSeparatorI
      // 
      this.itemSeparatorI.Index = 1;
      this.itemSeparatorI.Text = "-";
      // 
      // itemRemoveConnectionI
      // 
      this.itemRemoveConnectionI.Index = 2;
      this.itemRemoveConnectionI.Text = "Remove Connection";
      this.itemRemoveConnectionI.Click += new System.EventHandler(this.itemRemoveConnection_Click);
      // 
      // GMap
      // 
      this.AllowDrop = true;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.AutoScroll = true;
      this.BackColor = System.Drawing.Color.WhiteSmoke;
      this.ClientSize = new System.Drawing.Size(712, 506);
      this.MinimumSize = new System.Drawing.Size(200, 120);
      this.Name = "GMap";
      this.ShowInTaskbar = false;

    }

    /// <summary>
    /// Creates the module in the model, then wraps it in a control.
    /// </summary>
    internal GModule AddModule(string name, Type type) {
      Module module = moduleMap.AddModule(name, type);
      return AddModule(module);
    }

    /// <summary>
    /// Reads the group definition from the XML file against this map, adds it to the model, then
    /// wraps it.
    /// </summary>
    internal GModule AddModuleGroup(string name, string filename) {
      ModuleGroup mg = ModuleGroup.LoadFromXML(filename, moduleMap);
      moduleMap.AddModule(mg);
      return AddModule(mg);
    }
    
    /// <summary>
    /// Module.Position is in map coordinates; adding AutoScrollPosition (zero or negative when
    /// scrolled) converts it to client coordinates. Example: position (300,200) with the view
    /// scrolled 100 right gives AutoScrollPosition (-100,0) and Location (200,200). Child index 0
    /// puts the new control on top.
    /// </summary>
    internal GModule AddModule(Module module) {
      GModule gModule = new GModule(this, module);
      gModule.Location = module.Position
        + (Size)AutoScrollPosition;
      gModule.Parent = this;
      gModule.ProgressInfoChanged += gModule_ProgressInfoChanged;
      Controls.SetChildIndex(gModule, 0);
      SetMapModified();
      return gModule;
    }
    
    /// <summary>
    /// Unlinks every port of the module before removing it: an input port's connection is
    /// disconnected; for each output connection the model link is removed, the input port's Link
    /// cleared and the drawing dropped from gConnections. A model error is shown and the loop
    /// continues with the next connection.
    /// </summary>
    internal void RemoveModule(GModule gModule) {
      foreach(Control c in gModule.Controls) {
        if (c is GInPort) {
          GConnection gc = ((GInPort)c).Link;
          if (gc != null) gc.Disconnect();
        }
        
        if (c is GOutPort) {
          foreach(object o in ((GOutPort)c).GConnections) {
            GConnection gc = (GConnection)o;
            if (gc.GInPort != null) {
              try {
                moduleMap.RemoveConnection((OutPort)gc.GOutPort.OutPort,
                  (InPort)gc.GInPort.InPort);
              }
              catch (FennoniaException e) {
                MapEditor.ErrorDialog(mapEditor, e, ExceptionState.Error);
              }
                
              gc.GInPort.Link = null;
            }
            gConnections.Remove(gc);
          }
        }
      }
      
      // The module leaves the model only after all its connections were handled.
      moduleMap.RemoveModule(gModule.Module);
      Controls.Remove(gModule);
      SetMapModified();
    }

    /// <summary>
    /// Searches only top-level child controls. For a group control, just its member modules are
    /// compared, and the group's control is returned for a member; null when nothing matches.
    /// </summary>
    internal GModule FindModule(Module module) {
      foreach (Control c in Controls) {
        if (c is GModule) {
          Module m = ((GModule)c).Module;
          if (m.isGroup) {
            foreach (Module m2 in ((ModuleGroup)m).Modules) {
              if (m2 == module) return c as GModule;
            }
          }
          else {
            if (m == module) return c as GModule;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// The model link is added first, so if the model throws, no drawing is created and the map
    /// stays unmodified.
    /// </summary>
    internal GConnection AddConnection(GOutPort gOutPort, GInPort gInPort) {
      moduleMap.AddConnection((OutPort)gOutPort.OutPort,
        (InPort)gInPort.InPort);
      GConnection gConnection = new GConnection(this, gOutPort, gInPort);
      gConnections.Add(gConnection);
      SetMapModified();
      return gConnection;
    }

    internal void RemoveConnection(GConnection gConnection) {
      gConnection.Disconnect();
      SetMapModified();
    } 

    /// <summary>
    /// Stores the preview line ends and repaints immediately; OnDragOver calls this on every move
    /// while a port is dragged.
    /// </summary>
    internal void DrawConnection(Point startConnection, Point endConnection) {
      startPoint = startConnection;
      endPoint = endConnection;
      drawGraphics = DrawGraphics.Connection;
      Refresh();
    }
    
    /// <summary>
    /// Takes a point in map coordinates. Each connection is tested for a control point before its
    /// segments, and the search stops at the first hit, which is added to the selection. On a miss
    /// the selection is cleared unless Ctrl is held.
    /// </summary>
    private void FindConnection(Point location) {
      editConnection = null;
      partEditConnection = -1;
      editControlPoint = null;
      
      foreach (GConnection gConnection in gConnections) {
        if ((editControlPoint = gConnection.IsSelectControlPoint(location)) != null) {
          editConnection = gConnection;
          selectedGroup.ModifierSelection(editControlPoint);
          break;
        }
        
        if ((partEditConnection = gConnection.IsSelectedConnection(location)) != -1) {
          editConnection = gConnection;
          selectedGroup.ModifierSelection(gConnection);
          break;
        }
      }
      if (editConnection == null)
        if ((ModifierKeys & Keys.Control) == 0) selectedGroup.UnselectAll();
      Refresh();
    }

    /// <summary>
    /// Inserts the same index into the input port's model path and into the visual connection,
    /// keeping both lists parallel. A null connection gives null and changes nothing.
    /// </summary>
    internal GControlPoint AddControlPoint(GConnection gConnection, int connectionPart, Point point) {
      if (gConnection == null) return null;

      ControlPoint controlPoint = new ControlPoint(point);
      gConnection.GInPort.InPort.Path.Insert(connectionPart, controlPoint);
      GControlPoint gControlPoint = new GControlPoint(gConnection, controlPoint);
      gConnection.Insert(connectionPart, gControlPoint);
      SetMapModified();
      return gControlPoint;
    }

    /// <summary>
    /// Removes the point from the model path and the drawing; null point or a point without a
    /// connection is ignored.
    /// </summary>
    internal void RemoveControlPoint(GControlPoint gControlPoint) {
      if (gControlPoint == null) return;
        
      GConnection gConnection = gControlPoint.GConnection;
      if (gConnection == null) return;

      gConnection.GInPort.InPort.Path.Remove(gControlPoint.ControlPoint);
      gConnection.Remove(gControlPoint);
      SetMapModified();
    } 

    /// <summary>
    /// Discards all child controls and connections and rebuilds them from the model. Modules inside
    /// a group are skipped because the group's control stands for them. The GModule constructor
    /// fills gInPorts and gOutPorts, which are then paired by each input port's model link.
    /// </summary>
    internal void ReconstructMap() {
      GModule gModule;
      ArrayList gInPorts = new ArrayList(100);
      ArrayList gOutPorts = new ArrayList(100);
      try {
        // Turning RefreshAllow off prevents repaints of a half-built map; the finally block turns
        // it back on, and that setter repaints once.
        RefreshAllow = false;
        Controls.Clear();
        gConnections.Clear();
        selectedGroup.UnselectAll();
        foreach(Module m in moduleMap.Modules) {
          if (!m.IsInGroup) {
            gModule = new GModule(this, m, gInPorts, gOutPorts);
            gModule.Location = m.Position;
            gModule.Parent = this;
            gModule.ProgressInfoChanged += gModule_ProgressInfoChanged;
          }
        }
        // An input port with no link, or whose link has no matching output port, gets no
        // connection.
        foreach(GInPort gInPort in gInPorts) {
          foreach(GOutPort gOutPort in gOutPorts) {
            if (gOutPort.OutPort == gInPort.InPort.Link) {
              gConnections.Add(new GConnection(this, gOutPort, gInPort));
              break;
            }
          }
        }
      }
      finally {
        RefreshAllow = true;
      }
    }

    /// <summary>
    /// The missing-module and find-module handlers are attached only for the duration of the load
    /// so the editor can ask the user; the finally block detaches them even on failure.
    /// </summary>
    internal void LoadFromFile(string name) {
      ModuleMap.ModuleNotFoundHandler moduleNotFoundHandler = mapEditor.ShowModuleNotFound;
      ModuleMap.FindModuleHandler findModuleHandler = mapEditor.ShowFindModule;
      try {
        moduleMap.ModuleNotFoundEvent += moduleNotFoundHandler;
        moduleMap.FindModuleEvent += findModuleHandler;
        moduleMap.LoadFromXML(name);
      }
      catch (FennoniaException e) {
        // The user's choice to stop loading is recognised by the exception message text and only
        // marks the form for closing; any other error is shown as a warning and the code below
        // still runs with whatever was loaded.
        if (e.Message == "Stop loading the map.") {
          closing = true;
        }
        else {
          MapEditor.ErrorDialog(mapEditor, e, ExceptionState.Warning);
        }
      }
      finally {
        moduleMap.ModuleNotFoundEvent -= moduleNotFoundHandler;
        moduleMap.FindModuleEvent -= findModuleHandler;
      }
      fileName = name;
      Text = Path.GetFileName(name);
      ReconstructMap();
      // Loading leaves the map unmodified and bound to its file, and the window takes the saved
      // size and state.
      mapSave = true;
      Modified = false;
      Size = moduleMap.mapSize;
      WindowState = moduleMap.mapWindowState;
    }

    /// <summary>
    /// Size is stored only in the Normal window state, so a maximized or minimized size never
    /// overwrites the saved one.
    /// </summary>
    internal void SaveToFile(string name) {
      // Uloz velikost a pohled na mapu
      moduleMap.mapWindowState = WindowState;
      if (WindowState == FormWindowState.Normal) moduleMap.mapSize = Size;
      
      moduleMap.SaveIntoXML(name);
      fileName = name;
      Text = Path.GetFileName(name);
      mapSave = true;
      Modified = false;
      mapEditor.ActivateMapItems(true, true);
    }

    /// <summary>
    /// Runs on the worker thread started by Start. With catchExceptions, a ThreadAbortException is
    /// rethrown untouched; other errors show a dialog unless the thread is aborting, in which case
    /// they only go to debug output. Choosing Cancel in the dialog rethrows.
    /// </summary>
    private void Execute() {
      try {
        if (catchExceptions) {
          try {
            runtime.Execute(runtime.Map.NRuns);
          }
          catch (ThreadAbortException) {
            throw;
          }
          catch (Exception e) {
            if (Thread.CurrentThread.ThreadState != System.Threading.ThreadState.AbortRequested &&
              Thread.CurrentThread.ThreadState != System.Threading.ThreadState.Aborted) {
              if (MapEditor.ErrorDialog(mapEditor, e, ExceptionState.Error)
                == DialogResult.Cancel) throw;
            }
            else {
              Debug.WriteLine(string.Format(
                "Exception occured while thread was aborted or in abortion: {0}",
                e.ToString()), "Warning");
            }
          }
        }
        else {
          runtime.Execute(runtime.Map.NRuns);
        }
      }
      finally {
        // Thread skoncil => uvolni prostredky
        lock(this) threadExecute = null;
        
        // Ackoliv je moznost spustit grafove znazorneni dalsi behu pri simulaci spustene stiskem Step, pozastaveni
        // se ovsem neprojevi u modulu, ktere nezajistuji svou vlastni synchronizaci, tj. u nadrazenych modulu
        blocked = false;
        
        // The editor's menu items must be updated on the UI thread, so the call is posted with
        // BeginInvoke instead of made from the worker thread.
        if (mapEditor.ActiveMdiChild == this) {
          mapEditor.BeginInvoke(new ActivateCallBack(mapEditor.ActivateMapItems),
            new object[]{ true, mapSave });
        }
        // Runs on the worker thread, so SimulationEnding handlers are called from it.
        OnSimulationEnding();
      }
    }
    
    /// <summary>
    /// Raises the <see cref='SimulationEnding'/> event when the simulation is ended.
    /// </summary>
    /// <include file='..\doc\docs.xml' path='docs/members[@name="GMap"]/OnSimulationEnding/*'/>
    protected virtual void OnSimulationEnding()
    {
      // Clearing ProgressInfo raises ProgressInfoChanged once when a run left progress behind.
      State = MapState.Idle;
      ProgressInfo = null;
      if (SimulationEnding != null) SimulationEnding(this);
    }
    
    /// <summary>
    /// Runtime options are set and blocked raised before the thread starts, so the run sees the
    /// settings and the UI ignores input from the first step.
    /// </summary>
    internal void Start(bool showRunningTime, bool parallelUpdates) {
      State = MapState.Running;
      runtime.DisplayModuleRunningTime = showRunningTime;
      runtime.PerformParallelUpdates = parallelUpdates;
      runtime.AutoExperimentIncrement = mapEditor.AutoExperimentIncrement;
      blocked = true;
      threadExecute = new Thread(new ThreadStart(Execute));
      threadExecute.Start();
    }

    /// <summary>
    /// Asks for a cooperative cancel first, then joins the thread in 10 ms slices while pumping
    /// messages, because the run thread's Invokes need the UI thread. Example: a 2000 ms timeout
    /// gives about 200 polls before the forced cancel and Abort. With no running thread it only
    /// resets blocked and State.
    /// </summary>
    internal void Stop(int timeout) {
      State = MapState.Aborting;
      runtime.CancelExecute(false);
      Thread t;
      lock(this) t = threadExecute;
      // Prerusit thread, pokud je otevrena mapa uzavirana, prerusena aplikace apod.
      if (t != null) {
        // The run thread's Invokes (module states, progress, console) wait for this thread, so
        // they are served while it is joined.
        DateTime end = DateTime.Now.AddMilliseconds(timeout);
        while (!t.Join(10) && DateTime.Now < end)
          Application.DoEvents();
        if (t.IsAlive) {
          // Thread po uplinuti doby z Join je stale zivy. Abort metodou
          // CancelExecute vyhodi vyjimku nez se dostane na dalsi step
          runtime.CancelExecute(true);
          t.Abort();
        }
        // Thread skoncil => uvolni prostredky
        lock(this) threadExecute = null;
      }
      blocked = false;

      State = MapState.Idle;
    }
    
    internal void MarkModulesLvl() {
      runtime.MarkModulesLvl();
    }
    
    /// <summary>
    /// Each activation restores the window state and size stored in the model and re-enables the
    /// caption buttons.
    /// </summary>
    protected override void OnActivated(EventArgs evn) {
      selectedGroup.ActivateItems();
      WindowState  = moduleMap.mapWindowState;
      Size         = moduleMap.mapSize;
      MinimizeBox = true;
      MaximizeBox = true;
      ControlBox  = true;
    }
    
    /// <summary>
    /// Level labels are shown only while this map is the active window.
    /// </summary>
    protected override void OnDeactivate(EventArgs evn) {
      if (showMapLevel) {
        showMapLevel = false;
        Refresh();
      }
    }

    /// <summary>
    /// Paint order: connections, then level labels, then the overlay, so the preview line or rubber
    /// band stays on top.
    /// </summary>
    protected override void OnPaint(PaintEventArgs evn) {
      Graphics graphics = evn.Graphics;
      
	    if (mapEditor.LineAntialiasing)
      {
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
      }
      
      foreach (GConnection gConnection in gConnections)
        gConnection.DrawConnection(graphics);
        
      if (showMapLevel) {
        // Even orientations put the label above the module's left edge, odd ones right of its top;
        // the extra 11+1 offsets clear the module's border.
        foreach (GModule gModule in Controls) {
          if ((gModule.Orientation % 2) == 0)
            graphics.DrawString(gModule.Module.MapLvl.ToString(),
              descriptionFont, descriptionBrush, gModule.Left + 11 + 1, gModule.Top - 16);
          else
            graphics.DrawString(gModule.Module.MapLvl.ToString(),
              descriptionFont, descriptionBrush, gModule.Right + 2, gModule.Top + 11 + 1);
        }
      }

      switch (drawGraphics) {
        case DrawGraphics.Connection: 
          graphics.DrawLine(GConnection.PenNN, startPoint, endPoint);
          break;
        case DrawGraphics.Selection:
          // endPoint carries width and height here, as set in OnMouseMove.
          graphics.DrawRectangle(selectionPen, startPoint.X, startPoint.Y,
            endPoint.X, endPoint.Y);
          break;
      }
    }

    /// <summary>
    /// When modified, Yes stops any run and then saves, choosing Save As when the map has no file
    /// yet; Cancel cancels the close and tells the editor to stop closing others. An unmodified map
    /// just stops its run.
    /// </summary>
    protected override void OnClosing(CancelEventArgs evn) {
      if (Modified) {
        switch (MessageBox.Show("Map was changed. Do you want to save it?", "Save - " + Text,
          MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question)) {
          case DialogResult.Yes: 
            Stop(mapEditor.StopTimeoutMS);
            if (mapSave) mapEditor.itemSave_Click(this, evn);
            else mapEditor.itemSaveAs_Click(this, evn);
            break;
          case DialogResult.No:
            Stop(mapEditor.StopTimeoutMS);
            break;
          case DialogResult.Cancel:
            evn.Cancel = true;
            mapEditor.CancelClose = true;
            break;
        }
      }
      else Stop(mapEditor.StopTimeoutMS);
    }

    /// <summary>
    /// Hit testing uses map coordinates, so the scroll offset is removed from the click point. A
    /// left press drags the hit item alone when it is the only selection, otherwise the whole
    /// selected group; a right press opens the matching menu; a miss starts rubber-band selection.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs evn) {
      if (blocked) return;
      if (!Focused) Activate();
        
      if ((evn.Button & (MouseButtons.Left | MouseButtons.Right)) != 0) {
        mouseLocation = new Point(evn.X, evn.Y);
        FindConnection(mouseLocation - (Size)AutoScrollPosition);
        if (editConnection != null) {
          if (evn.Button == MouseButtons.Left) {
            if (partEditConnection != -1) {
              if (selectedGroup.IsOnlySelected(editConnection))
                DoDragDrop(editConnection, DragDropEffects.Move);
              else DoDragDrop(selectedGroup, DragDropEffects.Move);
            }
            else {
              if (selectedGroup.IsOnlySelected(editControlPoint))
                DoDragDrop(editControlPoint, DragDropEffects.Move);
              else DoDragDrop(selectedGroup, DragDropEffects.Move);
            }
          }
          else if (evn.Button == MouseButtons.Right) {
            if (partEditConnection != -1)
              connectionMenu.Show(this, mouseLocation);
            else
              controlPointMenu.Show(this, mouseLocation);
          }
        }
        else
          selectedGroup.StartMouseSelection();
      }
    }
    
    /// <summary>
    /// Ends any overlay and repaints.
    /// </summary>
    protected override void OnMouseUp(MouseEventArgs evn) {
      Refresh(true);
    }

    /// <summary>
    /// Normalizes the press point and cursor into a rectangle. Example: press (50,80), cursor
    /// (20,100) gives x1=20, x2=50, y1=80, y2=100, drawn at (20,80) with size 30×20.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs evn) {
      if (blocked) return;
      if ((!mouseLocation.IsEmpty) && (evn.Button == MouseButtons.Left)
        && (editConnection == null)) {
        
        int x1, y1, x2, y2;
        if (mouseLocation.X < evn.X) {
          x1 = mouseLocation.X; x2 = evn.X;
        }
        else {
          x1 = evn.X; x2 = mouseLocation.X;
        }
        if (mouseLocation.Y < evn.Y) {
          y1 = mouseLocation.Y; y2 = evn.Y;
        }
        else {
          y1 = evn.Y; y2 = mouseLocation.Y;
        }
        selectedGroup.MouseSelection(x1, y1, x2, y2);
        startPoint = new Point(x1, y1);
        endPoint = new Point(x2 - x1, y2 - y1);
        drawGraphics = DrawGraphics.Selection;
        Refresh();
      }
    }

    /// <summary>
    /// Occurs when information about progress of the execution of modules is changed.
    /// </summary>
    /// <include file='..\doc\docs.xml' path='docs/members[@name="GMap"]/ProgressInfoChanged/*'/>
    public event EventHandler ProgressInfoChanged;
    
    // Last progress info of the executed module
    private ProgressInfoChangedEventArgs progressInfo;
    
    /// <summary>
    /// Gets or sets the current progress information.
    /// </summary>
    /// <include file='..\doc\docs.xml' path='docs/members[@name="GMap"]/ProgressInfo/*'/>
    internal ProgressInfoChangedEventArgs ProgressInfo {
      get {
        return progressInfo;
      }
      private set {
        if (ProgressInfo == value) return;
        this.progressInfo = value;
        if (ProgressInfoChanged != null) ProgressInfoChanged(this, EventArgs.Empty);
      }
    }
    
    private void gModule_ProgressInfoChanged(object sender, ProgressInfoChangedEventArgs e) {
      ProgressInfo = e;
    }

    /// <summary>
    /// Gets the current step number.
    /// </summary>
    /// <include file='..\doc\docs.xml' path='docs/members[@name="GMap"]/Step/*'/>
    internal int Step {
      // Reads the runtime's current step; see StepChanged for change notification.
      get {
        return runtime.Step;
      }
    }
    
    /// <summary>
    /// Occurs when the step number is changed.
    /// </summary>
    /// <include file='..\doc\docs.xml' path='docs/members[@name="GMap"]/StepChanged/*'/>
    public event EventHandler StepChanged {
      // Subscriptions are forwarded straight to the runtime, so handlers run on whatever thread
      // raises its step change.
      add {
        runtime.StepChanged += value;
      }
      remove {
        runtime.StepChanged -= value;
      }
    }

    /// <summary>
    /// A dropped group commits each module's client location back to the model in map coordinates.
    /// A dropped control point that ends on a straight line between its neighbours is removed as
    /// redundant. A dropped string creates the module selected in the module view.
    /// </summary>
    protected override void OnDragDrop(DragEventArgs evn) {
      if (evn.Data.GetDataPresent(typeof(SelectedGroup))) {
        if ((evn.AllowedEffect & DragDropEffects.Move) != 0) {
          SelectedGroup selectedGroup =
            (SelectedGroup) evn.Data.GetData(typeof(SelectedGroup));
          foreach (GModule gModule in selectedGroup.GetModules) {
            gModule.Module.Position = gModule.Location - (Size)AutoScrollPosition;
          }
        }
      }
      else if (evn.Data.GetDataPresent(typeof(GControlPoint))) {
        if ((evn.AllowedEffect & DragDropEffects.Move) != 0) {
          GControlPoint gControlPoint = (GControlPoint) evn.Data.GetData(typeof(GControlPoint));
          try {
            if (editConnection.IsPointOnStraightLine(gControlPoint)) {
              selectedGroup.UnselectControlPoint(gControlPoint);
              RemoveControlPoint(gControlPoint);
            }
          }
          catch (Exception e) {
            MapEditor.ErrorDialog(mapEditor, e, ExceptionState.Error);
          }
          SetMapModified();
          Refresh();
        }
      }
      else if (evn.Data.GetDataPresent(typeof(string))) {
        if ((evn.AllowedEffect & DragDropEffects.Move) != 0) {
          GModule newGModule = null;
          if (mapEditor.ModuleView.SelectedModuleType == typeof(ModuleGroup)) {
            newGModule = AddModuleGroup(mapEditor.ModuleView.SelectedModuleName,
              mapEditor.ModuleView.SelectedGroupFilename);
          }
          else {
            newGModule = AddModule(mapEditor.ModuleView.SelectedModuleName,
              mapEditor.ModuleView.SelectedModuleType);
          }
          // The module is placed centred horizontally and a quarter of its height under the
          // cursor. Example: an 80×40 module dropped at client (300,200) lands at (260,190).
          newGModule.Location = PointToClient(new Point(evn.X, evn.Y))
            - new Size(newGModule.Size.Width / 2, newGModule.Size.Height / 4);
          newGModule.Module.Position = newGModule.Location
            - (Size)AutoScrollPosition;
          
          selectedGroup.UnselectAll();
          selectedGroup.SelectModule(newGModule);
        }
      }
    }

    /// <summary>
    /// Dragging a group computes the cursor's displacement from the last point and applies grid
    /// snapping to the group's origin, not the displacement. Example: grid 10, origin (33,47), drag
    /// by (5,5) gives (38,52), snapped to (30,50), so the group moves (-3,3).
    /// </summary>
    protected override void OnDragOver(DragEventArgs evn) {
      if (blocked) return;
      if (evn.Data.GetDataPresent(typeof(SelectedGroup))
        && (mapEditor.ActiveMdiChild == this)) {
        if ((evn.AllowedEffect & DragDropEffects.Move) != 0) {
          SelectedGroup selectedGroup =
            (SelectedGroup) evn.Data.GetData(typeof(SelectedGroup));
          Point point = PointToClient(new Point(evn.X, evn.Y));
          Size sizeMoving = (Size)point - (Size)mouseLocation;
          Point originPoint = selectedGroup.GetOrigin();
          Point movingPoint = originPoint + sizeMoving;
          
          if (mapEditor.SnapToGrid) {
            // Integer division truncates toward zero, so negative coordinates snap toward zero
            // rather than down.
            movingPoint.X = mapEditor.GridSize
              * (movingPoint.X / mapEditor.GridSize);
            movingPoint.Y = mapEditor.GridSize
              * (movingPoint.Y / mapEditor.GridSize);
          }
          sizeMoving = (Size)movingPoint - (Size)originPoint;
          
          selectedGroup.Move(sizeMoving);
          if (movingPoint != originPoint) {
            // mouseLocation advances only by the applied move, so small drags accumulate until
            // they cross a grid line.
            mouseLocation += sizeMoving;
            SetMapModified();
          }
          
          evn.Effect = DragDropEffects.Move;
        }
      }
      else if (evn.Data.GetDataPresent(typeof(GInPort))
          && (mapEditor.ActiveMdiChild == this)) {
        // While a port is dragged, a preview line runs from the cursor to the input port's pin, or
        // from the output port's pin to the cursor.
        if ((evn.AllowedEffect & DragDropEffects.Link) != 0) {
          GInPort gPort = (GInPort) evn.Data.GetData(typeof(GInPort));
          DrawConnection(PointToClient(new Point(evn.X, evn.Y)), gPort.PinOnMap);
        }
      }
      else if (evn.Data.GetDataPresent(typeof(GOutPort)) 
          && (mapEditor.ActiveMdiChild == this)) {
        if ((evn.AllowedEffect & DragDropEffects.Link) != 0) {
          GOutPort gPort = (GOutPort) evn.Data.GetData(typeof(GOutPort));
          DrawConnection(gPort.PinOnMap, PointToClient(new Point(evn.X, evn.Y)));
        }
      }
      else if (evn.Data.GetDataPresent(typeof(GConnection))
          && (mapEditor.ActiveMdiChild == this)) {
        // Dragging a segment does nothing until the cursor is more than 12 pixels from the press
        // point; then a control point is inserted in that segment and a nested drag of the new
        // point begins. The cursor is clamped to non-negative client coordinates first.
        if ((evn.AllowedEffect & DragDropEffects.Move) != 0) {
          GConnection gConnection =
            (GConnection) evn.Data.GetData(typeof(GConnection));
          Point point = PointToClient(new Point(evn.X, evn.Y));
          if (point.X < 0) point.X = 0;
          if (point.Y < 0) point.Y = 0;
          if (Math.Sqrt((mouseLocation.X - point.X) * (mouseLocation.X - point.X) +
              (mouseLocation.Y - point.Y) * (mouseLocation.Y - point.Y)) > 12.0) {
            try {
              GControlPoint gControlPoint = AddControlPoint(editConnection,
                partEditConnection, point - (Size)AutoScrollPosition);
              selectedGroup.UnselectConnection(editConnection);
              selectedGroup.SelectControlPoint(gControlPoint);
              DoDragDrop(gControlPoint, DragDropEffects.Move);
            }
            catch (Exception e) {
              MapEditor.ErrorDialog(mapEditor, e, ExceptionState.Error);
            }
          }
          evn.Effect = DragDropEffects.Move;
        }
      }
      else if (evn.Data.GetDataPresent(typeof(GControlPoint))
          && (mapEditor.ActiveMdiChild == this)) {
        if ((evn.AllowedEffect & DragDropEffects.Move) != 0) {
          GControlPoint gControlPoint =
            (GControlPoint) evn.Data.GetData(typeof(GControlPoint));
          // The point is converted to map coordinates, snapped, aligned if the editor asks, and
          // finally clamped so it never has negative coordinates.
          Point point =
            PointToClient(new Point(evn.X, evn.Y)) - (Size)AutoScrollPosition;
          if (mapEditor.SnapToGrid) {
            point.X = mapEditor.GridSize * (point.X / mapEditor.GridSize);
            point.Y = mapEditor.GridSize * (point.Y / mapEditor.GridSize);
          }
          gControlPoint.Point = point;
          if (mapEditor.AlignToNeighbour) gControlPoint.AlignToNeighbour();
          if (mapEditor.AlignToNearPoint) gControlPoint.AlignToNearPoint();
          if (gControlPoint.X < 0) gControlPoint.X = 0;
          if (gControlPoint.Y < 0) gControlPoint.Y = 0;
          evn.Effect = DragDropEffects.Move;
          Refresh();
        }
      }
      else if (evn.Data.GetDataPresent(typeof(string)))
      {
        if ((evn.AllowedEffect & DragDropEffects.Move) != 0)
          evn.Effect = DragDropEffects.Move;
      }
    }
      
    /// <summary>
    /// Leaving the form during a drag clears any preview line or rubber band.
    /// </summary>
    protected override void OnDragLeave(EventArgs evn)
    {
      Refresh(true);
    }

    /// <summary>
    /// Inserts a point at the right-click position into the segment found by the last mouse-down
    /// and selects it.
    /// </summary>
    private void itemAddPoint_Click(object sender, EventArgs evn) {
      if (blocked) return;
      try {
        GControlPoint gControlPoint =
          AddControlPoint(editConnection, partEditConnection, mouseLocation - (Size)AutoScrollPosition);
        selectedGroup.SelectControlPoint(gControlPoint);
        Refresh();
      }
      catch (Exception e) {
        MapEditor.ErrorDialog(mapEditor, e, ExceptionState.Error);
      }
    }
    
    /// <summary>
    /// Removes the control point found by the last right-click and drops it from the selection.
    /// </summary>
    private void itemRemovePoint_Click(object sender, EventArgs evn) {
      if (blocked) return;
      try {
        RemoveControlPoint(editControlPoint);
        selectedGroup.UnselectControlPoint(editControlPoint);
        Refresh();
      }
      catch (Exception e) {
        MapEditor.ErrorDialog(mapEditor, e, ExceptionState.Error);
      }
    }

    /// <summary>
    /// Asks for confirmation and removes the connection found by the last right-click; errors are
    /// shown instead of propagating out of the menu.
    /// </summary>
    private void itemRemoveConnection_Click(object sender, EventArgs evn) {
      if (MessageBox.Show("Remove this connection?", "Remove",
        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
        try {
          RemoveConnection(editConnection);
          Refresh();
        }
        catch (Exception e) {
          MapEditor.ErrorDialog(mapEditor, e, ExceptionState.Error);
        }
      }
    }

    /// <summary>
    /// All repaints go through this gate, so while refreshAllow is false nothing is redrawn.
    /// </summary>
    public override void Refresh() {
      if (refreshAllow) {
        base.Refresh();
      }
    }
    
    /// <summary>
    /// Passing true also clears the overlay before repainting.
    /// </summary>
    internal void Refresh(bool noneGraphics) {
      if (noneGraphics) drawGraphics = DrawGraphics.None;
      Refresh();
    }

    internal void SetMapModified() {
      Modified = true;
    }

    internal MapEditor MapEditor {
      get { return mapEditor; }
    }

    internal ModuleMap ModuleMap {
      get { return moduleMap; }
    }

    internal ArrayList GConnections {
      get { return gConnections; }
    }
    
    internal SelectedGroup SelectedGroup {
      get { return selectedGroup; }
    }

    internal Point MouseLocation {
      get { return mouseLocation; }
      set { mouseLocation = value; }
    }

    internal GConnection EditConnection {
      get { return editConnection; }
    }

    internal string FileName {
      get { return fileName; }
    }

    internal bool RefreshAllow {
      get { return refreshAllow; }
      // Re-enabling repaints redraws at once.
      set { refreshAllow = value; Refresh(); }
    }

    internal bool ShowMapLevel {
      get { return showMapLevel; }
      set { showMapLevel = value; Refresh(); }
    }

    internal bool Blocked {
      get { return blocked; }
      set { blocked = value; }
    }

    // Private, because to set the modified while Refresh() work
    internal bool Modified {
      // Raises ModifiedChanged only on a real change; outside code can read but only this class
      // sets it.
      get { return modified == true; }
      private set {
        if (modified == value) return;
        modified = value;
        OnModifiedChanged(EventArgs.Empty);
      }
    }
    
    /// <summary>
    /// Occurs when the <see cref='Modified'/> property is changed.
    /// </summary>
    /// <include file='..\doc\docs.xml' path='docs/members[@name="GMap"]/ModifiedChanged/*'/>
    public event EventHandler ModifiedChanged;

    /// <summary>
    /// Raises the <see cref='ModifiedChanged'/> event.
    /// </summary>
    /// <include file='..\doc\docs.xml' path='docs/members[@name="GMap"]/OnModifiedChanged/*'/>
    protected virtual void OnModifiedChanged(EventArgs e)
    {
      if (ModifiedChanged != null) ModifiedChanged(this, e);
    }

    internal bool MapSave {
      get { return mapSave; }
    }

    /// <summary>
    /// StateChanged fires only on a real change; Start, Stop and the run thread's end all set it,
    /// the last one from the worker thread.
    /// </summary>
    internal MapState State {
      get { return state; }
      set {
        if (state == value) return;
        state = value;
        OnStateChanged(EventArgs.Empty);
      }
    }

    /// <summary>
    /// Occurs when the <see cref='State'/> property is changed.
    /// </summary>
    /// <include file='..\doc\docs.xml' path='docs/members[@name="GMap"]/StateChanged/*'/>
    public event EventHandler StateChanged;

    /// <summary>
    /// Raises the <see cref='StateChanged'/> event.
    /// </summary>
    /// <include file='..\doc\docs.xml' path='docs/members[@name="GMap"]/OnStateChanged/*'/>
    protected virtual void OnStateChanged(EventArgs e)
    {
      if (StateChanged != null) StateChanged(this, e);
    }
  }
}
