/*
 * Lets the user edit a VectorRendererPanel's drawing style in a property grid, leaving the panel
 * untouched until OK is clicked. The constructor copies the panel's style fields into a private
 * Style object, and the grid edits that copy. ok_Click copies the values back and refreshes the
 * panel. Closing the dialog any other way leaves the panel as it was.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Numerics
{
	/// <summary>
	/// Dialog editing the drawing style of a <see cref="VectorRendererPanel"/>.
	/// </summary>
	public class VectorRendererSettings : Form
	{
		private VectorRendererPanel panel;

		/// <summary>
		/// The grid edits this copy, not the panel, so changes reach the panel only in ok_Click.
		/// </summary>
		private Style style;

		public VectorRendererSettings(VectorRendererPanel panel)
		{
			this.panel = panel;
			style = new Style();
			style.GraphMarkSize = panel.graph_mark_size;
			style.YSegmentCount = panel.y_segment_count;
			style.ShowXGrid = panel.showXGrid;
			style.ShowYGrid = panel.showYGrid;
			style.ShowXAxesLegend = panel.showXAxesLegend;
			style.ShowYAxesLegend = panel.showYAxesLegend;
			style.ShowGraphMarks = panel.showGraphMarks;
			style.GraphLineWidth = panel.graphLineWidth;
			style.GraphMarkLineWidth = panel.graphMarkLineWidth;
			style.GraphLineColor = panel.graphLineColor;
			style.MarksLineColor = panel.marksLineColor;

			PropertyGrid grid = new PropertyGrid();
			grid.Dock = DockStyle.Fill;
			grid.SelectedObject = style;
			Button ok = new Button();
			ok.Text = "OK";
			ok.Dock = DockStyle.Bottom;
			// Clicking OK runs ok_Click and, through DialogResult, also closes the form when it is
			// shown as a modal dialog.
			ok.DialogResult = DialogResult.OK;
			ok.Click += new EventHandler(ok_Click);
			Controls.Add(grid);
			// The button, added last, is docked first, so the Fill-docked grid takes only the
			// space above it.
			Controls.Add(ok);
			AcceptButton = ok;
			Text = "VectorRenderer Settings";
			ClientSize = new Size(300, 360);
		}

		private void ok_Click(object sender, EventArgs e)
		{
			panel.graph_mark_size = style.GraphMarkSize;
			// Keeps at least one segment: a count of 0 or -3 entered in the grid becomes 1.
			panel.y_segment_count = Math.Max(1, style.YSegmentCount);
			panel.showXGrid = style.ShowXGrid;
			panel.showYGrid = style.ShowYGrid;
			panel.showXAxesLegend = style.ShowXAxesLegend;
			panel.showYAxesLegend = style.ShowYAxesLegend;
			panel.showGraphMarks = style.ShowGraphMarks;
			panel.graphLineWidth = style.GraphLineWidth;
			panel.graphMarkLineWidth = style.GraphMarkLineWidth;
			panel.graphLineColor = style.GraphLineColor;
			panel.marksLineColor = style.MarksLineColor;
			// Redraws the panel so the new style shows at once.
			panel.Refresh();
		}

		/// <summary>
		/// The grid shows these public properties, grouped by their Category into Graph and Axes.
		/// </summary>
		private class Style
		{
			[Category("Graph")] public float GraphMarkSize { get; set; }
			[Category("Axes")] public int YSegmentCount { get; set; }
			[Category("Axes")] public bool ShowXGrid { get; set; }
			[Category("Axes")] public bool ShowYGrid { get; set; }
			[Category("Axes")] public bool ShowXAxesLegend { get; set; }
			[Category("Axes")] public bool ShowYAxesLegend { get; set; }
			[Category("Graph")] public bool ShowGraphMarks { get; set; }
			[Category("Graph")] public int GraphLineWidth { get; set; }
			[Category("Graph")] public int GraphMarkLineWidth { get; set; }
			[Category("Graph")] public Color GraphLineColor { get; set; }
			[Category("Graph")] public Color MarksLineColor { get; set; }
		}
	}
}
