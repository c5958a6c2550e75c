/*
 * A WinForms window that plots the components of a vector as a line graph, with the index on the X
 * axis and the value on the Y axis. The constructor flattens the vector into a double array and
 * fixes the value range once. Refresh, also called on every resize, recomputes the plot area and
 * segment sizes from the client size, and RenderVector then draws the axes, the frame and the
 * polyline. All drawing helpers read the shared layout fields, so these fields must be recomputed
 * before drawing. The internal display fields switch grids, legends and point marks on and off.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Numerics {
  public class VectorRendererPanel : System.Windows.Forms.Form {
    private System.Windows.Forms.StatusBar statusBar1;
    private System.Windows.Forms.StatusBarPanel statusBarPanel1;
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.MainMenu mainMenu1;
    private System.Windows.Forms.MenuItem menuItem1;

    /// <summary>
    /// Client-area size in pixels. The plot area is this size minus the four SPACING margins.
    /// </summary>
    int max_x = 600;
    int max_y = 400;

    internal float graph_mark_size = 6;

    const float SPACING_TOP = 30;
    const float SPACING_BOTTOM = 50;
    const float SPACING_LEFT = 50;
    const float SPACING_RIGHT = 30;
    const float AXIS_MARK_SIZE = 5;

    /// <summary>
    /// Number of vertical divisions on the Y axis. The axis gets one more tick than this count, for
    /// example 11 ticks for 10.
    /// </summary>
    internal int y_segment_count = 10;
    internal bool showXGrid = false;
    internal bool showYGrid = false;
    internal bool showXAxesLegend = false;
    internal bool showYAxesLegend = false;
    internal bool showGraphMarks = true;
    internal int graphLineWidth = 2;
    internal int graphMarkLineWidth = 3;
    internal Color graphLineColor = Color.Blue;
    internal Color marksLineColor = Color.Red;

    double[] data;

    float width;
    float height;

    double maxValue;
    double minValue;
    float segmentX;
    float segmentY;

    public VectorRendererPanel(IVector data) {
      // Accepts Vector2D, Vector3D or VectorND. Any other IVector reaches the VectorND cast in the
      // last branch, which throws InvalidCastException.
      if(data.GetType() == typeof(Vector2D))
        this.data = new double[] { ((Vector2D)data).X, ((Vector2D)data).Y };
      else if(data.GetType() == typeof(Vector3D))
        this.data = new double[] { ((Vector3D)data).X, ((Vector3D)data).Y, ((Vector3D)data).Z };
      else
        this.data = ((VectorND)data).Values;
      // The minimum must be found first, because FindMaxInData compares its maximum against
      // minValue to detect constant data.
      minValue = FindMinInData(this.data);
      maxValue = FindMaxInData(this.data);
      InitializeComponent();
      // Overrides the 624 x 417 size set in InitializeComponent with max_x by max_y, so this line
      // must run after that call.
      ClientSize = new System.Drawing.Size(max_x, max_y);
      statusBarPanel1.Text = " Renderered data: " + data.ToString();
      // Example with the default 600 x 400 client area: width = 600 - 50 - 30 = 520 and height =
      // 400 - 30 - 50 = 320. With 5 values, segmentX = 130 and segmentY = 32.
      width = max_x - SPACING_LEFT - SPACING_RIGHT;
      height = max_y - SPACING_TOP - SPACING_BOTTOM;
      // With a single value the divisor is 0, and float division yields infinity instead of
      // throwing. RenderVector catches that case because it draws only when there are at least two
      // values.
      segmentX = width / (this.data.Length - 1);
      segmentY = height / y_segment_count;
    }

    protected override void OnPaint(PaintEventArgs e) {
      Graphics g = e.Graphics;
      RenderVector(g);
      base.OnPaint(e);
    }

    /// <summary>
    /// Recomputes the layout for the new client size before the window repaints.
    /// </summary>
    protected override void OnResize(EventArgs e) {
      Refresh();
      base.OnResize(e);
    }

    /// <summary>
    /// Takes the size from ClientSize instead of max_x and max_y, recomputes every layout field,
    /// draws immediately through CreateGraphics, and then lets the base Refresh invalidate the
    /// window, which leads to OnPaint.
    /// </summary>
    public override void Refresh() {
      max_x = ClientSize.Width;
      max_y = ClientSize.Height;
      width = max_x - SPACING_LEFT - SPACING_RIGHT;
      height = max_y - SPACING_TOP - SPACING_BOTTOM;
      segmentX = width / (data.Length - 1);
      segmentY = height / y_segment_count;
      RenderVector(CreateGraphics());
      base.Refresh();
    }

    #region Private functions

    private double FindMaxInData(double[] data) {
      double max = Double.MinValue;
      for(int i = 0; i < data.Length; i++)
        if(data[i] > max)
          max = data[i];
      // When every value is equal, max and min would coincide and DrawMyGraph would divide by
      // zero, so max is raised by 1. Example: data [3, 3] gives the range 3 to 4.
      if(max == minValue)
        return max + 1; // generate visible graph, when data is constant
      return max;
    }

    private double FindMinInData(double[] data) {
      double min = Double.MaxValue;
      for(int i = 0; i < data.Length; i++)
        if(data[i] < min)
          min = data[i];
      return min;
    }

    private void RenderVector(Graphics g) {
      // At least two values are needed for segmentX and for a polyline. For one value the method
      // shows an error text instead of a graph.
      if(data.Length > 1) {
        Pen axisPen = new Pen(new SolidBrush(Color.Black), 2);
        Pen graphPen = new Pen(new SolidBrush(graphLineColor), graphLineWidth);
        Font axisFont = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold);

        DrawXAxis(g, axisPen, axisFont);
        DrawYAxis(g, axisPen, axisFont);
        g.DrawRectangle(Pens.Black, SPACING_LEFT, SPACING_TOP, max_x - SPACING_RIGHT - SPACING_LEFT,
            max_y - SPACING_BOTTOM - SPACING_TOP);
        DrawMyGraph(g, graphPen);
      } else {
        Font errFont = new Font(FontFamily.GenericMonospace, 10, FontStyle.Bold);
        g.DrawString("           -== ERROR: ==-\n    Input data must be a Vector.\nThis is not Vector, but Scalar value.\n  Cannot paint the graph of Vector.", errFont, new SolidBrush(Color.Red), max_x / 2 - 160, max_y / 2 - 50);
      }
    }


    private void DrawMyGraph(Graphics g, Pen graphPen) {
      // Value per Y division. Example: min 0, max 10 and 10 divisions give 1 per division.
      double steps = (maxValue - minValue) / (float)y_segment_count;
      Point[] points = new Point[data.Length]; //for g.DrawLines(Pen, Point[])

      for(int i = 0; i < data.Length; i++) {
        // Maps a value to a pixel row measured up from the bottom of the plot. Example: min 0,
        // steps 1, segmentY 32, height 320 and value 5 give 30 + 320 - 5 * 32 = 190; the minimum
        // value lands on the bottom edge at 350.
        Point p = new Point((int)(SPACING_LEFT + i * segmentX), (int)(SPACING_TOP + height - ((data[i] - minValue) / steps) * segmentY));
        points[i] = p;
        if(showGraphMarks)
          DrawPoint(g, p);
      }

      g.DrawLines(graphPen, points);
    }

    private void DrawXAxis(Graphics g, Pen axisPen, Font axisFont) {
      g.DrawLine(axisPen, SPACING_LEFT, max_y - SPACING_BOTTOM, max_x - SPACING_RIGHT, max_y - SPACING_BOTTOM);
      for(int i = 0; i < data.Length; i++) {
        // With the legend off, only the first and the last index get a tick and a label. With the
        // legend on, every index gets both.
        if(showXAxesLegend || (!showXAxesLegend && (i == 0 || i == data.Length - 1))) {
          g.DrawLine(axisPen, SPACING_LEFT + i * segmentX, max_y - SPACING_BOTTOM - AXIS_MARK_SIZE,
            SPACING_LEFT + i * segmentX, max_y - SPACING_BOTTOM + AXIS_MARK_SIZE);
          // The label is shifted 6 pixels to the left so that it sits roughly centred under the
          // tick.
          g.DrawString(i.ToString(), axisFont, new SolidBrush(Color.Black), SPACING_LEFT + i * segmentX - 6, max_y - SPACING_BOTTOM + 10);
        }
        if(showXGrid)
          g.DrawLine(Pens.Black, SPACING_LEFT + i * segmentX, SPACING_TOP, SPACING_LEFT + i * segmentX, max_y - SPACING_BOTTOM);
      }
    }

    private void DrawYAxis(Graphics g, Pen axisPen, Font axisFont) {
      g.DrawLine(axisPen, SPACING_LEFT, max_y - SPACING_BOTTOM, SPACING_LEFT, SPACING_TOP);
      double steps = (maxValue - minValue) / (float)y_segment_count;
      // Uses <= so that both ends are drawn: i = 0 is minValue at the bottom and i =
      // y_segment_count is maxValue at the top.
      for(int i = 0; i <= y_segment_count; i++) {
        if(showYAxesLegend || (!showYAxesLegend && (i == 0 || i == y_segment_count))) {
          g.DrawLine(axisPen, SPACING_LEFT - AXIS_MARK_SIZE, SPACING_TOP + height - i * segmentY,
            SPACING_LEFT + AXIS_MARK_SIZE, SPACING_TOP + height - i * segmentY);
          double val = minValue + i * steps;
          // Labels show one decimal place. Example: min 0 and steps 0.25 give the labels "0.0",
          // "0.3", "0.5" and so on.
          g.DrawString(val.ToString("f1"), axisFont, new SolidBrush(Color.Black), 10, SPACING_TOP + height - i * segmentY - 7);
        }
        if(showYGrid)
          g.DrawLine(Pens.Black, SPACING_LEFT, SPACING_TOP + height - i * segmentY, SPACING_LEFT + width,
            SPACING_TOP + height - i * segmentY);
      }
    }

    /// <summary>
    /// Draws a cross centred on the point, with arms of graph_mark_size pixels in each direction.
    /// </summary>
    private void DrawPoint(Graphics g, Point point) {
      Pen markPen = new Pen(new SolidBrush(marksLineColor), graphMarkLineWidth);
      g.DrawLine(markPen, point.X - graph_mark_size, point.Y, point.X + graph_mark_size, point.Y);
      g.DrawLine(markPen, point.X, point.Y - graph_mark_size, point.X, point.Y + graph_mark_size);
    }
    #endregion


    #region Designer code
    /// <summary>
    /// Override original Dispose
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing) {
      if(disposing) {
        if(components != null) {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      this.statusBar1 = new System.Windows.Forms.StatusBar();
      this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
      this.mainMenu1 = new System.Windows.Forms.MainMenu();
      this.menuItem1 = new System.Windows.Forms.MenuItem();
      ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
      this.SuspendLayout();
      // 
      // statusBar1
      // 
      this.statusBar1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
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
                                                                              this.menuItem1});
      this.mainMenu1.RightToLeft = System.Windows.Forms.RightToLeft.No;
      // 
      // menuItem1
      // 
      this.menuItem1.Index = 0;
      this.menuItem1.Shortcut = System.Windows.Forms.Shortcut.F10;
      this.menuItem1.Text = "Settings [F10]";
      this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
      // 
      // VectorRendererPanel
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(624, 417);
      this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                  this.statusBar1});
      this.Menu = this.mainMenu1;
      this.MinimumSize = new System.Drawing.Size(300, 200);
      this.Name = "VectorRendererPanel";
      this.Text = "VectorRenderer Window";
      ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Opens the settings dialog modally, with this form as its owner and as its constructor
    /// argument.
    /// </summary>
    private void menuItem1_Click(object sender, System.EventArgs e) {
      VectorRendererSettings vrs = new VectorRendererSettings(this);
      vrs.ShowDialog(this);
    }
  }

}
