/*
 * Declares the delegate signatures, the IGMapFormater interface, the structs and the state enums
 * that the map editor shares. ModuleCopy holds a module with a visibility flag. GroupCopy and
 * ConnectionCopy store a group or a connection with their members and endpoints given as string
 * names rather than object references. MapCopy gathers three lists of such entries.
 */
using System.Collections;
using System.Drawing;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
  //-------------------------------------------------------------------------------------------------
  #region Delegates
  internal delegate void ActivateCallBack(bool arg1,bool arg2);
  internal delegate void StringDelegate(string arg);
  internal delegate void VoidDelegate();
  #endregion

  //-------------------------------------------------------------------------------------------------
  #region Interfaces
  internal interface IGMapFormater
  {
    void Format();
  }
  #endregion

  //-------------------------------------------------------------------------------------------------
  #region Structures
  internal struct ModuleCopy
  {
    internal Jaldefen.Fennonia.Core.Module module;
    internal bool visible;
  }

  //-------------------------------------------------------------------------------------------------
  internal struct GroupCopy
  {
    internal string groupID;
    internal Point position;
    internal int orientation;
    /// <summary>
    /// Member modules are listed by name as strings, not by Module reference.
    /// </summary>
    internal string[] modules;
    internal bool visible;
  }

  //-------------------------------------------------------------------------------------------------
  internal struct ConnectionCopy
  {
    /// <summary>
    /// A connection is identified by the names of its output module and port and its input module
    /// and port. The points array holds its drawn path.
    /// </summary>
    internal string outModule,outPort,inModule,inPort;
    internal Point[] points;
    internal bool visible;
  }

  //-------------------------------------------------------------------------------------------------
  internal struct MapCopy
  {
    /// <summary>
    /// These ArrayLists hold object-typed elements, so code reading them must cast each element to
    /// its type.
    /// </summary>
    internal ArrayList modules,groups,connections;
  }
  #endregion

  //-------------------------------------------------------------------------------------------------
  #region Enums
  /// <summary>
  /// <c>MapState</c> - stav vylen aplikace.
  /// </summary>
  internal enum MapState
  {
    Idle,
    Running,
    Aborting
  }

  //-------------------------------------------------------------------------------------------------
  /// <summary>
  /// <c>DrawGraphics</c> - komu pat externizovan grafick obet.
  /// </summary>
  internal enum DrawGraphics
  {
    None,
    Connection,
    Selection
  }

  //-------------------------------------------------------------------------------------------------
  internal enum ModuleItems
  {
    None,
    OnlyModule,
    ModuleGroup
  }
  #endregion
}
