/*
 * Tool strip item that hosts an ImmediateNumericUpDown and offers its Value, DecimalPlaces,
 * Increment, Maximum, Minimum and ValueChanged as browsable item members. Each member reads or
 * writes the hosted control directly, so the item keeps no state of its own.
 */
using System;
using System.Windows.Forms;

using System.ComponentModel;
using System.Windows.Forms.Layout;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;

namespace Jaldefen.Fennonia.MapEditor
{
	/// <summary>
	/// Summary description for ToolStripNumericUpDown.
	/// </summary>
	[ToolStripItemDesignerAvailability(
	   ToolStripItemDesignerAvailability.All)]
	public class ToolStripNumericUpDown : ToolStripControlHost
	{
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// The hosted control is created here and handed to the ToolStripControlHost base; the
		/// NumericUpDown property later casts it back from Control.
		/// </summary>
		public ToolStripNumericUpDown()
			:base((Control)new ImmediateNumericUpDown())
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		/// <summary>
		/// Hidden and non-browsable, so the designer neither shows nor serializes the hosted
		/// control through this property; the forwarded properties below carry its settings.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public ImmediateNumericUpDown NumericUpDown{
			get{return (ImmediateNumericUpDown)Control;}
		}
		[Category("Appearance"),
		Browsable(true),
		Description("The current value of the numeric up-down control.")]
		public decimal Value{
			get{return this.NumericUpDown.Value;}
			set{this.NumericUpDown.Value = value;}
		}
		[Category("Data"),
		Browsable(true),
		Description("Indicates the number of decimal places to display.")]
		public int DecimalPlaces{
			get{return this.NumericUpDown.DecimalPlaces;}
			set{this.NumericUpDown.DecimalPlaces = value;}
		}
		[Browsable(true),
		Category("Data"),
		Description("Indicates the amount to increment or decrement on each button click.")]
		public decimal Increment{
			get{return this.NumericUpDown.Increment;}
			set{this.NumericUpDown.Increment = value;}
		}
		[Category("Data"),
		Browsable(true),
		Description("Indicates the maximum value for the numeric up-down control.")]
		public decimal Maximum{
			get{return this.NumericUpDown.Maximum;}
			set{this.NumericUpDown.Maximum = value;}
		}
		[Browsable(true),
		Category("Data"),
		Description("Indicates the minimum value for the numeric up-down control.")]
		public decimal Minimum{
			get{return this.NumericUpDown.Minimum;}
			set{this.NumericUpDown.Minimum = value;}
		}
		/// <summary>
		/// Handlers are attached to the hosted control's own event, so the sender they receive is
		/// the ImmediateNumericUpDown, not this item.
		/// </summary>
		[Category("Action"),
		Browsable(true),
		Description("Occurs when the value in the up down control changes.")]
		public event EventHandler ValueChanged{
			add{this.NumericUpDown.ValueChanged += value;}
			remove{this.NumericUpDown.ValueChanged -= value;}
		}
	}
}
