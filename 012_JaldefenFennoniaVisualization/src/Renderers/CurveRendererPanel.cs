using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Jaldefen.Fennonia;

namespace Jaldefen.Fennonia.Visualization.Renderers
{
    /// <summary>
    /// Modal window that draws renderer.data as a chart; renderer.max_x and renderer.max_y are both
    /// read as the client size and written back on every resize.
    /// </summary>
    public class CurveRendererPanel : System.Windows.Forms.Form
    {
        /// <summary>
        /// Margins between the client edges and the plotting area; the axis labels and the status
        /// bar sit in these gaps.
        /// </summary>
        private const float SPACING_TOP = 30f;
        private const float SPACING_BOTTOM = 50f;
        private const float SPACING_LEFT = 50f;
        private const float SPACING_RIGHT = 30f;

        private const float AXIS_MARK_SIZE = 5f;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.StatusBar statusBar1;
        private System.Windows.Forms.StatusBarPanel statusBarPanel1;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem3;

        internal CurveRenderer renderer;

        // Dialog for renderer settings.
        private CurveRendererSettings settingsDialog;

        // Data view panel.
        private CurveRendererDataView dataView;

        // Index of highlighted input data curve point.
        internal int highlightedPointIndex;

        // Variable that inidicates whether the highlighting is in progress.
        internal bool highlightProgress;

        // Extremes of the input data.
        private float minX;
        private float maxX;
        private float minY;
        private float maxY;

        // Width and height of the rendering area.
        private float width;
        private float height;

        // Size of one segment of x and y axes defined by division marks.
        private float segmentX;
        private float segmentY;

        // Variable that indicates whether the rendering process is in progress.
        private bool renderingInProgress;

        // Points of interpolating beziers.
        private PointF[] bezierArray;

        // Creates the inner tagents of the final curve based on the initial array
        // of points.
        private void prepareTangents()
        {
            // Solves a tridiagonal system for the tangent at each point of a cubic Hermite spline,
            // then turns those tangents into Bezier control points. At least two points are
            // needed, because d[1] and d[d.Length - 2] are read.
            Point2D[] p = new Point2D[renderer.data.Count]; // Vector p.
            Point2D[] d = new Point2D[renderer.data.Count]; // Vector d.

            // Copy initial points into the vector d.
            for (int i = 0; i < renderer.data.Count; i++)
            {
                d[i] = (Point2D) renderer.data[i];
            }

            // Each row holds the sub-diagonal, diagonal, super-diagonal and right-hand side.
            // Point2D is used so that X and Y are solved together, each in its own component.
            Point2D[,] M = new Point2D[d.Length,4]; // Temporary matrix.

            //Solve tridiagonal system of linear equations.
            //Create matrix M of tridiagonal system.
            M[0, 0] = new Point2D(0.0, 0.0);
            // End rows 2·t0 + t1 = 3·(d1 − d0) give natural end conditions; inner rows are t(i−1)
            // + 4·t(i) + t(i+1) = 3·(d(i+1) − d(i−1)).
            M[0, 1] = new Point2D(2.0, 2.0);
            M[0, 2] = new Point2D(1.0, 1.0);
            M[0, 3] = 3 * (d[1] - d[0]);

            for (int i = 1; i < d.Length - 1; i++)
            {
                M[i, 0] = new Point2D(1.0, 1.0);
                M[i, 1] = new Point2D(4.0, 4.0);
                M[i, 2] = new Point2D(1.0, 1.0);
                M[i, 3] = 3 * (d[i + 1] - d[i - 1]);
            }

            M[d.Length - 1, 0] = new Point2D(1.0, 1.0);
            M[d.Length - 1, 1] = new Point2D(2.0, 2.0);
            M[d.Length - 1, 2] = new Point2D(0.0, 0.0);
            M[d.Length - 1, 3] = 3 * (d[d.Length - 1] - d[d.Length - 2]);

            Point2D factor;

            // Forward sweep.
            for (int i = 1; i < d.Length; i++)
            {
                // Scales row i so that its sub-diagonal equals the previous diagonal, then
                // subtracts the previous row. Row 0 keeps its zero sub-diagonal.
                factor = M[i - 1, 1] / M[i, 0];
                M[i, 1] *= factor;
                M[i, 2] *= factor;
                M[i, 3] *= factor;
                M[i, 1] -= M[i - 1, 2];
                M[i, 3] -= M[i - 1, 3];
            }

            // Backward substitution.
            for (int i = d.Length - 2; i > -1; i--)
            {
                // Same elimination upward on the super-diagonal. The last row keeps its zero
                // super-diagonal, so no division by it happens.
                factor = M[i + 1, 1] / M[i, 2];
                M[i, 1] *= factor;
                M[i, 3] *= factor;
                M[i, 3] -= M[i + 1, 3];
            }

            // Computing final results in the point array p.
            for (int i = 0; i < d.Length; i++)
            {
                // Dividing by 3 turns each tangent into the offset from a point to its adjacent
                // Bezier control point, as a Hermite-to-Bezier conversion needs.
                p[i] = M[i, 3] / M[i, 1] / 3;
            }

            // Copy results of the second degree iterpolation into bezierArray; 
            // the results have the form: 
            // P0, T0^+, T1^-, P1, T1^+, T2^-, P2, T2^+, T3^-, ..., Pk
            bezierArray = new PointF[d.Length + 2 * (d.Length - 1)];
            bezierArray[0] = new PointF((float) d[0].X, (float) d[0].Y);

            // Copy all the other values into bezierArray.
            for (int i = 1; i < d.Length; i++)
            {
                Point2D point; // Helper point.
                point = p[i - 1] + d[i - 1];
                bezierArray[i * 3 - 2] = new PointF((float) point.X, (float) point.Y);
                point = d[i] - p[i];
                bezierArray[i * 3 - 1] = new PointF((float) point.X, (float) point.Y);
                point = d[i];
                bezierArray[i * 3] = new PointF((float) point.X, (float) point.Y);
            }
        }

