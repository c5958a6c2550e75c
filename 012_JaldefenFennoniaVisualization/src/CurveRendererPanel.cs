/*
 * Shows a CurveRenderer's Point2D data as a graph in a modal window. Render computes the data
 * extents and the pixel layout, then opens the dialog. Every paint or refresh runs RenderCurve,
 * which draws the axes, an optional frame and then DrawMyGraph. DrawMyGraph maps data to pixels
 * with one affine matrix and draws marks, a highlighted point and either a polyline or a Bezier
 * spline built by prepareTangents. The renderer supplies all settings, and on refresh it also
 * receives the window size. F9 and F10 open the data view and the settings dialog.
 */
using Jaldefen.Fennonia.Core;

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Resources;
using System.Drawing.Design;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Window that renders the data of a CurveRenderer as a graph.
    /// </summary>
    public class CurveRendererPanel : System.Windows.Forms.Form
    {
		#region Spacing constants

		/// <summary>
		/// Extra spacing on top.
		/// </summary>
		private const float SPACING_TOP = 30f;
		/// <summary>
		/// Extra spacing on bottom.
		/// </summary>
		private const float SPACING_BOTTOM = 50f;
		/// <summary>
		/// Extra spacing on left.
		/// </summary>
		private const float SPACING_LEFT = 50f;
		/// <summary>
		/// Extra spacing on right.
		/// </summary>
		private const float SPACING_RIGHT = 30f;

		/// <summary>
		/// Half-length in pixels of each axis tick, so a tick spans 10 pixels across its axis.
		/// </summary>
		private const float AXIS_MARK_SIZE = 5f;

		#endregion
		
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.StatusBar statusBar1;
        private System.Windows.Forms.StatusBarPanel statusBarPanel1;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem3;

        /// <summary>
        /// Source of the data points and all display settings; Refresh also writes the current
        /// client size back into its max_x and max_y.
        /// </summary>
        internal CurveRenderer renderer;
        private CurveRendererSettings settingsDialog;
        private CurveRendererDataView dataView;
        /// <summary>
        /// Index into renderer.data of the point drawn in highlight style. DrawMyGraph reads it
        /// only while allowHighlighting and highlightProgress are both true, and then it must be a
        /// valid index.
        /// </summary>
        internal int highlightedPointIndex;
        internal bool highlightProgress;

        
        /// <summary>
        /// Data extents in data units, computed once in Render; Refresh reuses them without
        /// recomputing.
        /// </summary>
        private float minX;
        private float maxX;
        private float minY;
        private float maxY;

		/// <summary>
		/// Plot area size in pixels (client size minus the spacing constants) and the pixel length
		/// of one axis segment.
		/// </summary>
		private float width;
		private float height;
		private float segmentX;
		private float segmentY;
        /// <summary>
        /// Until Render sets this, OnResize and Refresh do nothing, because the layout fields are
        /// not computed yet.
        /// </summary>
        private bool renderingInProgress;
		/// <summary>
		/// Filled by prepareTangents with 3n-2 points in data coordinates: the start point, then
		/// two control points and an end point per segment, the layout Graphics.DrawBeziers takes.
		/// </summary>
		private System.Drawing.PointF[] bezierArray;
        
        /// <summary>
        /// Builds a cubic spline with continuous slope through the data by solving for a tangent at
        /// every point, then turns each segment into Bezier form. It needs at least two points,
        /// which RenderCurve guarantees.
        /// </summary>
        private void prepareTangents()
        {
            Point2D[] a = new Point2D[renderer.data.Count];
            Point2D[] R = new Point2D[renderer.data.Count];
            for (int i = 0; i < renderer.data.Count; i++)
            {
                R[i] = (Point2D)renderer.data[i];
            }

            //Prvni krok, ktery bylo nutno udelat mimo cyklus.
            Point2D[,] M = new Point2D[R.Length, 4];
            // Each row of M stores one equation of a tridiagonal system: column 0 sub-diagonal, 1
            // diagonal, 2 super-diagonal, 3 right-hand side. The first row is 2*D0 + D1 = 3*(R1 -
            // R0), the end condition of zero curvature at the start.
            M[0,0] = new Point2D(0, 0);
            M[0, 1] = new Point2D(2, 2);
            M[0, 2] = new Point2D(1, 1);
            M[0, 3] = 3 * (R[1] - R[0]);

            //Druhy krok
            for (int i = 1; i < R.Length - 1; i++)
            {
                // Interior rows D[i-1] + 4*D[i] + D[i+1] = 3*(R[i+1] - R[i-1]) make the curvature
                // continuous at each inner point.
                M[i, 0] = new Point2D(1, 1);
                M[i, 1] = new Point2D(4, 4);
                M[i, 2] = new Point2D(1, 1);
                M[i, 3] = 3 * (R[i + 1] - R[i - 1]);
            }

            //Treti krok, taky nutno udelat mimo cyklus.
            int iii = R.Length - 1;
            // The last row, D[n-2] + 2*D[n-1] = 3*(R[n-1] - R[n-2]), is the matching end
            // condition; iii is the last index.
            M[iii, 0] = new Point2D(1, 1);
            M[iii, 1] = new Point2D(2, 2);
            M[iii, 2] = new Point2D(0, 0);
            M[iii, 3] = 3 * (R[iii] - R[iii - 1]);

            //Ctvrty krok
            for (int i = 1; i < R.Length; i++)
            {
                // Forward elimination scales row i so its sub-diagonal equals the previous
                // diagonal, then subtracts the previous row, which cancels the sub-diagonal term.
                // Column 0 is not updated because nothing reads it afterwards.
                Point2D s = M[i - 1, 1] / M[i, 0];
                M[i, 1] *= s;
                M[i, 2] *= s;
                M[i, 3] *= s;
                M[i, 1] -= M[i - 1, 2];
                M[i, 3] -= M[i - 1, 3];
            } 	

            //Paty krok
            for (int i = R.Length - 2; i > -1; i--)
            {
                // Back substitution runs from the second-to-last row up. Each row is scaled so its
                // super-diagonal matches the diagonal of the row below, which by then has only a
                // diagonal term. Subtracting that row's right side leaves row i with only its
                // diagonal.
                Point2D s2 = M[i + 1, 1] / M[i, 2];
                M[i, 1] *= s2;
                M[i, 3] *= s2;
                M[i, 3] -= M[i + 1, 3];
            }   	

            //vypocitani tecen
            for (int i = 0; i < R.Length; i++)
            {
                // Each row now reads M[i,1]*D[i] = M[i,3]. Dividing by 3 turns the tangent D[i]
                // into the offset from a point to its Bezier control point.
                a[i] = M[i, 3] / M[i, 1] / 3;	//delit 3!!!
            }


            // For 4 points this is 10 entries: the start point plus three per segment.
            this.bezierArray = new PointF[R.Length + 2 * (R.Length-1)];


            bezierArray[0] = new PointF((float)R[0].X,(float)R[0].Y);   

            for (int i = 1; i < R.Length; i++)
            {
                // Segment i runs from R[i-1] to R[i]. Its control points sit one third of a
                // tangent after the start and before the end, at indices 3i-2 and 3i-1, with the
                // end point at 3i. For i = 1 these are 1, 2 and 3.
                Point2D controlPoint1 = a[i - 1] + R[i - 1];
                bezierArray[i * 3 - 2] = new PointF((float)controlPoint1.X, (float)controlPoint1.Y);

                Point2D controlPoint2 = R[i] - a[i];
                bezierArray[i * 3 - 1] = new PointF((float)controlPoint2.X, (float)controlPoint2.Y);  

                Point2D RR = R[i];
                bezierArray[i * 3] = new PointF((float)RR.X, (float)RR.Y);  
            } 


        }

		/// <summary>
		/// Text is set after InitializeComponent because the designer code assigns a fixed title.
		/// </summary>
		public CurveRendererPanel(CurveRenderer renderer)
		{
			this.renderer = renderer;			
			InitializeComponent();

			Text = this.renderer.Name + " panel";			
		}
        /// <summary>
        /// Computes extents and layout from the renderer, sizes the window to renderer.max_x by
        /// max_y, then blocks in ShowDialog until the user closes the window.
        /// </summary>
        internal void Render()
        {
            // Set first so that resize events from here on, including the ClientSize change below,
            // go through Refresh.
            renderingInProgress = true;

            minX = FindMinX();
			maxX = FindMaxX();
			minY = FindMinY();
			maxY = FindMaxY();			

			// Example: a 624 by 417 client area gives a 544 by 337 plot area, and with 10 x
			// segments each segment is 54.4 pixels wide.
			width = renderer.max_x - SPACING_LEFT - SPACING_RIGHT;
			height = renderer.max_y - SPACING_TOP - SPACING_BOTTOM;

            segmentX = width / renderer.x_segment_count;
            segmentY = height / renderer.y_segment_count;
			
            ClientSize = new Size(renderer.max_x, renderer.max_y);
            statusBarPanel1.Text = " Number of points: " + renderer.data.Count + " (for data view press F9)";
            ShowDialog();
        }
        
        #region Searching methods for min & max
        /// <summary>
        /// Linear scan over renderer.data. On empty data it returns float.MaxValue, but the extents
        /// are only drawn from when there are at least two points.
        /// </summary>
        private float FindMinX()
        {
            float minX = float.MaxValue;
            for (int i = 0; i < renderer.data.Count; i++)
            {
                Point2D actualPoint = (Point2D)renderer.data[i];
                if (actualPoint.X < minX)
                {
                    minX = (float)actualPoint.X;
                }

            }
            return minX;
        }

        /// <summary>
        /// Mirror of FindMinX; it starts from float.MinValue so the first point always replaces it.
        /// </summary>
        private float FindMaxX()
        {
            float maxX = float.MinValue;
            for (int i = 0; i < renderer.data.Count; i++)
            {
                Point2D actualPoint = (Point2D)renderer.data[i];
                if (actualPoint.X > maxX)
                {
                    maxX = (float)actualPoint.X;
                }

            }
            return maxX;
        }

        private float FindMinY()
        {
            float minY = float.MaxValue;
            for (int i = 0; i < renderer.data.Count; i++)
            {
                Point2D actualPoint = (Point2D)renderer.data[i];
                if (actualPoint.Y < minY)
                {
                    minY = (float)actualPoint.Y;
                }

            }
            return minY;
        }

        private float FindMaxY()
        {
            float maxY = float.MinValue;
            for (int i = 0; i < renderer.data.Count; i++)
            {
                Point2D actualPoint = (Point2D)renderer.data[i];
                if (actualPoint.Y > maxY)
                {
                    maxY = (float)actualPoint.Y;
                }

            }
            return maxY;
        }
        #endregion

		/// <summary>
		/// Every paint redraws the full graph through RenderCurve before the base handler raises
		/// Paint.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{			
			Graphics g = e.Graphics;

			RenderCurve(g);

			base.OnPaint(e);
		}

        /// <summary>
        /// Resizing before Render is ignored, because the layout fields are unset until then.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            if (renderingInProgress)
            {
                Refresh();
            }
            base.OnResize(e);
        }
        
        /// <summary>
        /// Keeps the renderer's stored size in step with the window and recomputes the plot area
        /// and segments. It then draws at once on a temporary Graphics, and base.Refresh
        /// invalidates and repaints, which runs OnPaint again.
        /// </summary>
        public override void Refresh()
        {
            if (renderingInProgress)
            {
                renderer.max_x = ClientSize.Width;
                renderer.max_y = ClientSize.Height;

	            width = renderer.max_x - SPACING_LEFT - SPACING_RIGHT;
	            height = renderer.max_y - SPACING_TOP - SPACING_BOTTOM;

                segmentX = width / renderer.x_segment_count;
                segmentY = height / renderer.y_segment_count;                       

                using (Graphics g = this.CreateGraphics())
                    RenderCurve(g);

                base.Refresh();
            }
        }

        /// <summary>
        /// With fewer than two points only an error message is drawn, shifted from the centre by
        /// fixed pixel amounts. Otherwise the axes are drawn first, so the frame, marks and curve
        /// are painted over them.
        /// </summary>
        private void RenderCurve(Graphics g)
        {
            if (renderer.data.Count > 1)
            {
                Pen axisSize = new Pen(new SolidBrush(renderer.axesLineColor), 2);
                Pen drawSize = new Pen(new SolidBrush(renderer.graphLineColor), renderer.graphLineWidth);

                DrawXAxis(g, axisSize);
                DrawYAxis(g, axisSize);
                if (renderer.showRectangle)
                {
                    g.DrawRectangle(Pens.Black, SPACING_LEFT, SPACING_TOP, renderer.max_x - SPACING_RIGHT - SPACING_LEFT, renderer.max_y - SPACING_BOTTOM - SPACING_TOP);
                }
                DrawMyGraph(g, drawSize);
            }
            else
            {
                Font font = new Font(FontFamily.GenericMonospace, 10, FontStyle.Bold);
                g.DrawString("               -== ERROR: ==-\nInput array must contain two points minimally.\n           Cannot render the graph.",
                    font, new SolidBrush(Color.Red), renderer.max_x / 2 - 185, renderer.max_y / 2 - 50);
            }
        }
			
        /// <summary>
        /// Puts the horizontal axis at the pixel row of y = 0, or at the bottom or top edge when
        /// zero lies outside the data range.
        /// </summary>
        private void DrawXAxis(Graphics g, Pen axisPen)
        {
            float pomY; //svisla poloha osy x v pixelech

            if (minY > 0)
            {
                pomY = renderer.max_y - SPACING_BOTTOM;
            }
            else if (maxY < 0)
            {
                pomY = SPACING_TOP;
            }
            else
            {
                // Fraction of the plot height from the top down to y = 0; for minY = -1 and maxY =
                // 3 it is 3/4, so the axis sits three quarters of the way down.
                float pomYS = maxY / (maxY - minY);
                pomY = height * pomYS + SPACING_TOP;
            }

            g.DrawLine(axisPen, SPACING_LEFT, pomY, renderer.max_x - SPACING_RIGHT, pomY); //od SPACING_LEFT po max_x - SPACING_RIGHT

            // Data step between tick labels; with minX = 0, maxX = 10 and 5 segments the labels
            // read 0, 2, 4, 6, 8, 10.
            double axisStepX = (maxX - minX) / renderer.x_segment_count;

            for (int i = 0; i <= renderer.x_segment_count; i++)
            {
                // With the legend off, only the two end ticks get a mark and a label; with it on,
                // every tick does.
                if (!renderer.showXAxesLegend && (i == 0 || i == renderer.x_segment_count) || renderer.showXAxesLegend)
                {
                    g.DrawLine(axisPen, SPACING_LEFT + i * segmentX, pomY - AXIS_MARK_SIZE, SPACING_LEFT + i * segmentX, pomY + AXIS_MARK_SIZE);
                    double pointX = minX + i * axisStepX;
                    g.DrawString(pointX.ToString("f" + renderer.decPlaceCountX), renderer.axisFont, new SolidBrush(renderer.axesTextColor),
                         (SPACING_LEFT + i * segmentX) - 10, pomY + AXIS_MARK_SIZE * 2);
                }
                if (renderer.showXGrid)
                {
                    g.DrawLine(Pens.Black, SPACING_LEFT + i * segmentX, SPACING_TOP, SPACING_LEFT + i * segmentX, renderer.max_y - SPACING_BOTTOM);
                }
            }
        }

        /// <summary>
        /// Mirror of DrawXAxis for the vertical axis at x = 0, with tick i counted upward from the
        /// bottom edge of the plot area.
        /// </summary>
        private void DrawYAxis(Graphics g, Pen axisPen)
        {
            float pomX; //vodorovna poloha osy y v pixelech

            if (minX > 0)
            {
                pomX = SPACING_LEFT;
            }
            else if (maxX < 0)
            {
                pomX = renderer.max_x - SPACING_RIGHT;
            }
            else
            {
                // Fraction of the plot width from the left edge to x = 0; for minX = -2 and maxX =
                // 6 it is 2/8, a quarter of the way across.
                float pomXS = Math.Abs(minX / (minX - maxX));
                pomX = width * pomXS + SPACING_LEFT;
            }

            g.DrawLine(axisPen, pomX, renderer.max_y - SPACING_BOTTOM, pomX, SPACING_TOP); //od max_y - SPACING_BOTTOM po SPACING_TOP

            double axisStepY = (maxY - minY) / renderer.y_segment_count;

            for (int i = 0; i <= renderer.y_segment_count; i++)
            {
                if (!renderer.showYAxesLegend && (i == 0 || i == renderer.y_segment_count) || renderer.showYAxesLegend)
                {
                    g.DrawLine(axisPen, pomX - AXIS_MARK_SIZE, SPACING_TOP + height - i * segmentY, pomX + AXIS_MARK_SIZE, SPACING_TOP + height - i * segmentY);
                    double pointY = minY + i * axisStepY;
                    g.DrawString(pointY.ToString("f" + renderer.decPlaceCountY), renderer.axisFont, new SolidBrush(renderer.axesTextColor), (pomX - 40), SPACING_TOP + height - i * segmentY - 7);
                }
                if (renderer.showYGrid)
                {
                    g.DrawLine(Pens.Black, SPACING_LEFT, SPACING_TOP + height - i * segmentY, SPACING_LEFT + width, SPACING_TOP + height - i * segmentY); //od SPACING_LEFT po max_x - SPACING_RIGHT
                }
            }
        }
  
       private void DrawMyGraph(Graphics g, Pen graphPen)
        {  
			//RectangleF tvaru [X, Y, width, height]
			RectangleF src = new RectangleF(minX, minY, maxX-minX, maxY-minY);
			// A zero width or height would give a degenerate matrix. Inflating by 0.5 on each side
			// makes the range 1 unit wide, so equal values land mid-plot: all x = 3 gives a source
			// range of 2.5 to 3.5.
			if (src.Width == 0f) src.Inflate(0.5f, 0f);
			if (src.Height == 0f) src.Inflate(0f, 0.5f);

			//cilovy trojuhelnik (levy dolni, pravy dolni a levy horni vrchol)
			PointF pDestFirstPoint = new PointF(SPACING_LEFT, SPACING_TOP + height);
			PointF pDestSecondPoint = new PointF(SPACING_LEFT + width, SPACING_TOP + height);
			PointF pDestThirdPoint = new PointF(SPACING_LEFT, SPACING_TOP);
			// dest lists where the source rectangle's top-left, top-right and bottom-left corners
			// go. Because minY is the rectangle's Y, minY lands on the bottom edge and maxY on the
			// top, which flips y for screen coordinates.
			PointF[] dest = new PointF[3] { pDestFirstPoint, pDestSecondPoint, pDestThirdPoint };

			
			//Matice, ktera prevede body z obdelniku src do trojuhelniku dest
			Matrix mx = new Matrix(src, dest);

            //pole bodu pro transformaci
			PointF[] transformationPoints = new PointF[renderer.data.Count];
			// Copies each data point into a PointF so the matrix can transform the whole array in
			// place.
			for (int i = 0; i < (transformationPoints.Length); i++)
			{
                Point2D actualPoint = (Point2D)renderer.data[i];
				PointF p = new PointF((float)actualPoint.X,(float)actualPoint.Y);
				transformationPoints[i] = p;
			}

			//ta je provedena
			mx.TransformPoints(transformationPoints);

			for (int i = 0; i < transformationPoints.Length; i++)
			{
                if (renderer.showGraphMarks)
                {
                    // With no active highlight every mark is drawn; with one, the highlighted
                    // index is skipped here and drawn afterwards in its own style.
                    if (!renderer.allowHighlighting || !highlightProgress) //pokud neni zvyrazneni zakazano, normalne kresli "markery"
                    {
                        DrawPoint(g, transformationPoints[i], i);
                    }
                    else
                    {
                        if (highlightedPointIndex != i) //pokud zvyrazneni zakazano neni, a zaroven probiha, rozlisuje
                        {
                            DrawPoint(g, transformationPoints[i], i);
                        }
                    }
                }
			}
            if (renderer.allowHighlighting && highlightProgress) //pokud probiha zvyrazneni, vykresli zvyrazneny bod
            {
                 // Drawn even when showGraphMarks is false; highlightedPointIndex must lie within
                 // the data range.
                 DrawHighlightedPoint(g, transformationPoints[highlightedPointIndex]);
            }

			if (renderer.showGraphLine)
			{
				if (renderer.interpolation == CurveRenderer.Interpolation.PolyLine)
				{
					g.DrawLines(graphPen, transformationPoints);
				}
				if (renderer.interpolation == CurveRenderer.Interpolation.Bezier)
				{
                    // Control points are computed in data coordinates and then mapped with the
                    // same matrix. An affine map carries a Bezier curve onto the Bezier of its
                    // mapped control points, so the result matches a computation done in pixels.
                    prepareTangents();
                    g.SmoothingMode = SmoothingMode.AntiAlias; //vyhlazeni kresby
                    mx.TransformPoints(bezierArray);
                    g.DrawBeziers(graphPen, bezierArray);


				}
			}
        }

		/// <summary>
		/// Check if numberOfDataPoints is suitable for bezier spline rendering. If not, show error message.
		/// </summary>
		/// <returns>True if consistent; False otherwise</returns>
		private bool CheckDataBezierConsistency(Graphics g)
		{
			// DrawBeziers expects 1 + 3k points, so counts 4, 7, 10 and so on pass. On failure the
			// surface is cleared and an explanation is drawn in its place.
			if ((((renderer.data.Count - 4) % 3) == 0))
			{
				return true;
			}
			else
			{
				string outputString = "";
				outputString += "                            -== ERROR: ==- \n";
				outputString += "    Invalid number of input points for Bezier spline rendering.\n";
				outputString += "       Use polyline interpolation or correct the input data.\n\n";
				outputString += "Remarks: The first Bezier spline is drawn from the first point to the \n";
				outputString += "         fourth point in the point array. The second and third points \n";
				outputString += "         are control points that determine the shape of the curve. \n";
				outputString += "         Each subsequent curve needs exactly three more points: two \n";
				outputString += "         more control points and an ending point. The ending point \n";
				outputString += "         of the previous curve is used as the starting point for each \n";
				outputString += "         additional curve. \n";
				Font font = new Font(FontFamily.GenericMonospace, 10, FontStyle.Bold);
				g.Clear(BackColor);
				g.DrawString(outputString, font, new SolidBrush(Color.Red), renderer.max_x / 2 - 290, renderer.max_y / 2 - 90);
				return false;
			}
		}
        
        /// <summary>
        /// Draws a plus-shaped mark reaching graph_mark_size pixels each way from the point. When
        /// showIndexes is set, the index label goes above and to the right.
        /// </summary>
        private void DrawPoint(Graphics g, PointF point, int index)
        {
            Pen pen = new Pen(new SolidBrush(renderer.marksLineColor), renderer.graphMarkLineWidth);
            g.DrawLine(pen, point.X - renderer.graph_mark_size, point.Y, point.X + renderer.graph_mark_size, point.Y);
            g.DrawLine(pen, point.X, point.Y - renderer.graph_mark_size, point.X, point.Y + renderer.graph_mark_size);

            if (renderer.showIndexes)
            {
                g.DrawString(index.ToString(), renderer.indexFont, new SolidBrush(renderer.marksLineColor), point.X + 3, point.Y - 15);
            }           
        }

        /// <summary>
        /// Same cross shape as DrawPoint but with the highlight colour, width and size, and with no
        /// index label.
        /// </summary>
        private void DrawHighlightedPoint(Graphics g, PointF point)
        {
            Pen pen = new Pen(new SolidBrush(renderer.hMarksColor), renderer.hMarksLineWidth);
            g.DrawLine(pen, point.X - renderer.hMarksSize, point.Y, point.X + renderer.hMarksSize, point.Y);
            g.DrawLine(pen, point.X, point.Y - renderer.hMarksSize, point.X, point.Y + renderer.hMarksSize);
        }

        #region Standard Windows Form Methods
        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Child windows opened from the menu are closed and disposed together with this form.
			if( disposing )
			{
                if (settingsDialog != null)
                {
                    settingsDialog.Close();
                    settingsDialog.Dispose();
                }
                if (dataView != null)
                {
                    dataView.Close();
                    dataView.Dispose();
                }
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
            this.statusBar1 = new System.Windows.Forms.StatusBar();
            this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
            this.SuspendLayout();
            // 
            // statusBar1
            // 
            this.statusBar1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.statusBar1.Location = new System.Drawing.Point(0, 395);
            this.statusBar1.Name = "statusBar1";
            this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.statusBarPanel1});
            this.statusBar1.ShowPanels = true;
            this.statusBar1.Size = new System.Drawing.Size(624, 22);
            this.statusBar1.TabIndex = 1;
            // 
            // statusBarPanel1
            // 
            this.statusBarPanel1.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.statusBarPanel1.Width = 608;
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem3,
            this.menuItem1});
            this.mainMenu1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 0;
            this.menuItem3.Shortcut = System.Windows.Forms.Shortcut.F9;
            this.menuItem3.Text = "Data View [F9]";
            this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 1;
            this.menuItem1.Shortcut = System.Windows.Forms.Shortcut.F10;
            this.menuItem1.Text = "Settings [F10]";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // CurveRendererPanel
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(624, 417);
            this.Controls.Add(this.statusBar1);
            this.Menu = this.mainMenu1;
            this.MinimumSize = new System.Drawing.Size(300, 200);
            this.Name = "CurveRendererPanel";
            this.Text = "CurveRenderer";
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

        #endregion

        /// <summary>
        /// Opens a modeless data view owned by this form. Each F9 press creates a new one, and only
        /// the latest is kept for disposal.
        /// </summary>
        private void menuItem3_Click(object sender, EventArgs e)
        {
            dataView = new CurveRendererDataView(this);
            dataView.Text = this.renderer.Name + " data view";
            dataView.Show();
            dataView.Owner = this;
        }

        /// <summary>
        /// Opens the settings modally with this form as owner, passing the same renderer instance
        /// this panel draws from.
        /// </summary>
        private void menuItem1_Click(object sender, EventArgs e)
        {
            settingsDialog = new CurveRendererSettings(this.renderer);
            settingsDialog.ShowDialog(this);
        }	
    }
}
