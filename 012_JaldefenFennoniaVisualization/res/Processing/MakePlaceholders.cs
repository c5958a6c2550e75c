// Writes the blank placeholder pictures that Processing's setups load by name (the first commit has none):
// the 42 button images of CalculatorSetup (Properties.Resources) and the colour-map swatches of ElevationSetup.
// Run from the repo root: mcs -r:System.Drawing 012_JaldefenFennoniaVisualization/res/Processing/MakePlaceholders.cs -out:/tmp/vp.exe && mono /tmp/vp.exe
using System.Drawing;
using System.Drawing.Imaging;
using System.Resources;

class MakePlaceholders
{
	const string dir = "012_JaldefenFennoniaVisualization/res/Processing/";

	static Bitmap Blank(int w, int h)
	{
		Bitmap b = new Bitmap(w, h, PixelFormat.Format24bppRgb);
		using (Graphics g = Graphics.FromImage(b)) g.Clear(Color.White);
		return b;
	}

	static void Main()
	{
		// buttons are 50x30 (help and clear 50x24)
		string[] buttons = { "_0", "_1", "_2", "_3", "_4", "_5", "_6", "_7", "_8", "_9", "abs", "acos", "asin", "atan",
			"ceil", "comma", "cos", "cosh", "exp", "floor", "ivec", "jvec", "kvec", "ln", "log", "lpar", "minus", "norm",
			"plus", "pow", "rpar", "sin", "sinh", "slash", "smul", "sqrt", "tan", "tanh", "times", "vmul" };
		using (ResourceWriter w = new ResourceWriter(dir + "Properties.Resources.resources"))
		{
			foreach (string name in buttons) w.AddResource(name, Blank(40, 22));
			w.AddResource("help", Blank(40, 18));
			w.AddResource("clear", Blank(40, 18));
		}
		// radio buttons are 232x24 with the text on the left
		using (ResourceWriter w = new ResourceWriter(dir + "ElevationSetup.resources"))
			foreach (string map in new string[] { "Classic", "Burn", "Gray", "Xray", "Copper", "Sepia" })
				w.AddResource("radioButton" + map + ".Image", Blank(128, 16));
	}
}