        // Constructor that takes a reference to the associated renderer and
        // initializes its renderer-related properties.
        public CurveRendererPanel(CurveRenderer renderer)
        {
            this.renderer = renderer;
            InitializeComponent();
            this.Text = this.renderer.Name + " panel";
        }

        // Starts rendering the curve.
        internal void Render()
        {
            // OnResize and Refresh do nothing until this is set, so the constructor's layout pass
            // draws nothing with unset extremes.
            renderingInProgress = true; // Enable SizeChanged event handler.

            // Determine minimum and maximum input values that serve for 
            // computing proper labels of X and Y axes.
            minX = FindMinX();
            maxX = FindMaxX();
            minY = FindMinY();
            maxY = FindMaxY();

            // Determine width and heigth of the rendering area (make gaps between
            // the sides of the rendering area and the X and Y axes.
            width = renderer.max_x - SPACING_LEFT - SPACING_RIGHT;
            height = renderer.max_y - SPACING_TOP - SPACING_BOTTOM;

            // Determine the size of one segment of axes.
            segmentX = width / renderer.x_segment_count;
            segmentY = height / renderer.y_segment_count;

            base.ClientSize = new Size(renderer.max_x, renderer.max_y); // Adjust window size.
            statusBarPanel1.Text = " Number of points: " + renderer.data.Count +
                " (for data view press F9)";

            // Blocks the caller until the window is closed.
            this.ShowDialog(); // Create modal panel.
        }

        // Finds minimum x value in the input array of points.
        private float FindMinX()
        {
            // With no points this returns Single.MaxValue, and the matching max finder returns
            // Single.MinValue. RenderCurve draws only the error text in that case, so these values
            // are never plotted.
            float minX = Single.MaxValue;

            for (int i = 0; i < renderer.data.Count; i++)
            {
                if (((Point2D) renderer.data[i]).X < minX) minX = (float) ((Point2D)renderer.data[i]).X;
            }

            return minX;
        }

        // Finds maximum x value in the input array of points.
        private float FindMaxX()
        {
            float maxX = Single.MinValue;

            for (int i = 0; i < renderer.data.Count; i++)
            {
                if (((Point2D) renderer.data[i]).X > maxX) maxX = (float) ((Point2D) renderer.data[i]).X;
            }

            return maxX;
        }

        // Finds minimum y value in the input array of points.
        private float FindMinY()
        {
            float minY = Single.MaxValue;

            for (int i = 0; i < renderer.data.Count; i++)
            {
                if (((Point2D) renderer.data[i]).Y < minY) minY = (float) ((Point2D) renderer.data[i]).Y;
            }

            return minY;
        }

