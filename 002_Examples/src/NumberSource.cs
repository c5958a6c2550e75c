/*
 * Provides an example module that emits one ScalarNumber on its "Output" port, together with its
 * setup panel and the data type it sends. On each Execute the module writes either a fresh random
 * double or its fixed val, depending on whether random is set. WriteConfig and ReadConfig store
 * that choice as the text "random" or as the number itself. NumberSourceSetup writes straight into
 * the module's internal fields and clears dataSame, so the next fixed-value output is not flagged
 * as unchanged.
 */
using System;
using System.Drawing;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using System.Xml;

namespace Examples
{
	/// <summary>
	/// Summary description for NumberSource.
	/// </summary>
	[ModuleInfo( "Petr Dvorak", "Sample module. Source of one random scalar number.", IconName="numbersource.ico", 
		Assemblied = "2004-06-13", Category = "Example" )]
	[PortInfo( "Output", "Random or user defined scalar number.")]
	public class NumberSource: Module
	{
	    internal double val;
		internal Random random = new Random();
		internal ScalarNumber num = new ScalarNumber();
		/// <summary>
		/// Third argument to SetOutput in fixed mode: false on the first Execute after a setup
		/// change, then true until the setup panel clears it again.
		/// </summary>
		internal bool dataSame = false;
		

		public NumberSource()
		{
			AddOutPort( "Output", typeof(ScalarNumber) );
		}
		
		public override void Execute()
		{
			// A non-null random marks random mode; null means the fixed val is sent.
			if ( random != null )
			{
				num.Val = random.NextDouble();
				SetOutput("Output", num, false );
			}
			else		
			{
				num.Val = val;
				SetOutput("Output", num, dataSame );
				dataSame = true;
			}
		}

		public override void WriteConfig(XmlElement config)
		{
			if (random != null)
				config.InnerText = "random";
			else
				config.InnerText = val.ToString(Globals.nfi);
		}

		public override void ReadConfig(XmlElement config)
		{
			// The comparison ignores case, so "Random" also selects random mode. Any other text
			// must parse as a number, or double.Parse throws after random has already been set to
			// null.
			if (String.Compare(config.InnerText, "random",true) == 0)
				random = new Random();
			else
			{
				random = null;
				val = double.Parse(config.InnerText.Trim(), Globals.nfi);
			}
		}

		public override ModuleSetup InvokeSetup()
		{
			return new NumberSourceSetup(this);
		}

		public override Module DeepCopy()
		{
			NumberSource tmp = (NumberSource) base.DeepCopy();

			tmp.val = val;
			// Only the mode is copied: the copy gets its own new Random rather than sharing this
			// one.
			if (random != null)
				tmp.random = new Random();
			else
				tmp.random = null;

			return( tmp );
		}

	}


	/// <summary>
	/// Summary description for NumberSource.
	/// </summary>
	public class NumberSourceSetup : ModuleSetup
	{
		private System.Windows.Forms.NumericUpDown numericUpDown;
		private System.Windows.Forms.CheckBox checkBox;
		private System.Windows.Forms.Label label;
		NumberSource numberSource;

		public NumberSourceSetup(NumberSource numberSource)
		{
			InitializeComponent();
			this.numberSource = numberSource;
			checkBox.Checked = (numberSource.random != null);
			numericUpDown.Value = (decimal)numberSource.val;
		}

		private void InitializeComponent()
		{
			this.numericUpDown = new System.Windows.Forms.NumericUpDown();
			this.label = new System.Windows.Forms.Label();
			this.checkBox = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// numericUpDown
			// 
			this.numericUpDown.Location = new System.Drawing.Point(4, 44);
			this.numericUpDown.Maximum = new System.Decimal(new int[] {
																		  -559939584,
																		  902409669,
																		  54,
																		  0});
			this.numericUpDown.Minimum = new System.Decimal(new int[] {
																		  -559939584,
																		  902409669,
																		  54,
																		  -2147483648});
			this.numericUpDown.Name = "numericUpDown";
			this.numericUpDown.Size = new System.Drawing.Size(112, 20);
			this.numericUpDown.TabIndex = 0;
			this.numericUpDown.Value = new System.Decimal(new int[] {
																		1,
																		0,
																		0,
																		0});
			// 
			// label
			// 
			this.label.Location = new System.Drawing.Point(4, 28);
			this.label.Name = "label";
			this.label.Size = new System.Drawing.Size(112, 16);
			this.label.TabIndex = 1;
			this.label.Text = "Value";
			// 
			// checkBox
			// 
			this.checkBox.Location = new System.Drawing.Point(4, 4);
			this.checkBox.Name = "checkBox";
			this.checkBox.Size = new System.Drawing.Size(112, 16);
			this.checkBox.TabIndex = 2;
			this.checkBox.Text = "Random";
			this.checkBox.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// NumberSourceSetup
			// 
			this.Controls.Add(this.checkBox);
			this.Controls.Add(this.label);
			this.Controls.Add(this.numericUpDown);
			this.Name = "NumberSourceSetup";
			this.Size = new System.Drawing.Size(120, 68);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown)).EndInit();
			this.ResumeLayout(false);

		}


		public override bool OnOkClick()
		{
			if (checkBox.Checked)
				numberSource.random = new Random();
			else
				numberSource.random = null;
			// val is saved even when Random is checked, so the fixed value survives a switch back.
			numberSource.val = (double)numericUpDown.Value;
			numberSource.dataSame = false;
			return true;
		}

		private void checkBox_CheckedChanged(object sender, System.EventArgs evn)
		{
			numberSource.dataSame = false;
			// The value box is disabled in random mode because Execute ignores val then.
			numericUpDown.Enabled = !checkBox.Checked;
		}

	}

	/// <summary>
	/// Summary description for ScalarNumber.
	/// </summary>
	[DataObject("One scalar number (double)")]
	public class ScalarNumber : DataObject
	{
		private double val;

		public ScalarNumber()
		{
			val=0;
		}

		public double Val
		{
			set{val=value;}
			get{return val;}
		}

		public override void ReadData(System.Xml.XmlTextReader xmlTextReader)
		{
			Val=double.Parse(xmlTextReader.ReadString());
		}

		public override void WriteData(System.Xml.XmlTextWriter xmlTextWriter)
		{			
			xmlTextWriter.WriteString(""+Val);
		}

		public override IDataObject DeepCopy()
		{
			ScalarNumber tmp = new ScalarNumber();
		
			tmp.Val = Val;
		
			return( tmp );
		}

		public override string ToString()
		{
			return val.ToString(Globals.nfi);
		}

		/// <summary>
		/// Check the value. If it is zero then write the warning
		/// on the standard output.
		/// </summary>
		public override bool CheckConsistence()
		{
			// Zero only triggers a console warning; the check still returns true.
			if( val == 0 )
				System.Console.WriteLine("Warning! Number equals zero.");
			return( true );
		}
	}
}
