/*
 * Status strip label with a fixed width of 100. It sets its full text as the tooltip only when the
 * measured text is wider than the label, and re-checks this after each text or size change. Its
 * own ToolTip component is attached to the parent strip: entering the label shows the text, and
 * entering the strip clears it. The strip handler is moved whenever the parent changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Jaldefen.Fennonia.MapEditor
{
	[ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.StatusStrip)]
	public class ToolStripClippingStatusLabel : ToolStripStatusLabel
	{
		private ToolTip toolTip;
		private IContainer components = null;

		public ToolStripClippingStatusLabel()
			: base()
		{
			InitializeComponent();
			
			this.AutoSize = false;
			this.Width = 100;
		}

		protected override void OnParentChanged(ToolStrip oldParent, ToolStrip newParent)
		{
			base.OnParentChanged(oldParent, newParent);
			if (oldParent != null) oldParent.MouseEnter -= new EventHandler(Parent_MouseEnter);
			if (newParent != null) newParent.MouseEnter += new EventHandler(Parent_MouseEnter);
		}
		
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			UpdateToolTipText();
		}
		
		public override Size Size
		{
			get { return base.Size; }
			set { 
				// Skips the remeasure when the size has not changed.
				if (base.Size == value) return;
				base.Size = value;
				UpdateToolTipText();
			}
		}

		private void UpdateToolTipText()
		{
			Size sz = TextRenderer.MeasureText(this.Text, this.Font);
			// Null when the text fits, so no tooltip appears.
			this.ToolTipText = sz.Width > this.Width ? this.Text : null;
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			toolTip.SetToolTip(this.Parent, this.ToolTipText);
		}

		private void Parent_MouseEnter(object sender, EventArgs e)
		{
			toolTip.SetToolTip(this.Parent, null);
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();

			// create a tooltip shown over the parent status strip
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
		}
	}
}
