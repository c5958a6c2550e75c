/*
 * Creates a RegGridND from three comma-separated setting strings: per-dimension minima, maxima and
 * resolutions. Execute parses them only when a setting changed or no grid exists yet, and
 * otherwise republishes the cached grid. The number of dimensions is the number of entries in
 * Sizes.
 */
using System;
using Jaldefen.Fennonia.Core;
using System.ComponentModel;
using System.Globalization;

namespace Jaldefen.Fennonia.Visualization.Sources
{
	/// <summary>
	/// Creates a RegGridND.
	/// </summary>
	[PortInfo("RegGridND", "Resulting RegGridND.")]
	class RegGridNDSource : Module
	{
		#region Private fields

		RegGridND result;
		string mins = "0, 0, 0";
		string maxs = "1, 1, 1";
		string sizes = "64, 64, 64";

		bool paramsChanged = true;

		#endregion

		#region Constructors

		public RegGridNDSource()
		{
			AddOutPort("RegGridND", typeof(RegGridND));
		}
		#endregion

		#region Public properties

		[Description("Minima in each dimension, separated by a comma")]
		public string Mins
		{
			get { return mins; }
			set
			{
				// Only the empty string is rejected here; malformed numbers are found when Execute
				// parses the text.
				if (value != "")
				{
					mins = value;
					paramsChanged = true;
				}
				else
					throw new FennoniaException(this, "Mins cannot be an empty string");
			}
		}

		[Description("Maxima in each dimension, separated by a comma")]
		public string Maxs
		{
			get { return maxs; }
			set
			{
				if (value != "")
				{
					maxs = value;
					paramsChanged = true;
				}
				else
					throw new FennoniaException(this, "Maxs cannot be an empty string");
			}
		}

		[Description("Resolutions in each dimension, separated by a comma")]
		public string Sizes
		{
			get { return sizes; }
			set
			{
				if (value != "")
				{
					sizes = value; 
					paramsChanged = true;
				}
				else
					throw new FennoniaException(this, "Sizes cannot be an empty string");
			}
		}

		#endregion

		public override void Execute()
		{
			if (paramsChanged || result == null)
			{
				// Entries may have spaces around them, which int.Parse accepts; e.g. '64, 64, 64'
				// gives three sizes of 64.
				string[] bits = sizes.Split(',');
				int[] siz = new int[bits.Length];
				for (int i = 0; i < bits.Length; i++)
					siz[i] = int.Parse(bits[i]);

				bits = mins.Split(',');
				if (bits.Length != siz.Length)
					throw new FennoniaException(this, "Number of minimums is different from number of sizes");
				double[] mi = new double[bits.Length];
				for (int i = 0; i < bits.Length; i++)
					mi[i] = double.Parse(bits[i], CultureInfo.InvariantCulture);

				bits = maxs.Split(',');
				if (bits.Length != siz.Length)
					throw new FennoniaException(this, "Number of maximums is different from number of sizes");
				double[] ma = new double[bits.Length];
				for (int i = 0; i < bits.Length; i++)
					ma[i] = double.Parse(bits[i], CultureInfo.InvariantCulture);

				result = new RegGridND(mi, ma, siz);
				SetOutput("RegGridND", result);
				// Cleared only after a grid was built, so a parse failure leaves it set and the
				// next Execute tries again.
				paramsChanged = false;
			}
			else
			{
				SetOutput("RegGridND", result, true);
			}
		}
	}
}
