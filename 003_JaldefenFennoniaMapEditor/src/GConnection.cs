using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Diagnostics;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
	/// <summary>
	/// V dokumentaci jako __hrana__
	/// </summary>
	public class GConnection
	{
		/// <summary>
		/// Hit-test tolerances in pixels. A segment counts as hit within 4, a control point within
		/// 6, and a bend within 8 of the line through its neighbours counts as straight.
		/// </summary>
		internal const double MAX_LINE_DISTANCE = 4.0;
		internal const double MAX_CONTROL_POINT_DISTANCE = 6.0;
		internal const double MAX_ALIGN_DISTANCE = 8.0;
		internal const double MIN_DRAG_DISTANCE = 12.0;

		private static SolidBrush brushR;
		private static Pen penNN;
		private static Pen penSN;
		private static Pen penNA;
		private static Pen penSA;
		
		/// <summary>
		/// Pens shared by all connections. Width 2 marks a selected connection, and the
		/// arrow-capped pens are used only for the last segment, so the arrow ends at the in-port.
		/// </summary>
		static GConnection()
		{
			brushR = new SolidBrush(Color.Black);

			penNN = new Pen(Color.Black);

			penSN = new Pen(Color.Black, 2);

			penNA = new Pen(Color.Black);
			penNA.CustomEndCap = new AdjustableArrowCap(4, 4);

			penSA = new Pen(Color.Black, 2);
			penSA.CustomEndCap = new AdjustableArrowCap(4, 4);
		}

		private GMap gMap;

		private GInPort gInPort;
		private GOutPort gOutPort;
		private ArrayList path = new ArrayList(2);

		/// <summary>
		/// outPort must not be null. With a null gInPort the path stays empty; otherwise this
		/// connection becomes the in-port's Link and the model's control points are wrapped in
		/// order.
		/// </summary>
		internal GConnection(GMap gMap, GOutPort outPort, GInPort gInPort)
		{

			this.gMap = gMap;
			this.gInPort = gInPort;
			this.gOutPort = outPort;
			if (gInPort != null)
			{
				gInPort.Link = this;
				foreach (ControlPoint cp in gInPort.InPort.Path)
				{
					Add(new GControlPoint(this, cp));
				}
			}
			outPort.GConnections.Add(this);
		}

		/// <summary>
		/// Returns the first control point, in path order, that is closer than 6 pixels, or null.
		/// </summary>
		internal GControlPoint IsSelectControlPoint(Point location)
		{
			double dx, dy, dist;
			foreach(GControlPoint gControlPoint in path)
			{
				dx = location.X - gControlPoint.X;
				dy = location.Y - gControlPoint.Y;
				dist = Math.Sqrt(dx*dx+dy*dy);
				if (dist < MAX_CONTROL_POINT_DISTANCE)
					return gControlPoint;
			}
			return null;
		}

		/// <summary>
		/// Je-li toto pravda, pak @location se bere jako uvnitr cary,
		/// v takovem pripade 8 zleva a 8 zprava
		/// </summary>
		/// <param name="location"></param>
		/// <param name="start"></param>
		/// <param name="end"></param>
		/// <param name="maxDistance"></param>
		/// <returns></returns>
		private bool IsSelectedLine(Point location, ref Point start, ref Point end, double maxDistance)
		{
			double dx, dy, dist, a;
			dx = start.X - end.X;
			dy = start.Y - end.Y;
			dist = Math.Sqrt(dx*dx+dy*dy);
			// Perpendicular distance from location to the infinite line through start and end. A
			// zero-length segment gives NaN here and never counts as a hit.
			a = Math.Abs( ( dy*(location.X-end.X) - dx*(location.Y-end.Y) ) / dist );
			if (a > maxDistance)
			{
				// start is moved to end on both returns, so a caller walking the path advances to
				// the next segment without reassigning it.
				start = end;
				return false;
			}
			else
			{
				double b;
				// b is the position along the segment, 0 at end and 1 at start; dividing by the
				// larger component avoids a near-zero divisor. Example: start (10,0), end (0,0),
				// location (5,2) gives distance 2 and b = 0.5, a hit. The endpoints themselves are
				// excluded.
				if (Math.Abs(dx) > Math.Abs(dy)) 
					b  = (location.X - end.X)/dx;
				else
					b  = (location.Y - end.Y)/dy;

				start = end;
				return ( 0 < b && b < 1);
			}
		}

		/// <summary>
		/// Nasleduje se obejit, aby @gControlPoint nepadla 
		/// na primku spojujici jeji sousedy
		/// </summary>
		/// <param name="gControlPoint"></param>
		/// <returns></returns>
		internal bool IsPointOnStraightLine(GControlPoint gControlPoint)
		{
			// gControlPoint must be in this path and both ports must be set. Pins are shifted by
			// the scroll position into the coordinates the control points are stored in.
			int j = path.IndexOf(gControlPoint);
			Point start;
			if (j == 0)
				start = gOutPort.PinOnMap - (Size)gMap.AutoScrollPosition;
			else
				start = ((GControlPoint)path[j-1]).Point;

			Point end;
			if (j == path.Count - 1)
				end = gInPort.PinOnMap - (Size)gMap.AutoScrollPosition;
			else
				end = ((GControlPoint)path[j+1]).Point;

			return IsSelectedLine(gControlPoint.Point, ref start, ref end, MAX_ALIGN_DISTANCE);
		}

		/// <summary>
		/// Vraci cislo, kterym index', i+1 umoznuje identifikovat hranu.
		/// Nenalezl-li nic, vraci -1
		/// </summary>
		/// <param name="location"></param>
		/// <returns></returns>
		internal int IsSelectedConnection(Point location)
		{
			// Segments are tested from the out-port in order and the first hit wins. 0 is the pin
			// to the first point; Count is the last point to the in-port pin.
			Point start, end;
			int i = 0;
			start = gOutPort.PinOnMap - (Size)gMap.AutoScrollPosition;
			foreach(GControlPoint gControlPoint in path)
			{
				end = gControlPoint.Point;
				if (IsSelectedLine(location, ref start, ref end, MAX_LINE_DISTANCE))
					return i;
				i++;
			}
			end = gInPort.PinOnMap - (Size)gMap.AutoScrollPosition;
			if (IsSelectedLine(location, ref start, ref end, MAX_LINE_DISTANCE))
				return i;
			return -1;
		}

		internal void DrawConnection(Graphics gr)
		{
			Point start, end;
			ArrayList select = gMap.SelectedGroup.GetControlPoints;
			GControlPoint gControlPoint;

			// Stored points are shifted by the scroll position for drawing, while the pins are
			// used as they are. A selected connection shows all its control points, another one
			// only the selected ones.
			if (gMap.SelectedGroup.GetConnections.Contains(this))
			{
				start = gOutPort.PinOnMap;
				foreach(object o in path)
				{
					gControlPoint = (GControlPoint)o;
					end = gControlPoint + gMap.AutoScrollPosition;
					gr.DrawLine(PenSN, start, end);
					gControlPoint.DrawControlPoint(gr, end, select.Contains(gControlPoint));
					start = end;
				}
				end = gInPort.PinOnMap;
				gr.DrawLine(PenSA, start, end);
			}
			else
			{
				start = gOutPort.PinOnMap;
				foreach(object o in path)
				{
					gControlPoint = (GControlPoint)o;
					end = gControlPoint + gMap.AutoScrollPosition;
					gr.DrawLine(PenNN, start, end);
					if (select.Contains(gControlPoint))
						gControlPoint.DrawControlPoint(gr, end, true); // Muze se stat, ze i tady je Point vybran
					start = end;
				}
				end = gInPort.PinOnMap;
				gr.DrawLine(PenNA, start, end);
			}
		}

		/// <summary>
		/// Znovu propoji znovu vlozenym portum.
		/// </summary>
		internal void Connect(GOutPort gOutPort)
		{
			// A null port is ignored and the current out-port stays.
			if (gOutPort != null)
			{
				this.gOutPort = gOutPort;
				gOutPort.GConnections.Add(this);
			}
		}

		/// <summary>
		/// Odpoji od svych portu. Pokud je odpojeni v modelu zakazano,
		/// vypise chybu. Pouziva se pri mazani uzlu
		/// </summary>
		internal void Disconnect()
		{
			// The model is changed first; if it refuses with FennoniaConnectException, nothing here is
			// touched. Any other FennoniaException is ignored and the local cleanup continues.
			try {
				if (gInPort != null)
					gMap.ModuleMap.RemoveConnection(gOutPort.OutPort, gInPort.InPort);
				gOutPort.GConnections.Remove(this);
			}
			catch (FennoniaConnectException e) {
				Debug.WriteLine(e.Message);
				return;  
			}
			catch (FennoniaException) {}
			path.Clear();
			if (gInPort != null)
				gInPort.Link = null;
			// Nemelo by se stat
			gOutPort = null;
			gInPort = null;
			gMap.GConnections.Remove(this);
		}

		/// <summary>
		/// Prida ControlPoint na konec cesty
		/// </summary>
		/// <param name="gControlPoint"></param>
		public void Add(GControlPoint gControlPoint) 
		{
			path.Add(gControlPoint);
		}

		public void Insert(int index, GControlPoint gControlPoint)
		{
			path.Insert(index, gControlPoint);
		}

		public GControlPoint this[int index] 
		{
			get
			{
				return path[index] as GControlPoint;
			}
			set
			{
				path[index] = value;
			}
		}

		public int Count
		{
			get {return path.Count;}
		}

		public void Remove(GControlPoint gControlPoint) 
		{
			path.Remove(gControlPoint);
		}

		public int IndexOf(GControlPoint gControlPoint) 
		{
			return path.IndexOf(gControlPoint);
		}
	
		internal GMap GMap
		{
			get {return gMap;}
		}

		internal GInPort GInPort
		{
			get {return gInPort;}
		}

		internal GOutPort GOutPort
		{
			get {return gOutPort;}
		}

		internal static SolidBrush BrushR {get {return brushR;}}
		
		internal static Pen PenSN{get {return penSN;}}

		internal static Pen PenNA {get {return penNA;}}

		internal static Pen PenSA {get {return penSA;}}

		internal static Pen PenNN {get {return penNN;}}
	}
}
