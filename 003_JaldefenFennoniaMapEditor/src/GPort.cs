using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
  /// <summary>
  /// Abstract class represents port displayed on mteModuleMap.
  /// </summary>
  public abstract class GPort: Control
  {
    /// <summary>
    /// Side length in pixels; ports are square and the size is fixed in the constructor.
    /// </summary>
    internal const int SIZE = 11;

    protected Core.Port port;
    protected Bitmap defaultImage;
    protected Bitmap image;
    protected ToolTip toolTip;
    protected int imageOrientation;
    protected string portID;
    protected GModule gModule;

    public Point pinPoint;


    /// <summary>
    /// For detecting which and in what order were ports assigned to processing units.
    /// </summary>
    protected int assignedOrder = -1;
    /// <summary>
    /// Stays -1 until an order is assigned.
    /// </summary>
    public int AssignedOrder
    {
      get { return this.assignedOrder; }
      set { this.assignedOrder = value; }
    }
    
    protected int assignedPosition = -1;
    public int AssignedPosition
    {
      get { return this.assignedPosition; }
      set { this.assignedPosition = value; }
    }

    internal GPort(GModule gModule, Core.Port port)
    {
      this.TabStop = false;
      this.AllowDrop = true;

      this.port = port;
      this.gModule = gModule;

      this.Width = SIZE;
      this.Height = SIZE;

      // Double-buffered user painting, so redrawing a port during drags does not flicker.
      this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

      this.portID = gModule.Module.GetInternalPortID(port);
      this.toolTip = new ToolTip();
      this.UpdateType();

      // Until the module raises this event, the image field stays unset and the port has nothing
      // to paint.
      this.gModule.OnOrientationChangedEvent += new GModule.OrientationChangedCallBack(this.OnOrientationChanged);
    }

    protected override void OnPaint(PaintEventArgs evn)
    {
      evn.Graphics.DrawImageUnscaled(this.image, 0, 0);
    }

    /// <summary>
    /// Its important to unregister from the module's event. If not, there could be unwanted memory leaks.
    /// </summary>
    /// <param name="disposing">True is Dispose() is called, false if destructor was called.</param>
    protected override void Dispose(bool disposing)
    {
      // A new delegate instance unsubscribes the one added in the constructor, because delegate
      // equality compares target and method.
      if (disposing)
        this.gModule.OnOrientationChangedEvent -= new GModule.OrientationChangedCallBack(this.OnOrientationChanged);
      base.Dispose(disposing);
    }

    /// <summary>
    /// Update tool tip's text about port.
    /// </summary>
    internal void UpdateType()
    {
      string description;
      description = Core.PortInfoAttribute.GetDescriptionByName(this.gModule.Module.GetType(), this.port.Name);

      // Tooltip reads "ID (Type)", with the attribute description after a blank line when one
      // exists.
      if (description != null)
        this.toolTip.SetToolTip(this, this.portID + " (" + this.port.PortTypeName + ")\n\n" + description);
      else
        this.toolTip.SetToolTip(this, this.portID + " (" + this.port.PortTypeName + ")");
    }

    /// <summary>
    /// Method for updating port on module after changing module properties
    /// </summary>
    /// <param name="left">This port's new X coordinate</param>
    /// <param name="top">This port's new Y coordinate</param>
    /// <param name="pinX">This port's new pin X coordinate</param>
    /// <param name="pinY">This port's new pin Y coordinate</param>
    internal void SetPosition(int left, int top, int pinX, int pinY)
    {

      this.Left = left;
      this.Top = top;

      this.pinPoint.X = pinX;
      this.pinPoint.Y = pinY;
    }

    /// <summary>
    /// When module orientation changes, method for rotating port's image must be implemented.
    /// </summary>
    /// <param name="moduleOrientation"></param>
    protected abstract void OnOrientationChanged(int moduleOrientation);

    internal GModule GModule
    {
      get { return gModule; }
    }

    internal Port Port
    {
      get { return port; }
    }

    // return new Point based on rotation of module
    internal Point PinOnMap
    {
      // Adds up the pin offset inside the port, the port offset inside the module and the module
      // offset on the map. For example, pin (5,0), port (20,3) and module (100,50) give (125,53).
      get { return pinPoint + (Size)this.Location + (Size)this.gModule.Location; }
    }

    public static explicit operator Point(GPort p)
    {
      return p.PinOnMap;
    }
  }

  /// <summary>
  /// Port with possibility to start connecting.
  /// </summary>
  public class GOutPort : GPort
  {
    //connections this port is connected to
    private ArrayList gConnections = new ArrayList();

    internal GOutPort(GModule gModule, OutPort outPort)
      : base(gModule, outPort)
    {
      string ico;

      if (outPort.EvokeUpdate)
        ico = "port_ra.bmp";
      else
        ico = "port_rn.bmp";

      // The bitmap is loaded as an embedded resource next to the runtime type, so subclasses need
      // their own copies.
      defaultImage = new Bitmap(this.GetType(), ico);
    }

    protected override void OnMouseDown(MouseEventArgs evn)
    {
      // A blocked map ignores presses, so no drag can start.
      if (this.gModule.GMap.Blocked)
      {
        return;
      }

      // Left drag offers Link to make a connection. Right drag offers Move to reorder ports on the
      // module.
      if (evn.Button == MouseButtons.Left)
        this.DoDragDrop(this, DragDropEffects.Link);

      if (evn.Button == MouseButtons.Right)
        this.DoDragDrop(this, DragDropEffects.Move);
    }

    /// <summary>
    /// Sets port's orientation when module orientation changes.
    /// </summary>
    protected override void OnOrientationChanged(int moduleOrientation)
    {
      // Rotates a fresh copy of the default image each time, so repeated orientation changes do
      // not add up.
      this.image = (Bitmap)this.defaultImage.Clone();

      int rotation = (int)this.port.Position;

      // Position -1 follows the module orientation alone. Otherwise, for example, position 1 with
      // orientation 0 gives (1+0+2)%4 = 3, a 270 degree turn. 0 leaves the image unrotated.
      if (rotation == -1)
        rotation = moduleOrientation;
      else
        rotation = ((rotation + moduleOrientation) + 2) % 4;

      switch (rotation)
      {
        case 1:
          this.image.RotateFlip(RotateFlipType.Rotate90FlipNone);
          break;
        case 2:
          this.image.RotateFlip(RotateFlipType.Rotate180FlipNone);
          break;
        case 3:
          this.image.RotateFlip(RotateFlipType.Rotate270FlipNone);
          break;
      }
    }

    protected override void OnDragDrop(DragEventArgs evn)
    {
      if (evn.Data.GetDataPresent(typeof(GInPort)))
      {// automatic connection between modules
        GInPort gPort = (GInPort)evn.Data.GetData(typeof(GInPort));
        
        try
        {
          this.gModule.GMap.AddConnection(this, gPort);
        }
        catch (FennoniaException idbException)
        {
          MapEditor.ErrorDialog(this.gModule.GMap.MapEditor, idbException, ExceptionState.Information);
        }
      }
      // Always refreshes, even when the connection fails, to wipe the preview line drawn during
      // the drag.
      this.gModule.GMap.Refresh(true);
    }

    protected override void OnDragEnter(DragEventArgs evn)
    {
      // Note: evn.AllowedEffect indicates the effect source is allowing
      // evn.Effect indicates the effect the target is allowing.

      if (this.gModule.GMap.MapEditor.ActiveMdiChild == this.gModule.GMap)
      {
        // Effect becomes Link only when the map reports the ports as connectable. The preview line
        // is drawn either way, always from the output pin to the input pin.
        if ((evn.AllowedEffect & DragDropEffects.Link) != 0)
        {
          if (evn.Data.GetDataPresent(typeof(GInPort)))
          {
            GInPort gInPort = (GInPort)evn.Data.GetData(typeof(GInPort));
            try
            {
              // if ports are connectable, show the union cursor
              if (this.gModule.GMap.ModuleMap.IsConnectable(
                (OutPort)this.port, gInPort.InPort))
                evn.Effect = DragDropEffects.Link;
            }
            catch (FennoniaException ide)
            {
              MapEditor.ErrorDialog(this.gModule.GMap.MapEditor, ide, ExceptionState.Information);
            }
            this.gModule.GMap.DrawConnection(PinOnMap, gInPort.PinOnMap);
          }
          else if (evn.Data.GetDataPresent(typeof(GOutPort)))
          {
            GOutPort gOutPort = (GOutPort)evn.Data.GetData(typeof(GOutPort));
            this.gModule.GMap.DrawConnection(gOutPort.PinOnMap, this.PinOnMap);
          }
        }

        if ((evn.AllowedEffect & DragDropEffects.Move) != 0)
        {
          // Move is accepted whenever offered, but ports are swapped only within the same module,
          // on the same side, and never with themselves.
          evn.Effect = DragDropEffects.Move;
          GPort gPort;

          if (evn.Data.GetDataPresent(typeof(GInPort)))
          {
            gPort = (GPort)evn.Data.GetData(typeof(GInPort));
            if ((this.GModule.Controls.Contains(gPort)) && (gPort != this))
              if (gPort.Port.Position == Port.Position)
              {
                // Swaps as soon as the pointer enters, so ports reorder live during the drag
                // rather than on drop.
                this.GModule.SwitchPorts(this, gPort);                
              }
          }

          if (evn.Data.GetDataPresent(typeof(GOutPort)))
          {
            gPort = (GPort)evn.Data.GetData(typeof(GOutPort));
            if ((this.GModule.Controls.Contains(gPort)) && (gPort != this))
              if (gPort.Port.Position == Port.Position)
              {
                this.GModule.SwitchPorts(this, gPort);
              }
          }

        }
      }
    }

    protected override void OnDragLeave(EventArgs evn)
    {
      // to clear the previous lines
      this.gModule.GMap.Refresh(true);
    }

    internal OutPort OutPort
    {
      get { return (OutPort)this.port; }
    }

    internal ArrayList GConnections
    {
      get { return this.gConnections; }
    }

  }
}
