/*
 * Draws one map module as a box, with a child control for each port around a central GContent.
 * Every layout pass goes through OnOrientationChanged. It sorts ports onto the four sides, rotates
 * the sides by the module orientation, sizes the box and places each port in the slot given by the
 * module's PortPermutations. The module's events drive the updates: port changes relayout through
 * ModuleUpdate, which also marks the map modified and refreshes it. State and progress changes are
 * invoked onto the UI thread. AddPort, RemovePort and SwitchPorts edit PortPermutations in place,
 * keeping each side's list a permutation of 0..n-1.
 */
namespace Jaldefen.Fennonia.MapEditor {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;

	using Jaldefen.Fennonia.Core;

	public class GModule : Control {
		internal delegate void OrientationChangedCallBack(int moduleOrientation);
		/// <summary>
		/// Only the control's own constructor subscribes to it, so raising it runs the port layout.
		/// </summary>
		internal event OrientationChangedCallBack OnOrientationChangedEvent;

		private GMap gMap;
		private Module module;
		private GContent gContent;

		/// <summary>
		/// tmpGInPorts and tmpGOutPorts collect the created port controls for the caller; passing
		/// null skips that.
		/// </summary>
		internal GModule(GMap gMap, Module module, ArrayList tmpGInPorts, ArrayList tmpGOutPorts) {
			this.gMap = gMap;
			this.module = module;

			this.TabStop = false;

			this.SetStyle(ControlStyles.DoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);

			this.gContent = new GContent(this);
			this.gContent.Location = new Point(11, 0);
			this.gContent.Parent = this;


			// Subscribed before the ports exist, so the single raise once all ports are added lays
			// them out together.
			this.OnOrientationChangedEvent += new OrientationChangedCallBack(this.OnOrientationChanged);
			this.module.PortsChanged += new Module.PortsChangedEventHandler(this.OnPortsChanged);

			GInPort gInPort;
			GOutPort gOutPort;
			foreach (InPort inPort in module.InPorts) {
				gInPort = new GInPort(this, inPort);
				gInPort.Parent = this;
				if (tmpGInPorts != null) tmpGInPorts.Add(gInPort);
			}
			foreach (OutPort outPort in module.OutPorts) {
				gOutPort = new GOutPort(this, outPort);
				gOutPort.Parent = this;
				if (tmpGOutPorts != null) tmpGOutPorts.Add(gOutPort);
			}
			if (this.OnOrientationChangedEvent != null) this.OnOrientationChangedEvent(this.module.Orientation);

			// State and progress handlers are attached only after the first layout.
			this.module.StateChanged += new Module.StateChangedEventHandler(this.OnStateChanged);
			this.module.ProgressInfoChanged += new Module.ProgressInfoChangedEventHandler(this.OnProgressInfoChanged);
		}
		internal GModule(GMap gMap, Module module) : this(gMap, module, null, null) { }

