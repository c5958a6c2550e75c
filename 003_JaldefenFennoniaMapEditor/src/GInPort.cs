/*
 * Shows a module's input port on the map and lets the user connect, reroute and reorder it by
 * dragging. The constructor picks a port bitmap, and OnOrientationChanged rotates a copy of it to
 * match the port's side and the module's rotation. A left drag starts a link, or lifts an existing
 * connection so that its output end can be dropped elsewhere. A right drag swaps ports on the same
 * module side. Drag events over this port check whether the connection is allowed, draw a preview
 * line, create the connection on drop and refresh the map afterwards. The current connection is
 * held in the link field, which is set through Link.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
	/// <summary>
	/// Prvek predstavujici vstupni port modulu na mape.
	/// </summary>
	public class GInPort : GPort
	{
		#region Instancni promenne

		/// <summary>
		/// Connection ending at this port, or null when the port is unconnected; it is assigned
		/// from outside through Link.
		/// </summary>
		private GConnection link;

		#endregion

		#region Metody pro spravu vstupniho portu v mape

		internal GInPort(GModule gModule, InPort inPort) : base(gModule, inPort)
		{
			string image;
			// Chooses one of four bitmaps from the two flags AutoUpdate and Required.
			if (inPort.AutoUpdate)
			{
				if (inPort.Required) image = "port_ra.bmp";
				else image = "port_na.bmp";
			}
			else
			{
				if (inPort.Required) image = "port_rn.bmp";
				else image = "port_nn.bmp";
			}

			defaultImage = new Bitmap(this.GetType(), image);
		}

		#endregion
		#region Zaklada obsluhu udalosti z Windows Forms

		/// <summary>
		/// Does nothing while the map is blocked.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs evn)
		{
			if (gModule.GMap.Blocked) return;
			if (evn.Button == MouseButtons.Left)
			{
				// An unconnected port starts the drag from itself. A connected port captures the
				// output end before Disconnect and drags that instead, so dropping it on another
				// input reroutes the connection.
				if (link == null)
					DoDragDrop(this, DragDropEffects.Link);
				else
				{
					try
					{
						GOutPort outPort = link.GOutPort;
						link.Disconnect();
						DoDragDrop(outPort, DragDropEffects.Link);
					}
					catch (Exception exception)
					{
						MapEditor.ErrorDialog(gModule.GMap.MapEditor, exception, ExceptionState.Error);
					}
				}
			}
			// The Move effect is handled by OnDragEnter on sibling ports, which swap places.
			if (evn.Button == MouseButtons.Right)
				DoDragDrop(this, DragDropEffects.Move);
		}

		protected override void OnOrientationChanged(int moduleOrientation)
		{

			// Works on a clone so defaultImage stays unrotated for later orientation changes.
			image = (Bitmap)defaultImage.Clone();
			int orientation = (int)port.Position;
			// Position -1 follows the module. Otherwise the offsets add modulo 4, e.g. position 3
			// on a module at 2 gives 5 % 4 = 1, which is a 90° turn. A result of 0 leaves the
			// image as it is.
			if (orientation == -1) orientation = moduleOrientation;
			else orientation = (orientation + moduleOrientation) % 4;
			switch (orientation)
			{
				case 1:
					image.RotateFlip(RotateFlipType.Rotate90FlipNone);
					break;
				case 2:
					image.RotateFlip(RotateFlipType.Rotate180FlipNone);
					break;
				case 3:
					image.RotateFlip(RotateFlipType.Rotate270FlipNone);
					break;
			}
		}

		protected override void OnDragDrop(DragEventArgs evn)
		{
			// Only a dragged output port can make a connection; rejections are shown as
			// information, not as errors.
			if (evn.Data.GetDataPresent(typeof(GOutPort)))
			{
				GOutPort outPort = (GOutPort)evn.Data.GetData(typeof(GOutPort));
				try
				{
					gModule.GMap.AddConnection(outPort, this);
				}
				catch (FennoniaException exception)
				{
					MapEditor.ErrorDialog(gModule.GMap.MapEditor, exception, ExceptionState.Information);
				}
			}
			// Always refreshes, which also erases the preview line drawn in OnDragEnter.
			gModule.GMap.Refresh(true);
		}

		protected override void OnDragEnter(DragEventArgs evn)
		{
			// Ignores drags while this port's map is not the active MDI child.
			if (gModule.GMap.MapEditor.ActiveMdiChild == gModule.GMap)
			{
				if ((evn.AllowedEffect & DragDropEffects.Link) != 0)
				{
					if (evn.Data.GetDataPresent(typeof(GOutPort)))
					{
						GOutPort outPort = (GOutPort)evn.Data.GetData(typeof(GOutPort));
						try
						{
							// Sets Link or None so the cursor shows whether the pair may be
							// connected. The preview line is drawn either way.
							if (gModule.GMap.ModuleMap.IsConnectable(outPort.OutPort, (InPort)port))
								evn.Effect = DragDropEffects.Link;
							else
								evn.Effect = DragDropEffects.None;
						}
						catch (FennoniaException exception)
						{
							MapEditor.ErrorDialog(gModule.GMap.MapEditor, exception, ExceptionState.Information);
						}
						gModule.GMap.DrawConnection(outPort.PinOnMap, PinOnMap);
					}
					else if (evn.Data.GetDataPresent(typeof(GInPort)))
					{
						GInPort inPort = (GInPort)evn.Data.GetData(typeof(GInPort));
						gModule.GMap.DrawConnection(PinOnMap, inPort.PinOnMap);
					}
				}
				if ((evn.AllowedEffect & DragDropEffects.Move) != 0)
				{
					evn.Effect = DragDropEffects.Move;
					GPort gPort;
					if (evn.Data.GetDataPresent(typeof(GInPort)))
					{
						gPort = (GPort)evn.Data.GetData(typeof(GInPort));
						// Swapping needs a different port of the same module that sits on the same
						// side.
						if (this.GModule.Controls.Contains(gPort) && gPort != this)
						{
							if (gPort.Port.Position == this.Port.Position)
							{
								this.GModule.SwitchPorts(this, gPort);
							}
						}
					}
					if (evn.Data.GetDataPresent(typeof(GOutPort)))
					{
						gPort = (GPort)evn.Data.GetData(typeof(GOutPort));
						if (this.GModule.Controls.Contains(gPort) && gPort != this)
						{
							if (gPort.Port.Position == this.Port.Position)
							{
								this.GModule.SwitchPorts(this, gPort);
							}
						}
					}
				}
			}
		}

		protected override void OnDragLeave(EventArgs evn)
		{
			// Repaints the map to remove the preview line.
			gModule.GMap.Refresh(true);
		}

		#endregion
		#region Rozhrani pro ovladani stavu vstupnich portu

		internal InPort InPort
		{
			get { return (InPort)port; }
		}

		internal GConnection Link
		{
			get { return link; }
			set { link = value; }
		}

		#endregion
	}
}
