/*
 * Editor-side wrapper for one bend point of a connection drawn on the map. X, Y and Point read and
 * write straight through to the underlying ControlPoint, so changes made here change the model.
 * The alignment methods snap a point that lies within MOVE_DISTANCE pixels. AlignToNeighbour snaps
 * one axis to the previous and next points of its own connection; at the ends it uses the output
 * and input port pins. AlignToNearPoint snaps to any bend point of any connection on the map.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Drawing.Drawing2D;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
    public class GControlPoint
    {
        //==========//
        // Constant //
        //==========//
        internal const int MOVE_DISTANCE = 5;	// [pixl]



        //============//
        // Accessible //
        //============//
        private GConnection gConnection;
        private ControlPoint controlPoint;



        //===========//
        // Events fn //
        //===========//
        internal GControlPoint(GConnection gConnection, ControlPoint controlPoint)
        {
            this.gConnection = gConnection;
            this.controlPoint = controlPoint;
        }

        internal void AlignToNeighbour()
        {
            Point neighbour;
            // The first point's previous neighbour is the output pin and the last point's next
            // neighbour is the input pin. The pins are adjusted by the map's AutoScrollPosition
            // before comparing.
            int index = gConnection.IndexOf(this);

            if (index == 0)
                neighbour = gConnection.GOutPort.PinOnMap - (Size)gConnection.GMap.AutoScrollPosition;
            else
                neighbour = gConnection[index - 1].Point;

            // Only one axis snaps per neighbour, X first. For example, a neighbour at (100, 40)
            // and a point at (103, 70) give |dx| = 3 ≤ 5, so X becomes 100 and Y stays 70.
            if (Math.Abs(neighbour.X - controlPoint.X) <= MOVE_DISTANCE)
                controlPoint.X = neighbour.X;
            else if (Math.Abs(neighbour.Y - controlPoint.Y) <= MOVE_DISTANCE)
                controlPoint.Y = neighbour.Y;

            // The next neighbour is checked after the previous one, so where both apply it has the
            // last word on each axis.
            if (index == gConnection.Count - 1)
                neighbour = gConnection.GInPort.PinOnMap - (Size)gConnection.GMap.AutoScrollPosition;
            else
                neighbour = gConnection[index + 1].Point;

            if (Math.Abs(neighbour.X - controlPoint.X) <= MOVE_DISTANCE)
                controlPoint.X = neighbour.X;
            else if (Math.Abs(neighbour.Y - controlPoint.Y) <= MOVE_DISTANCE)
                controlPoint.Y = neighbour.Y;
        }

        internal void AlignToNearPoint()
        {
            ArrayList gConnections = gConnection.GMap.GConnections;

            // Scans every bend point of every connection, this one included. The last point found
            // within 5 px (straight-line distance) wins; (3, 4) away is exactly 5 and still snaps.
            for (int gc = 0; gc < gConnections.Count; gc++)
            {
                GConnection g = gConnections[gc] as GConnection;

                for (int i = 0; i < g.Count; i++)
                {
                    Point comparePoint = g[i].Point;
                    if (Math.Sqrt((comparePoint.X - controlPoint.X) * (comparePoint.X - controlPoint.X) +
                        (comparePoint.Y - controlPoint.Y) * (comparePoint.Y - controlPoint.Y)) <= MOVE_DISTANCE)
                        controlPoint.Point = comparePoint;
                }
            }
        }

        internal void DrawControlPoint(Graphics gr, Point point, bool selected)
        {
            // Selected points are drawn as a filled 7 px dot, unselected ones as a 4 px ring.
            if (selected)
                gr.FillEllipse(GConnection.BrushR, point.X - 4, point.Y - 4, 7, 7);
            else
                gr.DrawEllipse(GConnection.PenNN, point.X - 2, point.Y - 2, 4, 4);
        }



        //================//
        // Cast Operators //
        //================//
        public static explicit operator Point(GControlPoint cp)
        {
            return new Point(cp.X, cp.Y);
        }

        /// <summary>
        /// Offsets the point by b, for example (10, 20) + (3, -2) = (13, 18).
        /// </summary>
        public static Point operator +(GControlPoint a, Point b)
        {
            return new Point(a.X + b.X, a.Y + b.Y);
        }

        public static Point operator -(GControlPoint a, Point b)
        {
            return new Point(a.X - b.X, a.Y - b.Y);
        }



        //============//
        // Properties //
        //============//
        internal GConnection GConnection
        {
            get { return gConnection; }
        }
        internal ControlPoint ControlPoint
        {
            get { return controlPoint; }
        }

        /// <summary>
        /// Pass-through to the model point; nothing is cached here.
        /// </summary>
        internal Point Point
        {
            get { return controlPoint.Point; }
            set { controlPoint.Point = value; }
        }
        internal int X
        {
            get { return controlPoint.X; }
            set { controlPoint.X = value; }
        }
        internal int Y
        {
            get { return controlPoint.Y; }
            set { controlPoint.Y = value; }
        }
    }
}