        // Finds maximum y value in the input array of points.
        private float FindMaxY()
        {
            float maxY = Single.MinValue;

            for (int i = 0; i < renderer.data.Count; i++)
            {
                if (((Point2D) renderer.data[i]).Y > maxY) maxY = (float) ((Point2D) renderer.data[i]).Y;
            }

            return maxY;
        }

        // Override of the OnPaint() event handler for the renderer control.
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            RenderCurve(g);
            base.OnPaint(e);
        }

        // Dynamically adjusts new panel size.
        protected override void OnResize(EventArgs e)
        {
            if (renderingInProgress)
            {
                Refresh();
            }
            base.OnResize(e);
        }

        // Just adjusts current panel on request and doesn't do anything extra.
        public override void Refresh()
        {
            if (renderingInProgress)
            {
                // The new client size is written back into the shared renderer, so it carries over
                // to later renders.
                renderer.max_x = base.ClientSize.Width;
                renderer.max_y = base.ClientSize.Height;

                // Determine width and heigth of the rendering area.
                width = renderer.max_x - SPACING_LEFT - SPACING_RIGHT;
                height = renderer.max_y - SPACING_TOP - SPACING_BOTTOM;

                // Determine the size of one segment of axes.
                segmentX = width / renderer.x_segment_count;
                segmentY = height / renderer.y_segment_count;

                // This Graphics comes from CreateGraphics, and the paint that base.Refresh
                // triggers draws the chart again.
                Graphics g = this.CreateGraphics();

                this.RenderCurve(g);
                g.Dispose();
                base.Refresh();
            }
        }

        // Prepares and executes curve rendering.
        private void RenderCurve(Graphics g)
        {
            Pen axisPen, graphPen;

            // With fewer than two points the spline and DrawLines cannot run, so a message is
            // drawn in their place.
            if (renderer.data.Count > 1)
            {
                axisPen = new Pen(new SolidBrush(renderer.axesLineColor), 2);
                graphPen = new Pen(new SolidBrush(renderer.graphLineColor), renderer.graphLineWidth);

                // Draw axis X.
                DrawXAxis(g, axisPen);

                // Draw axis Y.
                DrawYAxis(g, axisPen);

                // Draw frame around the rendering area.
                if (renderer.showRectangle)
                {
                    g.DrawRectangle(Pens.Black, SPACING_LEFT, SPACING_TOP,
                                    renderer.max_x - SPACING_RIGHT - SPACING_LEFT,
                                    renderer.max_y - SPACING_BOTTOM - SPACING_TOP);
                }

                // Draw actual graph.
                DrawMyGraph(g, graphPen);
            }
            else
            {
                Font font = new Font(FontFamily.GenericMonospace, 10, FontStyle.Bold);

                g.DrawString("               -== ERROR: ==-\n" +
                    "Input array must contain two points minimally.\n" +
                    "           Cannot render the graph.", font,
                    new SolidBrush(Color.Red), renderer.max_x / 2 - 185,
                    renderer.max_y / 2 - 50);
            }
        }

        // Draws the X axis together with labels and marks.
        private void DrawXAxis(Graphics g, Pen axisPen)
        {
            float y, yTemp;

            // Compute the y axis position.
            if (minY > 0f)
            {
                y = renderer.max_y - SPACING_BOTTOM;
            }
            else if (maxY < 0)
            {
                y = SPACING_TOP;
            }
            else
            {
                // Fraction of the height from the top down to zero. For minY = -10 and maxY = 30
                // this is 30/40 = 0.75. If minY equals maxY the division gives NaN.
                yTemp = maxY / (maxY - minY);
                y = height * yTemp + SPACING_TOP;
            }


            g.DrawLine(axisPen, SPACING_LEFT, y, renderer.max_x - SPACING_RIGHT, y);

            // The label step is in data units, while segmentX is in pixels. Both split the axis
            // into x_segment_count parts, so label i sits at tick i.
            double step = (maxX - minX) / renderer.x_segment_count;

            for (int i = 0; i <= renderer.x_segment_count; i++)
            {
                // With the legend off, only the two end ticks are labelled.
                if (renderer.showXAxesLegend || (!renderer.showXAxesLegend && (i == 0 || i == renderer.x_segment_count)))
                {
                    // Draw division marks
                    g.DrawLine(axisPen, (float) (SPACING_LEFT + i * segmentX), y - AXIS_MARK_SIZE,
                                        (float) (SPACING_LEFT + i * segmentX), y + AXIS_MARK_SIZE);
                    // Draw division notation.
                    double number = minX + i * step;
                    // Numeric format string such as "f2", which gives two decimal places.
                    string dec = "f" + renderer.decPlaceCountX;
                    g.DrawString(number.ToString(dec), renderer.axisFont,
                                new SolidBrush(renderer.axesTextColor),
                                (float) (SPACING_LEFT + i * segmentX - 10), y + 10);
                }

                if (renderer.showXGrid)
                {
                    // Draw grid.
                    g.DrawLine(Pens.Black, (float) (SPACING_LEFT + i * segmentX), SPACING_TOP, (float) (SPACING_LEFT + i * segmentX),
                                        renderer.max_y - SPACING_BOTTOM);
                }
            }
        }

