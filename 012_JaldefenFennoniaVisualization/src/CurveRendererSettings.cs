/*
 * Lets the user edit a CurveRenderer's display fields in a PropertyGrid without touching the
 * renderer until OK is pressed. The constructor copies each renderer field into a private Style
 * object, and the grid edits that copy. ok_Click writes every field back, then resizes and
 * repaints the renderer's panel when there is one. Closing the dialog any other way leaves the
 * renderer as it was, because only ok_Click writes to it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Visualization
{
	/// <summary>
	/// Dialog editing the display settings of a <see cref="CurveRenderer"/>; opened from the
	/// Settings menu of its panel.
	/// </summary>
	public class CurveRendererSettings : Form
	{
		/// <summary>
		/// The dialog reads this renderer's fields directly in the constructor and writes them
		/// directly in ok_Click.
		/// </summary>
		private CurveRenderer renderer;

		/// <summary>
		/// This is the working copy shown in the grid, where edits land first.
		/// </summary>
		private Style style;

		public CurveRendererSettings(CurveRenderer renderer)
		{
			this.renderer = renderer;
			// Every Style property is seeded from its renderer field, so the grid opens on the
			// current settings. A field added to Style must be copied both here and in ok_Click.
			style = new Style();
			style.AxesLineColor = renderer.axesLineColor;
			style.AxesTextColor = renderer.axesTextColor;
			style.AxisFont = renderer.axisFont;
			style.MaxX = renderer.max_x;
			style.MaxY = renderer.max_y;
			style.XSegmentCount = renderer.x_segment_count;
			style.YSegmentCount = renderer.y_segment_count;
			style.ShowXGrid = renderer.showXGrid;
			style.ShowYGrid = renderer.showYGrid;
			style.ShowXAxesLegend = renderer.showXAxesLegend;
			style.ShowYAxesLegend = renderer.showYAxesLegend;
			style.DecPlaceCountX = renderer.decPlaceCountX;
			style.DecPlaceCountY = renderer.decPlaceCountY;
			style.ShowRectangle = renderer.showRectangle;
			style.ShowIndexes = renderer.showIndexes;
			style.GraphLineColor = renderer.graphLineColor;
			style.MarksLineColor = renderer.marksLineColor;
			style.Interpolation = renderer.interpolation;
			style.IndexFont = renderer.indexFont;
			style.ShowGraphMarks = renderer.showGraphMarks;
			style.ShowGraphLine = renderer.showGraphLine;
			style.GraphLineWidth = renderer.graphLineWidth;
			style.GraphMarkLineWidth = renderer.graphMarkLineWidth;
			style.GraphMarkSize = renderer.graph_mark_size;
			style.AllowHighlighting = renderer.allowHighlighting;
			style.HMarksColor = renderer.hMarksColor;
			style.HMarksFont = renderer.hMarksFont;
			style.HMarksSize = renderer.hMarksSize;
			style.HMarksLineWidth = renderer.hMarksLineWidth;

			PropertyGrid grid = new PropertyGrid();
			grid.Dock = DockStyle.Fill;
			// The grid lists Style's public properties, grouped by their Category attributes.
			grid.SelectedObject = style;
			Button ok = new Button();
			ok.Text = "OK";
			ok.Dock = DockStyle.Bottom;
			// On a modally shown dialog the Click handler still runs before the dialog closes, so
			// the values are written back before ShowDialog returns OK.
			ok.DialogResult = DialogResult.OK;
			ok.Click += new EventHandler(ok_Click);
			// The Fill grid is added before the Bottom button. Docking lays out later-added
			// controls first, so the button takes its strip at the bottom and the grid fills the
			// rest.
			Controls.Add(grid);
			Controls.Add(ok);
			// AcceptButton maps the Enter key to the OK button.
			AcceptButton = ok;
			Text = "CurveRenderer Settings";
			ClientSize = new Size(320, 480);
		}

		private void ok_Click(object sender, EventArgs e)
		{
			renderer.axesLineColor = style.AxesLineColor;
			renderer.axesTextColor = style.AxesTextColor;
			renderer.axisFont = style.AxisFont;
			renderer.max_x = style.MaxX;
			renderer.max_y = style.MaxY;
			// Segment counts are kept at 1 or more: a count of 0 or -3 from the grid is stored as
			// 1.
			renderer.x_segment_count = Math.Max(1, style.XSegmentCount);
			renderer.y_segment_count = Math.Max(1, style.YSegmentCount);
			renderer.showXGrid = style.ShowXGrid;
			renderer.showYGrid = style.ShowYGrid;
			renderer.showXAxesLegend = style.ShowXAxesLegend;
			renderer.showYAxesLegend = style.ShowYAxesLegend;
			renderer.decPlaceCountX = style.DecPlaceCountX;
			renderer.decPlaceCountY = style.DecPlaceCountY;
			renderer.showRectangle = style.ShowRectangle;
			renderer.showIndexes = style.ShowIndexes;
			renderer.graphLineColor = style.GraphLineColor;
			renderer.marksLineColor = style.MarksLineColor;
			renderer.interpolation = style.Interpolation;
			renderer.indexFont = style.IndexFont;
			renderer.showGraphMarks = style.ShowGraphMarks;
			renderer.showGraphLine = style.ShowGraphLine;
			renderer.graphLineWidth = style.GraphLineWidth;
			renderer.graphMarkLineWidth = style.GraphMarkLineWidth;
			renderer.graph_mark_size = style.GraphMarkSize;
			renderer.allowHighlighting = style.AllowHighlighting;
			renderer.hMarksColor = style.HMarksColor;
			renderer.hMarksFont = style.HMarksFont;
			renderer.hMarksSize = style.HMarksSize;
			renderer.hMarksLineWidth = style.HMarksLineWidth;
			if (renderer.panel != null)
			{
				// The panel takes max_x and max_y from its client size on Refresh.
				renderer.panel.ClientSize = new Size(renderer.max_x, renderer.max_y);
				// ClientSize is set from the edited values first; refreshing before that would
				// read the old size back and lose the new MaxX and MaxY.
				renderer.panel.Refresh();
			}
		}

		/// <summary>
		/// A plain property bag for the grid: its property names and Category attributes are what
		/// the user sees, and it holds no link back to the renderer.
		/// </summary>
		private class Style
		{
			[Category("Axes")] public Color AxesLineColor { get; set; }
			[Category("Axes")] public Color AxesTextColor { get; set; }
			[Category("Axes")] public Font AxisFont { get; set; }
			[Category("Axes")] public int MaxX { get; set; }
			[Category("Axes")] public int MaxY { get; set; }
			[Category("Axes")] public int XSegmentCount { get; set; }
			[Category("Axes")] public int YSegmentCount { get; set; }
			[Category("Axes")] public bool ShowXGrid { get; set; }
			[Category("Axes")] public bool ShowYGrid { get; set; }
			[Category("Axes")] public bool ShowXAxesLegend { get; set; }
			[Category("Axes")] public bool ShowYAxesLegend { get; set; }
			[Category("Axes")] public int DecPlaceCountX { get; set; }
			[Category("Axes")] public int DecPlaceCountY { get; set; }
			[Category("Axes")] public bool ShowRectangle { get; set; }
			[Category("Graph")] public bool ShowIndexes { get; set; }
			[Category("Graph")] public Color GraphLineColor { get; set; }
			[Category("Graph")] public Color MarksLineColor { get; set; }
			/// <summary>
			/// This is an enum property, so the grid offers its values as a drop-down list.
			/// </summary>
			[Category("Graph")] public CurveRenderer.Interpolation Interpolation { get; set; }
			[Category("Graph")] public Font IndexFont { get; set; }
			[Category("Graph")] public bool ShowGraphMarks { get; set; }
			[Category("Graph")] public bool ShowGraphLine { get; set; }
			[Category("Graph")] public int GraphLineWidth { get; set; }
			[Category("Graph")] public int GraphMarkLineWidth { get; set; }
			[Category("Graph")] public int GraphMarkSize { get; set; }
			[Category("Highlighting")] public bool AllowHighlighting { get; set; }
			[Category("Highlighting")] public Color HMarksColor { get; set; }
			[Category("Highlighting")] public Font HMarksFont { get; set; }
			[Category("Highlighting")] public int HMarksSize { get; set; }
			[Category("Highlighting")] public int HMarksLineWidth { get; set; }
		}
	}
}
