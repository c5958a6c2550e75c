// Writes the blank placeholder pictures the editor and Core load by name (the first commit has none);
// run under Mono, whose ImageList resources the editor reads.
// Run from the repo root: mcs -r:System.Drawing -r:System.Windows.Forms 003_JaldefenFennoniaMapEditor/res/MakePlaceholders.cs -out:/tmp/mp.exe && mono /tmp/mp.exe
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

class MakePlaceholders
{
	const string ed = "003_JaldefenFennoniaMapEditor/res/";
	const string core = "006_JaldefenFennoniaCore/res/";

	static Bitmap Blank(int w, int h, Color c, PixelFormat f)
	{
		Bitmap b = new Bitmap(w, h, f);
		using (Graphics g = Graphics.FromImage(b)) g.Clear(c);
		return b;
	}

	static void ImageListResource(string file, int count)
	{
		// Mono's ImageListStreamer of a live list serializes no images, so its fields are filled in by hand.
		ImageList list = new ImageList();
		list.Images.Add(Blank(16, 16, Color.Magenta, PixelFormat.Format24bppRgb));
		ImageListStreamer stream = list.ImageStream;
		Image[] images = new Image[count];
		for (int i = 0; i < count; i++) images[i] = Blank(16, 16, Color.Magenta, PixelFormat.Format24bppRgb);
		BindingFlags bf = BindingFlags.NonPublic | BindingFlags.Instance;
		typeof(ImageListStreamer).GetField("images", bf).SetValue(stream, images);
		typeof(ImageListStreamer).GetField("image_size", bf).SetValue(stream, new Size(16, 16));
		typeof(ImageListStreamer).GetField("imageCollection", bf).SetValue(stream, null);
		using (ResourceWriter w = new ResourceWriter(file)) w.AddResource("imageList.ImageStream", stream);
	}

	static void Icon32(string file)
	{
		// one 32x32 32-bit entry in BMP form: header, directory entry, BITMAPINFOHEADER, pixels, AND mask
		using (BinaryWriter w = new BinaryWriter(File.Create(file)))
		{
			int size = 40 + 32 * 32 * 4 + 32 * 4;
			w.Write((short)0); w.Write((short)1); w.Write((short)1);
			w.Write((byte)32); w.Write((byte)32); w.Write((byte)0); w.Write((byte)0);
			w.Write((short)1); w.Write((short)32); w.Write(size); w.Write(22);
			w.Write(40); w.Write(32); w.Write(64); w.Write((short)1); w.Write((short)32);
			w.Write(0); w.Write(32 * 32 * 4); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
			for (int i = 0; i < 32 * 32; i++) w.Write(unchecked((int)0xFFC0C0C0));
			for (int i = 0; i < 32 * 4; i++) w.Write((byte)0);
		}
	}

	static void Main()
	{
		Blank(480, 400, Color.White, PixelFormat.Format32bppArgb).Save(ed + "splash_main.png", ImageFormat.Png);
		Blank(8, 8, Color.SteelBlue, PixelFormat.Format24bppRgb).Save(ed + "splash_bar_tile.png", ImageFormat.Png);
		Blank(8, 8, Color.SteelBlue, PixelFormat.Format24bppRgb).Save(ed + "splash_bar_end.png", ImageFormat.Png);
		Blank(346, 8, Color.Black, PixelFormat.Format32bppArgb).Save(ed + "splash_bar_mask.png", ImageFormat.Png);
		Blank(530, 380, Color.White, PixelFormat.Format32bppArgb).Save(ed + "about_main.png", ImageFormat.Png);
		foreach (string p in new string[] { "port_ra", "port_rn", "port_na", "port_nn" })
			Blank(11, 11, Color.Gray, PixelFormat.Format24bppRgb).Save(ed + p + ".bmp", ImageFormat.Bmp);
		ImageListResource(ed + "GContent.resources", 3);
		ImageListResource(ed + "TextConsole.resources", 4);
		Icon32(core + "fennonia_module.ico");
		Icon32(core + "fennonia_group.ico");
	}
}