		internal GPort AddPort(Port port) {
			GPort gPort;
			// Any other Port subtype gets no control, and null is returned.
			if (port is InPort) gPort = new GInPort(this, (InPort)port);
			else if (port is OutPort) gPort = new GOutPort(this, (OutPort)port);
			else return null;
			gPort.Parent = this;

			int pos = (int)gPort.Port.Position;
			// A Position of -1 means no side is set: inputs go left, outputs go right.
			if (pos == -1) if (gPort is GInPort) pos = (int)Port.Positions.L; else pos = (int)Port.Positions.R;
			gPort.AssignedPosition = pos;
			if (module.PortPermutations[pos] != null) {
				// The new port takes the next order and maps to the last slot, so [1,0] becomes
				// [1,0,2] and the port is drawn last on its side.
				gPort.AssignedOrder = module.PortPermutations[pos].Count;
				module.PortPermutations[pos].Add(gPort.AssignedOrder);
			} else {
				module.PortPermutations[pos] = new List<int>();
				gPort.AssignedOrder = 0;
				module.PortPermutations[pos].Add(0);
			}
			this.ModuleUpdate();
			return gPort;
		}
		internal void RemovePort(GPort gPort) {
			// A null gPort, which FindPort returns for an unknown port, matches neither branch and
			// returns at once.
			if (gPort is GInPort) {
				GConnection gConnection = (gPort as GInPort).Link;
				if (gConnection != null) {
					gConnection.Disconnect();			// odpoj GConnection
					if (gConnection.GOutPort != null)
						gConnection.GOutPort.GConnections.Remove(gConnection);
					this.gMap.GConnections.Remove(gConnection);
				}
			}
			else if (gPort is GOutPort) {
				// Only the connected inputs and the map's list are cleared here; the output's own
				// GConnections list is left untouched while it is iterated.
				foreach (GConnection gConnection in (gPort as GOutPort).GConnections) {
					if (gConnection.GInPort != null)	// odstraneni pripojeni GConnection
						gConnection.GInPort.Link = null;
					this.gMap.GConnections.Remove(gConnection);
				}
			}
			else return;

			if (gPort.AssignedPosition > -1 && module.PortPermutations[gPort.AssignedPosition] != null) {
				List<int> li = module.PortPermutations[gPort.AssignedPosition];
				// After removing the port's entry, every slot value above the removed one is
				// decreased to close the gap. For example, [2,0,3,1] minus order 1 gives [2,3,1],
				// then [1,2,0].
				int removed = li[gPort.AssignedOrder];
				li.RemoveAt(gPort.AssignedOrder);
				for (int i = 0; i < li.Count; ++i) {
					if (li[i] > removed) li[i] = li[i] - 1;
				}
			}

			this.Controls.Remove(gPort);		// odstran zobrazeny prvek
			gPort.Dispose();
			this.ModuleUpdate();
		}
		internal GPort FindPort(Port port) {
			// Linear search over the child controls; returns null when no port control wraps the
			// given Port.
			foreach (Control control in this.Controls) {
				if (control is GPort)
					if ((control as GPort).Port == port) return control as GPort;
			}
			return null;
		}

