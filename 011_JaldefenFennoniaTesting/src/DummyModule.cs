using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Strings;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Testing
{
	/// <summary>
	/// Podobne jako TestSource ale vytvari RegGridND (hodi se na testovani TestFilter ktery akceptuje UnstrGrid 
	/// </summary>
	class DummyModule : Module
	{
		public DummyModule()
		{
			AddOutPort("Output", typeof(RegGridND));
		}

		/// <summary>
		/// Each run outputs a new 10×10×10 RegGridND carrying one Integer, one Scalar and one
		/// FennoniaString user tag.
		/// </summary>
		public override void Execute()
		{
			RegGridND val = new RegGridND(new int[] { 10, 10, 10 });
			val.UserTags["cislo"] = new Integer(10);
			val.UserTags["cislo2"] = new Scalar(3.14);
			val.UserTags["retezec"] = new FennoniaString("Nazdar");

			SetOutput("Output", val);
		}
	} ;

}