        // Draws the Y axis together with labels and marks.
        private void DrawYAxis(Graphics g, Pen axisPen)
        {
            float x, xTemp;

            // Compute x axis position.
            if (minX > 0f)
            {
                x = SPACING_LEFT;
            }
            else if (maxX < 0)
            {
                x = renderer.max_x - SPACING_RIGHT;
            }
            else
            {
                // Fraction of the width from the left edge across to x = 0. For minX = -10 and
                // maxX = 30 this is 0.25.
                xTemp = System.Math.Abs(minX / (minX - maxX));
                x = width * xTemp + SPACING_LEFT;
            }

            g.DrawLine(axisPen, x, renderer.max_y - SPACING_BOTTOM, x, SPACING_TOP);

            double step = (maxY - minY) / renderer.y_segment_count;

            for (int i = 0; i <= renderer.y_segment_count; i++)
            {
                if (renderer.showYAxesLegend || (!renderer.showYAxesLegend && (i == 0 || i == renderer.y_segment_count)))
                {
                    // Draw division marks.
                    g.DrawLine(axisPen, x - AXIS_MARK_SIZE, SPACING_TOP + height - (i * segmentY),
                                        x + AXIS_MARK_SIZE, SPACING_TOP + height - (i * segmentY));
                    // Draw division notation.
                    double number = minY + i * step;
                    string dec = "f" + renderer.decPlaceCountY;
                    g.DrawString(number.ToString(dec), renderer.axisFont, 
                                new SolidBrush(renderer.axesTextColor),
                                x - 40f, SPACING_TOP + height - (i * segmentY) - 7);
                }

                if (renderer.showYGrid)
                {
                    // Draw the grid.
                    g.DrawLine(Pens.Black, SPACING_LEFT, SPACING_TOP + height - (i * segmentY), 
                                SPACING_LEFT + width, SPACING_TOP + height - (i * segmentY));
                }
            }
        }

        // Renders the input data as a curve.
        private void DrawMyGraph(Graphics g, Pen graphPen)
        {
            // Initialize a rectangle that must be mapped on the corners of rendering area. 
            RectangleF src = new RectangleF(minX, minY, maxX - minX, maxY - minY);
            if (src.Width == 0f) src.Inflate(0.5f, 0f);
            if (src.Height == 0f) src.Inflate(0f, 0.5f);

            // Corners of the renderer area.
            PointF p0 = new PointF(SPACING_LEFT, SPACING_TOP + height);
            PointF p1 = new PointF(SPACING_LEFT + width, SPACING_TOP + height);
            PointF p2 = new PointF(SPACING_LEFT, SPACING_TOP);

            // Create transforming matrix.
            System.Drawing.Drawing2D.Matrix transformMatrix = 
                new System.Drawing.Drawing2D.Matrix(src, new PointF[] { p0, p1, p2 });

            // Array of points for curve rendering.
            PointF[] renderArray;

            // Initialize renderer array of points.
            renderArray = new PointF[renderer.data.Count];
            for (int i = 0; i < renderArray.Length; i++)
            {
                Point2D p = (Point2D) renderer.data[i];
                PointF point = new PointF((float) p.X, (float) p.Y);
                renderArray[i] = point;
            }

            // Transform input data.
            transformMatrix.TransformPoints(renderArray);

            // Marks the points if requested.
            for(int i = 0; i< renderArray.Length; i++)
            {
                if (renderer.showGraphMarks)
                {
                    // With highlighting active, the highlighted index gets no regular cross and is
                    // drawn in DrawHighlightedPoint instead.
                    if (!renderer.allowHighlighting || !highlightProgress)
                    {
                        // Draw regular point.
                        DrawPoint(g, renderArray[i], i);
                    }
                    else if (highlightedPointIndex != i)
                    {
                        DrawPoint(g, renderArray[i], i);
                    }
                }
            }

            // Highlight point if it has already been chosen.
            if (renderer.allowHighlighting && highlightProgress)
            {
                // highlightedPointIndex must be a valid index into the data while
                // highlightProgress is set.
                DrawHighlightedPoint(g, renderArray[highlightedPointIndex]);
            }

            if (renderer.showGraphLine)
            {
                if(renderer.interpolation == CurveRenderer.Interpolation.Polyline)
                {
                    g.DrawLines(graphPen, renderArray);
                }
                else if (renderer.interpolation == CurveRenderer.Interpolation.Bezier) 
                {
                    // The spline is rebuilt from raw data coordinates on every paint, then mapped
                    // through the same matrix as the marks.
                    prepareTangents(); // Create Hermite spline.
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias; // Blur edges a little bit.
                    transformMatrix.TransformPoints(bezierArray); // Transform points of the input data.
                    g.DrawBeziers(graphPen, bezierArray); // Draw the rendering curve.
                }
            }
        }

