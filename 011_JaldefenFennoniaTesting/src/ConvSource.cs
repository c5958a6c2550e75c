/*
 * Supplies a 3×3 Scalar mask on its single output port, for use as a convolution kernel. The
 * constructor fills it with an identity kernel, with 1 in the centre and 0 everywhere else.
 * Execute publishes the current mask, and InvokeSetup returns a setup object that can edit it.
 * WriteConfig saves the nine cells as attributes pos00 to pos22, named by row and column index.
 * ReadConfig reads them back into a fresh array, so saved values survive a reload.
 */
using System.Xml;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Testing
{
	using Core;
	using Numerics;
	using Visualization;

	/// <summary>
	/// Generuje masku pro konvoluci.
	/// </summary>
	[PortInfo("Mask", "Konvoluční maska.")]
	public class ConvSource : Module
	{
		/// <summary>
		/// Internal, so other types in this assembly can reach it. ReadConfig swaps in a new array
		/// rather than editing this one, so a reference held elsewhere keeps the old cells.
		/// </summary>
		internal UniformDataArray2D mask = new UniformDataArray2D(typeof(Scalar), 3, 3);

		public ConvSource()
		{
			AddOutPort("Mask", typeof(UniformDataArray2D));
            mask[0, 0] = new Scalar(0);
			mask[0, 1] = new Scalar(0);
			mask[0, 2] = new Scalar(0);
			mask[1, 0] = new Scalar(0);
			mask[1, 1] = new Scalar(1);
			mask[1, 2] = new Scalar(0);
			mask[2, 0] = new Scalar(0);
			mask[2, 1] = new Scalar(0);
			mask[2, 2] = new Scalar(0);
		}

		public override void Execute()
		{
			// Each run sends this same mask object, so edits made to its cells between runs show
			// up in the output.
			SetOutput("Mask", mask);
		}

		public override ModuleSetup InvokeSetup()
		{
			return new ConvSourceSetup(this);
		}

		public override void WriteConfig(System.Xml.XmlElement config)
		{
			// Each cell is cast to Scalar, then to double, and formatted with Globals.nfi.
			// ReadConfig parses with the same format info, so writing and reading agree on the
			// number format.
			config.SetAttribute("pos00", ((double)((Scalar)mask[0, 0])).ToString(Jaldefen.Fennonia.Core.Globals.nfi));
			config.SetAttribute("pos01", ((double)((Scalar)mask[0, 1])).ToString(Jaldefen.Fennonia.Core.Globals.nfi));
			config.SetAttribute("pos02", ((double)((Scalar)mask[0, 2])).ToString(Jaldefen.Fennonia.Core.Globals.nfi));
			config.SetAttribute("pos10", ((double)((Scalar)mask[1, 0])).ToString(Jaldefen.Fennonia.Core.Globals.nfi));
			config.SetAttribute("pos11", ((double)((Scalar)mask[1, 1])).ToString(Jaldefen.Fennonia.Core.Globals.nfi));
			config.SetAttribute("pos12", ((double)((Scalar)mask[1, 2])).ToString(Jaldefen.Fennonia.Core.Globals.nfi));
			config.SetAttribute("pos20", ((double)((Scalar)mask[2, 0])).ToString(Jaldefen.Fennonia.Core.Globals.nfi));
			config.SetAttribute("pos21", ((double)((Scalar)mask[2, 1])).ToString(Jaldefen.Fennonia.Core.Globals.nfi));
			config.SetAttribute("pos22", ((double)((Scalar)mask[2, 2])).ToString(Jaldefen.Fennonia.Core.Globals.nfi));
		}

		public override void ReadConfig(System.Xml.XmlElement config)
		{
			string s;
			// Cells go into a fresh array. If any attribute is absent or empty, the method returns
			// before the final assignment, so the old mask stays whole and no partly read mask is
			// kept. A malformed number makes double.Parse throw instead.
			UniformDataArray2D a = new UniformDataArray2D(typeof(Scalar), 3, 3);

			if (string.IsNullOrEmpty(s = config.GetAttribute("pos00"))) return;
			a[0, 0] = (Scalar)(double.Parse(s, Jaldefen.Fennonia.Core.Globals.nfi));
			if (string.IsNullOrEmpty(s = config.GetAttribute("pos01"))) return;
			a[0, 1] = (Scalar)(double.Parse(s, Jaldefen.Fennonia.Core.Globals.nfi));
			if (string.IsNullOrEmpty(s = config.GetAttribute("pos02"))) return;
			a[0, 2] = (Scalar)(double.Parse(s, Jaldefen.Fennonia.Core.Globals.nfi));
			if (string.IsNullOrEmpty(s = config.GetAttribute("pos10"))) return;
			a[1, 0] = (Scalar)(double.Parse(s, Jaldefen.Fennonia.Core.Globals.nfi));
			if (string.IsNullOrEmpty(s = config.GetAttribute("pos11"))) return;
			a[1, 1] = (Scalar)(double.Parse(s, Jaldefen.Fennonia.Core.Globals.nfi));
			if (string.IsNullOrEmpty(s = config.GetAttribute("pos12"))) return;
			a[1, 2] = (Scalar)(double.Parse(s, Jaldefen.Fennonia.Core.Globals.nfi));
			if (string.IsNullOrEmpty(s = config.GetAttribute("pos20"))) return;
			a[2, 0] = (Scalar)(double.Parse(s, Jaldefen.Fennonia.Core.Globals.nfi));
			if (string.IsNullOrEmpty(s = config.GetAttribute("pos21"))) return;
			a[2, 1] = (Scalar)(double.Parse(s, Jaldefen.Fennonia.Core.Globals.nfi));
			if (string.IsNullOrEmpty(s = config.GetAttribute("pos22"))) return;
			a[2, 2] = (Scalar)(double.Parse(s, Jaldefen.Fennonia.Core.Globals.nfi));
			mask = a;
		}

	}
}
