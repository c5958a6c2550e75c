using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Processing
{
	/// <summary>
	/// Setup of EditablePalette: a strip width pixels wide and 60 high on which the colour points
	/// sit, x along the palette and y the transparency (0 opaque, 59 clear). A click picks the point
	/// near x or adds one there, dragging moves it, "Color..." sets its colour.
	/// </summary>
	public class PaletteGUI : ModuleSetup
	{
		/// <summary>
		/// The palette the module uses, replaced on OK.
		/// </summary>
		public ColorPointList colorPointList;

		/// <summary>
		/// Pixel width of the palette strip; the last point sits at width - 1.
		/// </summary>
		public int width = 256;

		/// <summary>
		/// Blending between points: 0 linear, 1 cosine.
		/// </summary>
		public int function = 0;

		private const int stripHeight = 60;
		private ColorPointList edited;
		private ColorPoint selected;
		private Panel strip;
		private RadioButton linear;
		private RadioButton cosine;
		private Button colorButton;

		public PaletteGUI()
		{
			ColorPoint first = new ColorPoint(0, 0, Color.Black, null, null);
			ColorPoint last = new ColorPoint(width - 1, 0, Color.White, first, null);
			first.right = last;
			colorPointList = new ColorPointList(first, last);

			strip = new Panel();
			strip.Location = new Point(8, 8);
			strip.Size = new Size(width, stripHeight);
			strip.BorderStyle = BorderStyle.None;
			strip.Paint += new PaintEventHandler(strip_Paint);
			strip.MouseDown += new MouseEventHandler(strip_MouseDown);
			strip.MouseMove += new MouseEventHandler(strip_MouseMove);

			linear = new RadioButton();
			linear.Text = "Linear";
			linear.Location = new Point(8, 76);
			linear.Size = new Size(72, 24);
			cosine = new RadioButton();
			cosine.Text = "Cosine";
			cosine.Location = new Point(88, 76);
			cosine.Size = new Size(72, 24);
			linear.CheckedChanged += new EventHandler(function_CheckedChanged);

			colorButton = new Button();
			colorButton.Text = "Color...";
			colorButton.Location = new Point(width + 8 - 80, 76);
			colorButton.Size = new Size(80, 24);
			colorButton.Click += new EventHandler(colorButton_Click);

			Controls.Add(strip);
			Controls.Add(linear);
			Controls.Add(cosine);
			Controls.Add(colorButton);
			Size = new Size(width + 16, 108);
			ParentChanged += new EventHandler(PaletteGUI_ParentChanged);
		}

		/// <summary>
		/// Each opening (the setup dialog takes it in) edits a copy of the current palette.
		/// </summary>
		private void PaletteGUI_ParentChanged(object sender, EventArgs e)
		{
			if (Parent == null)
				return;
			ColorPoint last = null;
			ColorPoint first = null;
			for (ColorPoint p = colorPointList.First; p != null; p = p.right)
			{
				ColorPoint copy = new ColorPoint(p.x, p.y, p.color, last, null);
				if (last == null)
					first = copy;
				else
					last.right = copy;
				last = copy;
			}
			edited = new ColorPointList(first, last);
			selected = first;
			linear.Checked = function == 0;
			cosine.Checked = function == 1;
			strip.Invalidate();
		}

		private void strip_Paint(object sender, PaintEventArgs e)
		{
			if (edited == null)
				return;
			for (ColorPoint p = edited.First; p.right != null; p = p.right)
			{
				Rectangle r = new Rectangle(p.x, 0, p.right.x - p.x + 1, stripHeight);
				using (LinearGradientBrush brush = new LinearGradientBrush(r, p.color, p.right.color, LinearGradientMode.Horizontal))
					e.Graphics.FillRectangle(brush, r);
			}
			for (ColorPoint p = edited.First; p != null; p = p.right)
			{
				Rectangle mark = new Rectangle(p.x - 3, p.y - 3, 6, 6);
				e.Graphics.FillRectangle(p == selected ? Brushes.Yellow : Brushes.White, mark);
				e.Graphics.DrawRectangle(Pens.Black, mark);
			}
		}

		/// <summary>
		/// A press picks the point near the cursor or adds one there.
		/// </summary>
		private void strip_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || edited == null)
				return;
			selected = edited.Select(Math.Max(0, Math.Min(width - 1, e.X)), Math.Max(0, Math.Min(stripHeight - 1, e.Y)), 4);
			strip_MouseMove(sender, e);
		}

		/// <summary>
		/// Dragging moves the picked point between its neighbours; the end points keep their x.
		/// </summary>
		private void strip_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || selected == null)
				return;
			if (selected.left != null && selected.right != null)
				selected.x = Math.Max(selected.left.x + 1, Math.Min(selected.right.x - 1, e.X));
			selected.y = Math.Max(0, Math.Min(stripHeight - 1, e.Y));
			strip.Invalidate();
		}

		private void function_CheckedChanged(object sender, EventArgs e)
		{
			strip.Invalidate();
		}

		private void colorButton_Click(object sender, EventArgs e)
		{
			if (selected == null)
				return;
			using (ColorDialog dialog = new ColorDialog())
			{
				dialog.Color = selected.color;
				if (dialog.ShowDialog(this) == DialogResult.OK)
					selected.color = dialog.Color;
			}
			strip.Invalidate();
		}

		public override bool OnOkClick()
		{
			if (edited != null)
				colorPointList = edited;
			function = cosine.Checked ? 1 : 0;
			return true;
		}
	}
}