		// Event handlers
		protected override void OnPaintBackground(PaintEventArgs evn) {
			Graphics g = evn.Graphics;
			g.FillRectangle(GContent.BrushC, 0, 0, this.Width, this.Height);
			// Width-1 and Height-1 keep the right and bottom edges of the outline inside the
			// control.
			g.DrawRectangle(GContent.PenO, 0, 0, this.Width - 1, this.Height - 1);
		}
		private void OnPortsChanged(Object source, Port port, PortChangeType change) {
			GPort gPort;
			switch (change) {
				case PortChangeType.AddPort:
					this.AddPort(port);
					break;
				case PortChangeType.RemovePort:
					gPort = this.FindPort(port);
					// For an unknown port FindPort yields null, and RemovePort then does nothing.
					this.RemovePort(gPort);
					break;
				case PortChangeType.TypeChange:
					gPort = this.FindPort(port);
					if (gPort != null) gPort.UpdateType();
					break;
				case PortChangeType.PositionChange:
					this.ModuleUpdate();
					break;
			}
		}
		/// <summary>
		/// Metoda, která na základě velikosti a počtu prvků vrátí počátek kreslení
		/// </summary>
		/// <param name="dimension">Rozměr</param>
		private int GetStartPos(int dimension, int count) {
			int dist = 12;
			// Integer arithmetic: the whole 12-pixel slots that fit, minus count-1, halved, then
			// converted back to pixels. For dimension 95 and count 3 that is 95/12=7, 7-3+1=5,
			// 5/2=2, and 2*12=24.
			int start = (int)((dimension / dist - count + 1) / 2) * dist;
			return start;
		}
		private void OnOrientationChanged(int moduleOrientation) {
			// Updatuje pozici portu v GModule
			ArrayList[] data = new ArrayList[4];			// data = pole(strana)
			// Indexes 0 to 3 are the sides drawn left, top, right and bottom below.
			for (int i = 0; i < data.Length; ++i) data[i] = new ArrayList(5);
			GPort gPort;
			int pos;
			foreach (Control control in this.Controls) {
				if (control is GPort) {
					gPort = control as GPort;
					pos = (int)gPort.Port.Position;
					if (pos == -1) {
						if (gPort is GInPort) pos = (int)Port.Positions.L; else pos = (int)Port.Positions.R;
					}
					gPort.AssignedPosition = pos;
					// AssignedOrder is a port's index among the ports on its side, in
					// child-control order. It is the index into that side's permutation list.
					gPort.AssignedOrder = data[pos].Count;
					data[pos].Add(gPort);				// dej prvek ke svemu podmnozine
				}
			}
			List<int>[] permutation = this.module.PortPermutations;
			for (int i=0; i<data.Length; ++i) {
				// A missing permutation, or one whose length differs from the side's port count,
				// is reset to the identity order.
				if (permutation[i] == null || permutation[i].Count != data[i].Count) {
					permutation[i] = new List<int>(data[i].Count);
					for (int j=0; j<data[i].Count; ++j) permutation[i].Add(j);
				}
			}

			// Each orientation step moves every side's ports to the next index, so with
			// orientation 1 the left ports are drawn on top and the bottom ports on the left.
			for (int i = 0; i < moduleOrientation; ++i) {	// posun kvatranty
				ArrayList tmp = data[3];
				data[3] = data[2];
				data[2] = data[1];
				data[1] = data[0];
				data[0] = tmp;
			}

			int myHeight, myWidth;

			// The inner area grows with the longer of two opposite sides: 9 left ports and 2 right
			// give 9*12-1=107 pixels of height. A side without ports falls to the minimum size.
			if (data[0].Count > data[2].Count) myHeight = data[0].Count * GModule.SIZE_DIST;
			else myHeight = data[2].Count * GModule.SIZE_DIST;

			if (data[1].Count > data[3].Count) myWidth = data[1].Count * GModule.SIZE_DIST;
			else myWidth = data[3].Count * GModule.SIZE_DIST;

			myWidth--;
			myHeight--;
			if (myWidth < GModule.SIZE_MIN_WIDTH) myWidth = GModule.SIZE_MIN_WIDTH;
			if (myHeight < GModule.SIZE_MIN_HEIGHT) myHeight = GModule.SIZE_MIN_HEIGHT;

			// A side with ports gets a 12-pixel band for them plus the 1-pixel edge; a side
			// without ports gets only the edge.
			int sepLeft = data[0].Count > 0 ? GModule.SIZE_DIST + GModule.SIZE_EDGE : GModule.SIZE_EDGE;
			int sepUp = data[1].Count > 0 ? GModule.SIZE_DIST + GModule.SIZE_EDGE : GModule.SIZE_EDGE;
			int sepRight = data[2].Count > 0 ? GModule.SIZE_DIST + GModule.SIZE_EDGE : GModule.SIZE_EDGE;
			int sepDown = data[3].Count > 0 ? GModule.SIZE_DIST + GModule.SIZE_EDGE : GModule.SIZE_EDGE;

			this.Width = sepLeft + myWidth + sepRight;
			this.Height = sepUp + myHeight + sepDown;

			// uprava: item zeleny obdelnik uz nemuze mit menší velikost nez 83x95 (dle dodaneho grafickeho designu)
			this.gContent.Location = new Point(sepLeft + (myWidth - this.gContent.Width) / 2, sepUp + (myHeight - this.gContent.Height) / 2);

			// Sprava portu
			int dist, start;
			if (data[0].Count > 0) {						// porty vlevo
				dist = GModule.SIZE_DIST;
				start = this.GetStartPos(myHeight, data[0].Count);
				for (int i = 0; i < data[0].Count; ++i) {
					gPort = data[0][i] as GPort;
					// The displayed side k holds the ports from original side (k+4-orientation)%4,
					// so its permutation gives each port's slot. With orientation 1, the left side
					// uses permutation[3].
					gPort.SetPosition(0, start + permutation[(4 - moduleOrientation) % 4][i] * dist, 0, GModule.SIZE_PORT_WALL);
				}
			}
			if (data[1].Count > 0) {						// porty nahore
				dist = GModule.SIZE_DIST;
				start = this.GetStartPos(myWidth, data[1].Count);
				for (int i = 0; i < data[1].Count; ++i) {
					gPort = data[1][i] as GPort;
					gPort.SetPosition(start + permutation[(1 + (4 - moduleOrientation))%4][i] * dist, 0, GModule.SIZE_PORT_WALL, 0);
				}
			}
			if (data[2].Count > 0) {						// porty vpravo
				dist = GModule.SIZE_DIST;
				start = this.GetStartPos(myHeight, data[2].Count);
				for (int i = 0; i < data[2].Count; ++i) {
					gPort = data[2][i] as GPort;
					// Ports on the right and bottom sides are placed 11 pixels in from the far
					// edge of the control.
					gPort.SetPosition(this.Width - 11, start + permutation[(2 + (4 - moduleOrientation))%4][i] * dist, 10, GModule.SIZE_PORT_WALL);
				}
			}
			if (data[3].Count > 0) {						// porty dole
				dist = GModule.SIZE_DIST;
				start = this.GetStartPos(myWidth, data[3].Count);
				for (int i = 0; i < data[3].Count; ++i) {
					gPort = data[3][i] as GPort;
					gPort.SetPosition(start + permutation[(3 + (4 - moduleOrientation))%4][i] * dist, this.Height - 11, GModule.SIZE_PORT_WALL, 10);
				}
			}
		}
		/// <summary>
		/// Invoke blocks the calling thread until the UI thread has run the handler again.
		/// MdiParent must be a MapEditor for the cast to succeed.
		/// </summary>
		private void OnStateChanged(Object source, ModuleState newState) {
			// Updatuje stav ve vlastnostech
			// The run thread waits while the tile is updated on its own thread.
			if (this.InvokeRequired) this.Invoke(new Module.StateChangedEventHandler(this.OnStateChanged), source, newState);
			else if (((MapEditor)this.gMap.MdiParent).ShowStatusChange)
				this.gContent.State = newState;
		}