        // Checks, whether input data are consistent with selected Bezier 
        // interpolation.
        private bool CheckDataBezierConsistency(Graphics g)
        {
            // DrawBeziers needs 3n+1 points, so a count of 4, 7, 10 and so on passes.
            if ((renderer.data.Count - 4) % 3 == 0) return true;

            string errorStr = "";
            errorStr += "                            -== ERROR: ==- \n";
            errorStr += "    Invalid number of input points for Bezier spline rendering.\n";
            errorStr += "       Use polyline interpolation or correct the input data.\n\n";
            errorStr += "Remarks: The first Bezier spline is drawn from the first point to the \n";
            errorStr += "         fourth point in the point array. The second and third points \n";
            errorStr += "         are control points that determine the shape of the curve. \n";
            errorStr += "         Each subsequent curve needs exactly three more points: two \n";
            errorStr += "         more control points and an ending point. The ending point \n";
            errorStr += "         of the previous curve is used as the starting point for each \n";
            errorStr += "         additional curve. \n";

            Font font = new Font(FontFamily.GenericMonospace, 10, FontStyle.Bold);

            g.Clear(this.BackColor);

            g.DrawString(errorStr, font,
                new SolidBrush(Color.Red), renderer.max_x / 2 - 290,
                renderer.max_y / 2 - 90);

            return false;
        }

        // Draws the specified point as a cross.
        private void DrawPoint(Graphics g, PointF point, int index)
        {
            Pen marksPen = new Pen(new SolidBrush(renderer.marksLineColor), renderer.graphMarkLineWidth);
            g.DrawLine(marksPen, point.X - renderer.graph_mark_size, point.Y, point.X + renderer.graph_mark_size, point.Y);
            g.DrawLine(marksPen, point.X, point.Y - renderer.graph_mark_size, point.X, point.Y + renderer.graph_mark_size);

            if (renderer.showIndexes) g.DrawString(index.ToString(), renderer.indexFont, new SolidBrush(renderer.marksLineColor), point.X + 3, point.Y - 15);
        }

        // Draws the specified point as a highlighted point.
        private void DrawHighlightedPoint(Graphics g, PointF point)
        {
            Pen marksPen = new Pen(new SolidBrush(renderer.hMarksColor), renderer.hMarksLineWidth);
            g.DrawLine(marksPen, point.X - renderer.hMarksSize, point.Y, point.X + renderer.hMarksSize, point.Y);
            g.DrawLine(marksPen, point.X, point.Y - renderer.hMarksSize, point.X, point.Y + renderer.hMarksSize);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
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
        		if (components != null) 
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

        private void menuItem3_Click(object sender, EventArgs e)
        {
            // A new data view is created on each F9 press, and only the last one is kept for
            // Dispose.
            dataView = new CurveRendererDataView(this);
            dataView.Text = renderer.Name + " data view";
            dataView.Show();
            dataView.Owner = this;
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            settingsDialog = new CurveRendererSettings(renderer);
            settingsDialog.ShowDialog(this);
        }
	}
}
