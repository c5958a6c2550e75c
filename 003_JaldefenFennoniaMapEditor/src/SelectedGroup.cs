/*
 * Tracks the selected modules, connections and control points of the map canvas in three lists.
 * Every selection method edits those lists and then calls ActivateItems, which enables or disables
 * the editor's edit commands. Click selection (ModifierSelection) and rubber-band selection
 * (StartMouseSelection, then repeated MouseSelection calls) both honour the Ctrl key. The Ctrl
 * rubber band XORs against the snapshot taken by StartMouseSelection, so that call must come
 * first. Move, Rotate and Remove act on the current lists, and Copy/Cut turn them into a MapCopy
 * of names, deep-copied modules and point arrays. Paste rebuilds the core model first and the
 * graphical objects last, renaming pasted items so no name is duplicated.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
  /// <summary>
  /// Represents group of selected object (modules,connections,controlpoints)
  /// </summary>
  public class SelectedGroup
  {    
    #region Attributes

    /// <summary>
    /// Related map
    /// </summary>
    private GMap gMap;

    /// <summary>
    /// List of selected modules
    /// </summary>
    private ArrayList gModules = new ArrayList(5);

    /// <summary>
    /// List of selected connections
    /// </summary>
    private ArrayList gConnections = new ArrayList(10);

    /// <summary>
    /// LIst of selected control points
    /// </summary>
    private ArrayList gControlPoints = new ArrayList(15);

    /// <summary>
    /// Cache of selected modules on beginning of the mouse selection
    /// </summary>
    private ArrayList lastGModules = new ArrayList();

    /// <summary>
    /// Cache of selected connections on beginning of the mouse selection
    /// </summary>
    private ArrayList lastGConnections = new ArrayList();

    /// <summary>
    /// Cache of selected control points on beginning of the mouse selection
    /// </summary>
    private ArrayList lastGControlPoints = new ArrayList();

    #endregion

    #region Constructor

    /// <summary>
    /// Creates selected group
    /// </summary>
    /// <param name="gMap"></param>
    internal SelectedGroup(GMap gMap)
    {
      this.gMap = gMap;
    }

    #endregion

    #region Public style selection

    /// <summary>
    /// Select specified module
    /// </summary>
    /// <param name="gModule"></param>
    internal void SelectModule(GModule gModule)
    {
      // The Contains check keeps each object in the list at most once, and ActivateItems runs only
      // when the list actually changed.
      if (!gModules.Contains(gModule))
      {
        gModules.Add(gModule);
        ActivateItems();
      }
    }
    
    /// <summary>
    /// Select specified connection
    /// </summary>
    /// <param name="gConnection"></param>
    internal void SelectConnection(GConnection gConnection)
    {
      // Same duplicate guard as for modules, so re-selecting an already selected connection does
      // not refresh the edit items.
      if (!gConnections.Contains(gConnection))
      {
        gConnections.Add(gConnection);
        ActivateItems();
      }
    }

    /// <summary>
    /// Select specified control point
    /// </summary>
    /// <param name="gControlPoint"></param>
    internal void SelectControlPoint(GControlPoint gControlPoint)
    {
      if (!gControlPoints.Contains(gControlPoint))
      {
        gControlPoints.Add(gControlPoint);
        ActivateItems();
      }
    }

    /// <summary>
    /// Unselect specified module
    /// </summary>
    /// <param name="gModule"></param>
    internal void UnselectModule(GModule gModule)
    {
      // Removing an object that is not in the list leaves the list unchanged, but ActivateItems
      // still runs.
      gModules.Remove(gModule);
      ActivateItems();
    }

    /// <summary>
    /// Unselect specified connection
    /// </summary>
    /// <param name="gConnection"></param>
    internal void UnselectConnection(GConnection gConnection)
    {
      gConnections.Remove(gConnection);
      ActivateItems();
    }

    /// <summary>
    /// Unselect specified control point
    /// </summary>
    /// <param name="gControlPoint"></param>
    internal void UnselectControlPoint(GControlPoint gControlPoint)
    {
      gControlPoints.Remove(gControlPoint);
      ActivateItems();
    }

    /// <summary>
    /// Select all modules, connections and control points.
    /// </summary>
    internal void SelectAll()
    {
      // Select modules
      foreach (GModule gm in gMap.Controls)
        if (!gModules.Contains(gm))
          gModules.Add(gm);
      
      // Select connections
      foreach (GConnection gc in gMap.GConnections)
      {
        // Select all control points
        for (int c = 0; c < gc.Count; c++)
          if (!gControlPoints.Contains(gc[c]))
            gControlPoints.Add(gc[c]);
        // Add connection to list
        if (!gConnections.Contains(gc))
          gConnections.Add(gc);
      }
      // Each connection's control points are added along with it, and ActivateItems runs once
      // after all three lists are filled rather than once per item.
      ActivateItems();
    }

    /// <summary>
    /// Unselect all modules, connections and control points.
    /// </summary>
    internal void UnselectAll()
    {            
      // The lists are now empty, so calling ActivateEditItems(false, None) directly gives the same
      // result ActivateItems would.
      gModules.Clear();
      gConnections.Clear();
      gControlPoints.Clear();
      
      // Deactivate editing 
      gMap.MapEditor.ActivateEditItems(false, ModuleItems.None);
    }   


    /// <summary>
    /// Works as selection of type NONE when CTRL is not pressed or selection CTRL when pressed.
    /// </summary>
    /// <param name="obj"></param>
    internal void ModifierSelection(object obj)
    {
      // Picks the one list that matches the object's runtime type; an object of any other type
      // returns at once, leaving the selection and edit items untouched.
      ArrayList list;
      if (obj is GModule)
        list = this.gModules;
      else if (obj is GConnection)
        list = this.gConnections;
      else if (obj is GControlPoint)
        list = this.gControlPoints;      
      else
        return;

      // With Ctrl held, only the clicked object's membership is toggled, and the other selected
      // objects stay as they are.
      if ((Control.ModifierKeys & Keys.Control) != 0)
      {
        if (list.Contains(obj))
          list.Remove(obj);
        else 
          list.Add(obj);
      }
      else
      {
        // Without Ctrl, clicking an object that is already selected keeps the whole selection, for
        // example so the group can be dragged. Clicking an unselected object replaces every list
        // with just that object.
        if (!list.Contains(obj))
        {
          gModules.Clear();
          gConnections.Clear();
          gControlPoints.Clear();
          list.Add(obj);
        }
      }

      ActivateItems();
    }

    #endregion

    #region Mouse selection

    /// <summary>
    /// Assign current list of selected items (modules, connections and control points)
    /// </summary>
    internal void StartMouseSelection()
    {
      // Takes new ArrayList copies instead of references because the live lists keep changing
      // during the drag. MouseSelection_CTRL compares against this start-of-drag state on every
      // call.
      lastGModules = new ArrayList(gModules);
      lastGConnections = new ArrayList(gConnections);
      lastGControlPoints = new ArrayList(gControlPoints);
    }

    /// <summary>
    /// Selects each module, connection and control point withing current mouse selection (type - NONE)  
    /// </summary>
    private void MouseSelection_NONE(int x1, int y1, int x2, int y2)
    {
      // Control points are tested in scroll-adjusted coordinates, while modules and port pins are
      // tested against the raw rectangle. WinForms reports AutoScrollPosition as negative when
      // scrolled, so with the view scrolled 100 pixels right and x1 = 50, gx1 becomes 50 - (-100)
      // = 150. Every test assumes x1 <= x2 and y1 <= y2; otherwise nothing matches.
      int gx1 = x1 - gMap.AutoScrollPosition.X;
      int gx2 = x2 - gMap.AutoScrollPosition.X;
      int gy1 = y1 - gMap.AutoScrollPosition.Y;
      int gy2 = y2 - gMap.AutoScrollPosition.Y;

      foreach(GModule gm in this.gMap.Controls)
      {
        // A module counts only if it lies wholly inside the rectangle. Modules outside are
        // removed, so after each call the selection equals exactly what the current rectangle
        // covers.
        if (gm.Left >= x1 && gm.Top >= y1 && gm.Right <= x2 && gm.Bottom <= y2)      
        {
          if (!gModules.Contains(gm))
            gModules.Add(gm);
        }
        else
          gModules.Remove(gm);
      }
                      
      foreach(GConnection gc in this.gMap.GConnections)
      {      
        // switcher stays true only while every control point of this connection lies inside. A
        // connection with no control points passes this test and then depends on its two pins
        // alone.
        bool switcher = true;

        //control points
        for(int c = 0; c<gc.Count; c++)
        {   
          if (gc[c].X >= gx1 && gc[c].X <= gx2 && gc[c].Y >= gy1 && gc[c].Y <= gy2)    
          {
            if (!gControlPoints.Contains(gc[c]))
              gControlPoints.Add(gc[c]);
          }
          else          
          {
            gControlPoints.Remove(gc[c]);
            switcher = false;
          }
        }

        // The pin positions are compared against the unadjusted rectangle, like module bounds.
        // Both ends must be inside and all control points covered before the connection is
        // selected.
        Point inPoint = gc.GInPort.PinOnMap;
        Point outPoint = gc.GOutPort.PinOnMap;

        //connections
        if (switcher && inPoint.X >= x1 && inPoint.X <= x2 && inPoint.Y >= y1 && inPoint.Y <= y2 && 
          outPoint.X >= x1 && outPoint.X <= x2 && outPoint.Y >= y1 && outPoint.Y <= y2)
        {
          if (!gConnections.Contains(gc))
            gConnections.Add(gc);
        }
        else
          gConnections.Remove(gc);
      } 
    }

    /// <summary>
    /// Selects each module, connection and control point withing current mouse selection (type CTRL).  
    /// </summary>
    private void MouseSelection_CTRL(int x1, int y1, int x2, int y2)
    {
      bool comparer1,comparer2;

      Point inPort;
      Point outPort;

      int gx1 = x1 - gMap.AutoScrollPosition.X;
      int gx2 = x2 - gMap.AutoScrollPosition.X;
      int gy1 = y1 - gMap.AutoScrollPosition.Y;
      int gy2 = y2 - gMap.AutoScrollPosition.Y;

      foreach(GModule gm in gMap.Controls)
      {   
        // XOR against the snapshot flips membership for items inside the rectangle. A module
        // selected at drag start and now inside gives true ^ true = false and is removed. An
        // unselected module inside gives false ^ true and is added. Items outside keep their
        // start-of-drag state.
        if (lastGModules.Contains(gm) ^ (gm.Left >= x1 && gm.Top >= y1 && gm.Right <= x2 && gm.Bottom <= y2))        
        {
          if (!gModules.Contains(gm))
            gModules.Add(gm);
        }
        else
          gModules.Remove(gm);
      }

      foreach(GConnection gc in this.gMap.GConnections)
      {      
        // comparer2 starts true and is ANDed with each point's inside test, so it ends true only
        // when all of the connection's control points are inside, or when it has none.
        comparer2 = true;
        for(int c = 0; c<gc.Count; c++)
        {
          comparer1 = gc[c].X >= gx1 && gc[c].X <= gx2 && gc[c].Y >= gy1 && gc[c].Y <= gy2;
          comparer2 &= comparer1; 
          // Each control point is toggled against its own start-of-drag state, independently of
          // whether its connection ends up selected.
          if (lastGControlPoints.Contains(gc[c]) ^ comparer1)
          {
            if (!gControlPoints.Contains(gc[c]))
              gControlPoints.Add(gc[c]);
          }
          else         
            gControlPoints.Remove(gc[c]);           
        }

        inPort = gc.GInPort.PinOnMap;
        outPort = gc.GOutPort.PinOnMap;
        //connections
        if (lastGConnections.Contains(gc) ^ (comparer2 && inPort.X >= x1 && inPort.X <= x2 && inPort.Y >= y1 && inPort.Y <= y2 &&
          outPort.X >= x1 && outPort.X <= x2 && outPort.Y >= y1 && outPort.Y <= y2))
        {
          if (!gConnections.Contains(gc))
            gConnections.Add(gc);
        }
        else
          gConnections.Remove(gc);
      }  
    }

    /// <summary>
    /// Selects each module, connection and control point withing current mouse selection (type NONE or CTRL).  
    /// </summary>
    internal void MouseSelection(int x1, int y1, int x2, int y2)
    {
      // Ctrl is read on every call, so pressing or releasing it mid-drag switches mode on the next
      // mouse update.
      if ((Control.ModifierKeys & Keys.Control) != 0)
        MouseSelection_CTRL(x1, y1, x2, y2);
      else
        MouseSelection_NONE(x1, y1, x2, y2);
      
      ActivateItems();      
    }
    #endregion

    #region Moving

    /// <summary>
    /// Moves control point in direction (if not selected as well).
    /// </summary>
    /// <param name="gControlPoint">Moving control point</param>
    /// <param name="plain">Plain index</param>
    /// <param name="offset">Offset</param>    
    private void MoveInDirection(GControlPoint gControlPoint, int plain, Size offset)
    {
      // Selected points are skipped because Move already shifts every selected control point by
      // the full offset, and moving them here too would double the shift. plain 0 applies only the
      // vertical part of the offset; any other value applies only the horizontal part.
      if (!gControlPoints.Contains(gControlPoint))
      {
        if (plain == 0)        
          gControlPoint.Y += offset.Height;
        else        
          gControlPoint.X += offset.Width;                      
      }
    }

    /// <summary>
    /// Moves control points which are adjacent to the specified module - in direction of associated connection.
    /// </summary>
    /// <param name="gModule">Adjancent module</param>
    /// <param name="offset">Moving offset</param>
    private void MoveAdjancetControlPoints(GModule gModule, Size offset)
    {
      GPort gPort;
      int plain;
      GConnection gConnection;

      foreach(Control gGroup in gModule.Controls)
      {   
        if (gGroup is GPort)
        {
          gPort = gGroup as GPort;
          // Converts the port's position into an axis index. A value of -1 uses the module's
          // orientation alone; otherwise the position and orientation are summed. For example,
          // position 1 with orientation 3 gives (1 + 3) % 2 = 0, so only the vertical offset is
          // applied.
          plain = (int)gPort.Port.Position;
          if (plain == -1)
            plain = gModule.Orientation % 2;
          else
            plain = (plain + (int)(gModule.Orientation)) % 2;
        
          // For an in port, only the last control point of its single linked connection is
          // adjusted. For an out port, the first control point of every attached connection is
          // adjusted. The Count > 0 checks keep empty paths from being indexed.
          if (gPort is GInPort)
          {              
            gConnection = ((GInPort)gPort).Link;
            if (gConnection != null && gConnection.Count > 0)
              MoveInDirection(gConnection[gConnection.Count-1], plain, offset);
          }
          else
          {
            foreach(object go in ((GOutPort)gPort).GConnections)
            {              
              gConnection = (GConnection)go;
              if (gConnection.Count > 0)          
                MoveInDirection(gConnection[0], plain, offset);
            }                     
          }
        }
      } 
    }

    /// <summary>
    /// Move all modules, control points and connections (while moving module) in selected group.
    /// </summary>
    /// <param name="offset">Moving offset</param>    
    internal void Move(Size offset)
    {   
      //module move
      foreach(GModule gm in gModules)
      {
        //move module
        gm.Location += offset; 

        //move contorl points
        if (gMap.MapEditor.MoveAdjancetControlPoints)
          MoveAdjancetControlPoints(gm, offset);
      }

      //control point move
      foreach (GControlPoint gcp in gControlPoints)
        gcp.Point += offset;
      
      // Refresh runs once after all modules and points have moved, not once per object.
      gMap.Refresh();      
    }

    /// <summary>
    /// Rotate module back according to the clock
    /// </summary>    
    internal void Rotate()
    {
      // Redrawing is suppressed while each orientation changes and is re-allowed only after the
      // loop.
      gMap.RefreshAllow = false;
      int rotation;
      
      // module rotate
      foreach (GModule gm in this.gModules)
      {
        // Steps each orientation down by one and wraps around within 0..3, so 2 becomes 1 and 0
        // becomes 3.
        rotation = gm.Orientation - 1;
        if (rotation < 0)
          rotation = 3;
        gm.Orientation = rotation;
      } 

      gMap.RefreshAllow = true;           
    }

    #endregion   

    #region Removing

    /// <summary>
    /// Remove selected ModuleGroup construct - object, control point, connection.
    /// </summary>    
    internal void Remove()
    {
      // Removes control points first, then connections, then modules. Each failure is shown in an
      // error dialog and the loop goes on with the next item.
      gMap.RefreshAllow = false;
      Exception ex;
      
      //control point removing
      foreach(GControlPoint gc in gControlPoints)
      {
        try
        {
          gMap.RemoveControlPoint(gc);
        }
        catch (Exception e)
        { 
          ex = e;
          MapEditor.ErrorDialog(gMap.MapEditor, ex, ExceptionState.Error);
        }
      }                  

      //connection removing
      foreach(GConnection gcs in gConnections)
      {
        try
        {          
          gMap.RemoveConnection(gcs);          
        }
        catch (Exception e)
        {
          ex = e;
          MapEditor.ErrorDialog(gMap.MapEditor, ex, ExceptionState.Error);
        }           
      }

      //object removing
      foreach(GModule gm in gModules)
      {
        try
        {          
          gMap.RemoveModule(gm);          
        }
        catch (Exception e)
        {
          ex = e;
          MapEditor.ErrorDialog(gMap.MapEditor, ex, ExceptionState.Error);
        }
      }

      // The lists are cleared even if some removals failed, so no removed or failed item stays
      // selected.
      gConnections.Clear();
      gControlPoints.Clear();
      gModules.Clear();
      
      gMap.RefreshAllow = true;
      
      // Refreshes the edit items for the now empty selection, which disables them.
      ActivateItems();      
    }      

    #endregion

    #region Clipboard

    /// <summary>
    /// Remove selected objects (Module, Connection, Controlpoint) from map - Cut to clipboard- and save it to returning object.
    /// </summary>    
    /// <returns>Returns MapCopy</returns>
    internal MapCopy Cut()
    {
      // Copy must run first because Remove clears the selection lists that Copy reads.
      MapCopy map = Copy();      
      Remove();
      return map;      
    }

    /// <summary>
    /// Copy the specified module group with its inner modules, subgroups and connections into the map copy.
    /// </summary>
    /// <returns></returns>
    private GroupCopy CopyModuleGroup(ModuleGroup moduleGroup, MapCopy mapCopy)
    {
      // Group entries default to invisible. The caller marks only a top-level selected group
      // visible, so on Paste the nested members are rebuilt in the model without their own
      // graphical module.
      GroupCopy gc = new GroupCopy();
      gc.groupID = moduleGroup.Name;
      gc.position=moduleGroup.Position;
      gc.orientation=moduleGroup.Orientation;
      gc.modules=new string[moduleGroup.Modules.Count];
      gc.visible = false;

      int i =0;
      foreach(Module m in moduleGroup.Modules) 
      {
        gc.modules[i++] = m.Name;
        if (m.isGroup)
        {
          // Recurses into nested groups. Each inner group is added to mapCopy.groups before its
          // enclosing group, which the caller adds after this returns, so Paste creates inner
          // groups first and their new names are known when the outer group is built.
          GroupCopy g = CopyModuleGroup(m as ModuleGroup, mapCopy);
          g.visible = false;
          mapCopy.groups.Add(g);
        }
        else
        {
          try
          {
            //module copy            
            ModuleCopy mc = new ModuleCopy();            
            // Members are deep-copied into mapCopy.modules as invisible entries, so Paste can map
            // their names through nameRecognizer when it creates the group.
            mc.module =m.DeepCopy();
            mc.visible=false;
            mapCopy.modules.Add(mc);            

            //connection copy
            foreach (InPort p in m.InPorts)
            { 
              // Only in ports that have a link and fail the group's ContainsInPort check produce a
              // connection entry. Unlike Copy, every control point of the path is stored here, not
              // just selected ones.
              if (p.Link != null && !moduleGroup.ContainsInPort(p))
              {
                try
                {
                  ConnectionCopy cc = new ConnectionCopy();
                  cc.inModule = p.Owner.Name;
                  cc.inPort = p.Name;
                  cc.outModule = p.Link.Owner.Name;
                  cc.outPort = p.Link.Name;
                  cc.visible=false;
                  // The point array is sized from p.Path.Count and filled in path order.
                  cc.points = new Point[p.Path.Count];
                  for (int s=0; s<p.Path.Count; s++)
                    cc.points[s] = ((ControlPoint)p.Path[s]).Point;
                  mapCopy.connections.Add(cc);
                }
                catch (Exception e)
                {
                  Exception ex = e; 
                  MapEditor.ErrorDialog (gMap.MapEditor, ex, ExceptionState.Error);
                }
              }
            }
          }
          catch (Exception e)
          {
            Exception ex = e;
            MapEditor.ErrorDialog (gMap.MapEditor, ex, ExceptionState.Error);
          }
        }
      }

      return gc;
    }

    /// <summary>
    /// Copy all selected objects from map.
    /// </summary>
    /// <returns></returns>
    internal MapCopy Copy()
    {
      // All three lists are created empty, so Paste can iterate them even when nothing was
      // selected.
      MapCopy map = new MapCopy();
      map.modules =  new ArrayList ();
      map.groups=new ArrayList();
      map.connections = new ArrayList();      

      //copy group
      foreach(GModule gm in gModules)
      {        
        try
        {
          //is module
          if (gm.Module.isGroup)
          {
            GroupCopy gc = CopyModuleGroup(gm.Module as ModuleGroup, map);
            gc.visible=true;
            map.groups.Add(gc);
          }
          else
          {
            //module copy     
            ModuleCopy mc = new ModuleCopy();
            // The module is deep-copied so later edits on the map do not change the clipboard
            // contents.
            mc.module = (Module)gm.Module.DeepCopy();
            mc.visible = true;
            map.modules.Add(mc);
          }
        }
        catch (Exception e)
        {
          Exception ex = e;
          MapEditor.ErrorDialog (gMap.MapEditor, ex, ExceptionState.Error);
        }
      }            

      //connection copy
      foreach (GConnection gcon in gConnections)
      {          
        try 
        {
          //connection copy
          ConnectionCopy cc = new ConnectionCopy();
          // The connection is stored by module and port names rather than object references, so
          // Paste can remap the names to the renamed pasted modules.
          cc.inModule = gcon.GInPort.InPort.Owner.Name;
          cc.inPort = gcon.GInPort.InPort.Name;
          cc.outModule = gcon.GOutPort.OutPort.Owner.Name;
          cc.outPort = gcon.GOutPort.OutPort.Name;
          cc.visible=true;
          //contorol point
          ArrayList points = new ArrayList();
          // Only control points that are themselves selected are kept. A connection with three
          // points of which one is selected is copied with a single point.
          for (int s=0; s<gcon.Count; s++)
          {
            if (gControlPoints.Contains(gcon[s]))
              points.Add(gcon[s].Point);
          }
          cc.points = points.ToArray(typeof(Point)) as Point[];
          map.connections.Add(cc);          
        }
        catch (Exception e)
        {
          Exception ex = e;
          MapEditor.ErrorDialog (gMap.MapEditor, ex, ExceptionState.Error);
        }
      }
      return map;
    }

    /// <summary>
    /// Vloží objekty (Module, Connection, GControlPoint) do mapy -Paste z clipboardu.
    /// </summary>
    /// <param name="mapCopy">Kopie mapy z clipboardu</param>
    internal void Paste(MapCopy mapCopy)
    {
      // Redrawing stays off until every model and graphical object has been created.
      gMap.RefreshAllow = false;

      // The previous selection is cleared so that only the pasted items end up selected.
      UnselectAll();
      // Starts at Int32.MaxValue and takes the minimum X and Y over visible modules and groups
      // only, giving the top-left corner of what the user copied.
      Point origin = new Point(Int32.MaxValue, Int32.MaxValue);
      
      //moudles
      foreach(ModuleCopy mc in mapCopy.modules)
      {
        if (mc.visible)
        {
          if (mc.module.Position.X < origin.X)
            origin.X =mc.module.Position.X;
          if (mc.module.Position.Y < origin.Y)
            origin.Y = mc.module.Position.Y;
        }
      }
      //groups
      foreach(GroupCopy gc in mapCopy.groups)
      {
        if (gc.visible)
        {
          if (gc.position.X < origin.X)
            origin.X =gc.position.X;
          if (gc.position.Y < origin.Y)
            origin.Y = gc.position.Y;
        }
      }
      
      // Turns the corner into an offset that, added to each position, moves that corner to
      // AutoScrollPosition. With a corner of (200,150) and AutoScrollPosition (-50,0), the offset
      // is (-250,-150), so a module at (260,150) lands at (10,0).
      origin = gMap.AutoScrollPosition-(Size)origin;            
      // Maps each name stored in the copy to the name actually used after duplicates were renamed.
      // Connections and groups look their members up here.
      Hashtable nameRecognizer = new Hashtable(100);

      //Module paste
      foreach (ModuleCopy mc in mapCopy.modules)
      {
        try
        {
          //Module
          Module m = (Module)mc.module.DeepCopy();
          m.Position = m.Position + (Size)origin;          

          // The module is renamed before it is added to the model. Invisible entries, such as
          // group members, get a model module but no graphical GModule.
          gMap.ModuleMap.RenameToNonDuplicateName(m, m.Name, true);
          gMap.ModuleMap.AddModule(m);

          if (mc.visible)
          {
            GModule gm = gMap.AddModule(m);
            SelectModule(gm);            
          }

          // Keyed by the name in the copy, so connection and group entries that refer to that old
          // name resolve to the new one.
          nameRecognizer.Add(mc.module.Name, m.Name);
        }
        catch (Exception e)
        {
          Exception ex = e;
          MapEditor.ErrorDialog (gMap.MapEditor, ex, ExceptionState.Error);
        }
      }

      // Works on a copy of the list because matched entries are removed from it.
      ArrayList connections =new ArrayList(mapCopy.connections);
      ArrayList toRestore = new ArrayList(30);
      //Connections paste
      bool foundNew;
      // After each successful connection, the foreach breaks, because removing from a list being
      // enumerated would invalidate the enumerator. The do-while then restarts the scan and ends
      // after a pass that finds nothing. Entries whose modules were not pasted, or whose ports do
      // not exist, stay in the list and are never connected.
      do
      {
        foundNew=false;
        foreach (ConnectionCopy cc in connections)
        {
          try
          {
            //rename
            string inName = nameRecognizer[cc.inModule] as string;
            string outName = nameRecognizer[cc.outModule] as string;

            //prepojenie
            if (inName != null && outName != null)
            {
              Jaldefen.Fennonia.Core.Module ownerIn = this.gMap.ModuleMap.GetModule(inName);
              Jaldefen.Fennonia.Core.Module ownerOut = this.gMap.ModuleMap.GetModule(outName);
              if (ownerOut.ContainsOutPort(cc.outPort) && ownerIn.ContainsInPort(cc.inPort)) 
              {
                Jaldefen.Fennonia.Core.InPort pin = ownerIn.GetInPort(cc.inPort);
                Jaldefen.Fennonia.Core.OutPort pout = ownerOut.GetOutPort(cc.outPort);    
                // The connection goes into the model first. Its control points are added to the in
                // port's path, shifted by the same offset as the modules.
                gMap.ModuleMap.AddConnection(pout, pin);
                
                // add control points  
                foreach (Point point in cc.points)            
                  pin.Path.Add(new ControlPoint(point + (Size)origin)); 
                
                // Visible connections are queued and get their graphical objects only at the end,
                // after all groups have been created.
                if (cc.visible)
                  toRestore.Add(new object[]{ownerIn,ownerOut,pin,pout});                
                
                connections.Remove(cc);
                foundNew=true;
                break;
              }
            }
          }
          catch (Exception e)
          {
            Exception ex = e;
            MapEditor.ErrorDialog (gMap.MapEditor, ex, ExceptionState.Error);
          }     
        }        
      }while (foundNew);      

      //GroupModule paste
      foreach (GroupCopy gc in mapCopy.groups)
      {
        try
        {
          // Maps each member's old name to its pasted name; a name missing from nameRecognizer
          // yields null.
          string[] ids = new string [gc.modules.Length];
          for (int i = 0; i < gc.modules.Length; i++)
            ids[i] = nameRecognizer[gc.modules[i]] as string;
          
          string name = gMap.ModuleMap.FindNonDupliciteName(gc.groupID, true); 
          Jaldefen.Fennonia.Core.ModuleGroup mg = gMap.ModuleMap.CreateGroup(name,ids);
          // Records the group's new name so that an enclosing group, which comes later in
          // mapCopy.groups, can find it as a member.
          nameRecognizer[gc.groupID] = name;
          
          // Groups are shifted by the same offset as modules and keep their copied orientation.
          mg.Position = gc.position + (Size)origin;          
          mg.Orientation = gc.orientation;

          if (gc.visible)
          {
            GModule gm = gMap.AddModule(mg);
            SelectModule(gm);
          } 
        }
        catch (Exception e)
        {
          Exception ex = e;
          MapEditor.ErrorDialog (gMap.MapEditor, ex, ExceptionState.Error);
        }
      }      

      // Each entry holds {in module, out module, in port, out port}. The graphical ports are found
      // through the modules' GModules, and a GConnection is built between them and selected.
      foreach (object[] objs in toRestore)
      {        
        GInPort gin = gMap.FindModule(objs[0] as Jaldefen.Fennonia.Core.Module).FindPort(objs[2] as Jaldefen.Fennonia.Core.Port) as GInPort;
        GOutPort gout = gMap.FindModule(objs[1] as Jaldefen.Fennonia.Core.Module).FindPort(objs[3] as Jaldefen.Fennonia.Core.Port) as GOutPort;
        GConnection gc =  new GConnection(gMap, gout, gin);
        gMap.GConnections.Add(gc);              
                                
        SelectConnection(gc);                  
        
        // Graphical control points are built from the in port's path, which already holds the
        // shifted points added while connecting. Each one is selected along with its connection.
        foreach (Jaldefen.Fennonia.Core.ControlPoint cp in (objs[2] as Jaldefen.Fennonia.Core.InPort).Path)
        {
          // add graphical control points          
          GControlPoint gcp =  new GControlPoint(gc, cp);
          gc.Add(gcp);          
          SelectControlPoint(gcp);
        }
      }    

      gMap.RefreshAllow = true;
    }
    #endregion

    #region ModuleGroup methods

    /// <summary>
    /// Create group of modules.
    /// </summary>
    internal void CreateGroup()
    {
      try
      {
        // Collects the names of every selected module, groups included. A failure is reported, and
        // ReconstructMap still runs afterwards.
        string[] ids = new string[gModules.Count];
        for (int i = 0; i < gModules.Count; i++)
        {
          GModule gm = gModules[i] as GModule;
          ids[i]= gm.Module.Name;
        }
        string name = gMap.ModuleMap.FindNonDupliciteName("Group", false);       
        gMap.ModuleMap.CreateGroup(name,ids);
      }
      catch(Exception e)
      {
        Exception ex = e;
        MapEditor.ErrorDialog(gMap.MapEditor, ex, ExceptionState.Error);
      }
      gMap.ReconstructMap();
    }

    /// <summary>
    /// Dispose a group to modules.
    /// </summary>
    internal void DisposeGroup()
    {    
      // Only selected modules that are groups are dissolved. Each failure is reported on its own,
      // so one failure does not stop the rest.
      for (int i = 0; i < gModules.Count; i++)
      {
        try
        {
          GModule gm = gModules[i] as GModule;
          if (gm.Module.isGroup)
            gMap.ModuleMap.DisposeGroup(gm.Module.Name);
        }
        catch (Exception e)
        {
          MapEditor.ErrorDialog(gMap.MapEditor, e, ExceptionState.Error);
        }
      }
      // Runs once after all groups are processed, whether or not any disposal succeeded.
      gMap.ReconstructMap();
    }
    #endregion

    #region Others methods

    /// <summary>
    /// Test if object is any only object in SelectedGroup.
    /// </summary>
    internal bool IsOnlySelected(object obj)
    {
      if (obj is GModule)
      { 
        // True only when the selection holds exactly one item in total and that item is obj. Any
        // other type of object returns false.
        return gModules.Count == 1 && gConnections.Count==0 && gControlPoints.Count==0 && gModules.Contains(obj);
      }
      else if (obj is GConnection)
      {
        return gModules.Count == 0 && gConnections.Count == 1 && gControlPoints.Count==0 && gConnections.Contains(obj);
      }
      else if (obj is GControlPoint)
      {
        return gModules.Count == 0 && gConnections.Count==0 && gControlPoints.Count==1 && gControlPoints.Contains(obj);
      }
      return false;
    }

    /// <summary>
    /// A single selected group enables the ModuleGroup items, and any other non-empty module
    /// selection enables OnlyModule items. With no modules selected, the items are enabled only if
    /// a connection or control point is selected.
    /// </summary>
    internal void ActivateItems()
    {
      if (gModules.Count > 0) 
      {
        //ungroup
        if (gModules.Count == 1 && ((GModule)gModules[0]).Module is ModuleGroup)
          gMap.MapEditor.ActivateEditItems(true,ModuleItems.ModuleGroup);
        else 
          gMap.MapEditor.ActivateEditItems(true,ModuleItems.OnlyModule);      
      }
      else
      {            
        gMap.MapEditor.ActivateEditItems(gConnections.Count > 0 || gControlPoints.Count > 0,ModuleItems.None);        
      }
    }

    /// <summary>
    /// Vrátí počátek celé skupiny.
    /// </summary>
    /// <returns></returns>
    internal System.Drawing.Point GetOrigin()
    {
      // Starts from the map's size. With nothing selected the result is (Width, Height); with only
      // connections selected, nothing lowers it, because connections themselves are not examined.
      Point origin = new Point(gMap.Width, gMap.Height);

      // Control points are examined only when no module is selected; otherwise only module Left
      // and Top count.
      if (gModules == null || gModules.Count == 0)
      {
        // there are connections and control points only
        foreach (GControlPoint cp in gControlPoints)
        {
          if (cp.X < origin.X)
            origin.X = cp.X;
          
          if (cp.Y < origin.Y)
            origin.Y = cp.Y;
        }
      }
      else
      {
        // modules
        foreach(GModule gm in gModules)
        {
          if (gm.Left < origin.X)
            origin.X = gm.Left;
          
          if (gm.Top < origin.Y)
            origin.Y = gm.Top;
        }
      }
      
      return origin;
    }    

    #endregion

    #region Properties

    /// <summary>
    /// The properties return the live lists, not copies. Changes made through them alter the
    /// selection directly without calling ActivateItems.
    /// </summary>
    internal ArrayList GetModules
    {
      get
      {
        return gModules;
      }
    }

    internal ArrayList GetConnections
    {
      get
      {
        return gConnections;
      }
    }

    internal ArrayList GetControlPoints
    {
      get
      {
        return gControlPoints;
      }
    }

    #endregion
  }
}