		/// <summary>
		/// Raised again on the UI thread with this GModule as the sender.
		/// </summary>
		public event Module.ProgressInfoChangedEventHandler ProgressInfoChanged;

		private void OnProgressInfoChanged(object sender, ProgressInfoChangedEventArgs e) {
			if (this.InvokeRequired) {
				this.Invoke(new Module.ProgressInfoChangedEventHandler(this.OnProgressInfoChanged), sender, e);
				// The return keeps the rest of the handler on the UI thread only.
				return;
			}
			this.gContent.ProgressBar = e.ModuleProgress;
			if (this.ProgressInfoChanged != null) this.ProgressInfoChanged(this, e);
		}

		private void ModuleUpdate() {
			// Runs a full relayout with the current orientation, marks the map modified, then
			// refreshes the whole map.
			if (this.OnOrientationChangedEvent != null) this.OnOrientationChangedEvent(this.module.Orientation);
			this.gMap.SetMapModified();
			this.gMap.Refresh();
		}

		internal const int SIZE_EDGE = 1;				// Přídavná šířka Rectanglu
		/// <summary>
		/// Pixel pitch between ports, also the depth of a side's port band. The two minimums bound
		/// the inner area.
		/// </summary>
		private const int SIZE_DIST = 12;
		private const int SIZE_MIN_WIDTH = 95;
		private const int SIZE_MIN_HEIGHT = 83;
		private const int SIZE_PORT_WALL = 5;
		internal GMap GMap {
			get {
				return this.gMap;
			}
		}
		internal Module Module {
			get {
				return this.module;
			}
		}
		internal GContent GContent {
			get {
				return this.gContent;
			}
		}
		internal int Orientation {
			get {
				return this.module.Orientation;
			}
			set {
				// The orientation is stored on the module first, because ModuleUpdate reads it
				// back from there.
				this.module.Orientation = value;
				this.ModuleUpdate();
			}
		}
		public void SwitchPorts(GPort a, GPort b) {
			// Only a's side is checked and its list used, so b is expected on the same side.
			// Swapping [0,1,2] at orders 0 and 2 gives [2,1,0], which draws a in the last slot and
			// b in the first.
			if (a.AssignedOrder >= 0 && b.AssignedOrder >= 0 && a.AssignedPosition >= 0) {
				List<int> li = this.Module.PortPermutations[a.AssignedPosition];
				int t = li[a.AssignedOrder];
				li[a.AssignedOrder] = li[b.AssignedOrder];
				li[b.AssignedOrder] = t;
				this.ModuleUpdate();
			}
		}
	}
}
