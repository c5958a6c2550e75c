// The strongly typed resource class of Properties/Resources.resx (missing from the first commit), written
// by hand in the form the resource generator gives it; its blank placeholder images are
// res/Processing/Properties.Resources.resources (res/Processing/MakePlaceholders.cs).
namespace Jaldefen.Fennonia.Visualization.Properties
{
	/// <summary>
	/// The images labelling the buttons of CalculatorSetup.
	/// </summary>
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new global::System.Resources.ResourceManager("Jaldefen.Fennonia.Visualization.Properties.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}

		internal static global::System.Drawing.Bitmap _0
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_0"); }
		}

		internal static global::System.Drawing.Bitmap _1
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_1"); }
		}

		internal static global::System.Drawing.Bitmap _2
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_2"); }
		}

		internal static global::System.Drawing.Bitmap _3
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_3"); }
		}

		internal static global::System.Drawing.Bitmap _4
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_4"); }
		}

		internal static global::System.Drawing.Bitmap _5
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_5"); }
		}

		internal static global::System.Drawing.Bitmap _6
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_6"); }
		}

		internal static global::System.Drawing.Bitmap _7
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_7"); }
		}

		internal static global::System.Drawing.Bitmap _8
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_8"); }
		}

		internal static global::System.Drawing.Bitmap _9
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("_9"); }
		}

		internal static global::System.Drawing.Bitmap abs
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("abs"); }
		}

		internal static global::System.Drawing.Bitmap acos
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("acos"); }
		}

		internal static global::System.Drawing.Bitmap asin
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("asin"); }
		}

		internal static global::System.Drawing.Bitmap atan
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("atan"); }
		}

		internal static global::System.Drawing.Bitmap ceil
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("ceil"); }
		}

		internal static global::System.Drawing.Bitmap clear
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("clear"); }
		}

		internal static global::System.Drawing.Bitmap comma
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("comma"); }
		}

		internal static global::System.Drawing.Bitmap cos
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("cos"); }
		}

		internal static global::System.Drawing.Bitmap cosh
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("cosh"); }
		}

		internal static global::System.Drawing.Bitmap exp
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("exp"); }
		}

		internal static global::System.Drawing.Bitmap floor
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("floor"); }
		}

		internal static global::System.Drawing.Bitmap help
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("help"); }
		}

		internal static global::System.Drawing.Bitmap ivec
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("ivec"); }
		}

		internal static global::System.Drawing.Bitmap jvec
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("jvec"); }
		}

		internal static global::System.Drawing.Bitmap kvec
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("kvec"); }
		}

		internal static global::System.Drawing.Bitmap ln
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("ln"); }
		}

		internal static global::System.Drawing.Bitmap log
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("log"); }
		}

		internal static global::System.Drawing.Bitmap lpar
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("lpar"); }
		}

		internal static global::System.Drawing.Bitmap minus
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("minus"); }
		}

		internal static global::System.Drawing.Bitmap norm
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("norm"); }
		}

		internal static global::System.Drawing.Bitmap plus
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("plus"); }
		}

		internal static global::System.Drawing.Bitmap pow
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("pow"); }
		}

		internal static global::System.Drawing.Bitmap rpar
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("rpar"); }
		}

		internal static global::System.Drawing.Bitmap sin
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("sin"); }
		}

		internal static global::System.Drawing.Bitmap sinh
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("sinh"); }
		}

		internal static global::System.Drawing.Bitmap slash
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("slash"); }
		}

		internal static global::System.Drawing.Bitmap smul
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("smul"); }
		}

		internal static global::System.Drawing.Bitmap sqrt
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("sqrt"); }
		}

		internal static global::System.Drawing.Bitmap tan
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("tan"); }
		}

		internal static global::System.Drawing.Bitmap tanh
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("tanh"); }
		}

		internal static global::System.Drawing.Bitmap times
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("times"); }
		}

		internal static global::System.Drawing.Bitmap vmul
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("vmul"); }
		}
	}
}
