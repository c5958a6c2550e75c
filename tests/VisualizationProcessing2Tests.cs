/*
 * Tests processing modules from Visualization.dll: glyphs, tubes, elevation colouring, height maps
 * from images, palettes and the grid calculator. Input data comes from XmlLoader modules reading
 * temporary XML files written by Loader, from PictureLoader images written by Picture, or from
 * grid sources. Run wraps the modules with a ConsolePrinter named print, runs the map once and
 * returns it, so each test reads typed port data through Output. Some tests change a module's
 * config or setup and run the same map again to see the new result.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Visualization.Processing;
using Xunit;
using static Jaldefen.Fennonia.Tests.MapRunner;

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>
	/// Processing: glyphs, tubes, elevation, height maps, palettes and the calculator.
	/// </summary>
	public class VisualizationProcessing2Tests
	{
		/// <summary>
		/// The libraries every map in this class loads.
		/// </summary>
		private const string Libs = "<libraries><lib>Visualization.dll</lib><lib>Elementals.dll</lib><lib>Numerics.dll</lib></libraries>";

		// Three points joined by two lines, with a Scalar "s" and a Vector3D "v" on the points.
		private const string Grid = "<unstructuredgrid>" +
			"<points><mvearray elemtype='Jaldefen.Fennonia.Visualization.Point3D' rank='1' lengths='3'><i>0 0 0</i><i>1 0 0</i><i>0 2 0</i></mvearray></points>" +
			"<cells cellid='Line'><mvearray elemtype='Jaldefen.Fennonia.Visualization.Line' rank='1' lengths='2'><i>0 1</i><i>1 2</i></mvearray></cells>" +
			"<pointattrs attrid='s'><mvearray elemtype='Jaldefen.Fennonia.Numerics.Scalar' rank='1' lengths='3'><i>0</i><i>0.25</i><i>1</i></mvearray></pointattrs>" +
			"<pointattrs attrid='v'><mvearray elemtype='Jaldefen.Fennonia.Numerics.Vector3D' rank='1' lengths='3'><i>1 0 0</i><i>0 2 0</i><i>0 0 3</i></mvearray></pointattrs>" +
			"</unstructuredgrid>";

		// One triangle whose points rise along z.
		private const string Mesh = "<unstructuredgrid>" +
			"<points><mvearray elemtype='Jaldefen.Fennonia.Visualization.Point3D' rank='1' lengths='3'><i>0 0 0</i><i>1 0 0.5</i><i>0 1 1</i></mvearray></points>" +
			"<cells cellid='Triangles'><mvearray elemtype='Jaldefen.Fennonia.Visualization.Triangle' rank='1' lengths='1'><i>0 1 2</i></mvearray></cells>" +
			"</unstructuredgrid>";

		/// <summary>
		/// An XmlLoader module reading the data object written to a temporary file.
		/// </summary>
		private static string Loader(string name, string type, string data)
		{
			// Writes the data object to a fresh temporary file. The type name is appended to the
			// Visualization namespace, so only types from that namespace can be loaded this way.
			string file = TempFile(".xml");
			// (XmlLoader expects white space after the last lib.)
			File.WriteAllText(file, "<dataobject><libraries count='2'><lib>Visualization.dll</lib><lib>Numerics.dll</lib>\n</libraries>" +
				"<data type='Jaldefen.Fennonia.Visualization." + type + "'>" + data + "</data></dataobject>");
			// The module reads the file through its FileName property.
			return "<mod name='" + name + "' type='XmlLoader'><config><Properties><FileName type='System.String'>" + file + "</FileName></Properties></config></mod>";
		}

		private static string Props(string props)
		{
			return "<config><Properties>" + props + "</Properties></config>";
		}

		/// <summary>
		/// Every map gets a printer named print, which the caller's connections must feed. The map
		/// is returned so tests can read its ports or run it again.
		/// </summary>
		private static ModuleMap Run(string modules, string connections)
		{
			ModuleMap map = MapRunner.Load("<modulemap>" + Libs + "<modules>" + modules + "<mod name='print' type='ConsolePrinter'/></modules><connections>" + connections + "</connections></modulemap>");
			MapRunner.Run(map);
			return map;
		}

		private static void Near(double expected, double actual)
		{
			// An absolute tolerance of 1e-4 on either side.
			Assert.InRange(actual, expected - 1e-4, expected + 1e-4);
		}

		private static void Near(double x, double y, double z, Point3D p)
		{
			Near(x, p.X);
			Near(y, p.Y);
			Near(z, p.Z);
		}

		#region Glyphs

		[Fact]
		public void GlyphsAtRegularGridPointsAreScaledByTheAttribute()
		{
			// 2x2x2 points; v = kvec * 2 - point has magnitude 2 at the origin, the least, 1, at (0, 0, 1) and the largest, sqrt(6), at (1, 1, 0).
			ModuleMap map = Run("<mod name='grid' type='Jaldefen.Fennonia.Visualization.Sources.RegGridNDSource'>" +
				Props("<Sizes type='System.String'>1, 1, 1</Sizes>") + "</mod>" +
				"<mod name='calc' type='RegGridNDCalculator'><config cellData='False' outputName='v'>kvec * 2 - point</config></mod>" +
				"<mod name='glyphs' type='GlyphsFromRegGridNd'>" + Props("<AttributeName type='System.String'>v</AttributeName>" +
				"<UseScale type='System.Boolean'>true</UseScale><Orient type='System.Boolean'>false</Orient>" +
				"<GlyphType type='Jaldefen.Fennonia.Visualization.Processing.GlyphType'>Box</GlyphType>") + "</mod>",
				"<conn modfrom='grid' modto='calc'/><conn modfrom='calc' modto='glyphs' portto='RegGridNDIn'/><conn modfrom='glyphs' portfrom='UnstrGridOut' modto='print'/>");
			UnstrGrid glyphs = Output<UnstrGrid>(map, "glyphs", "UnstrGridOut");
			// One box per grid point, each with 8 corners and 12 triangles: 64 points and 96
			// triangles.
			Assert.Equal(8 * 8, glyphs.Points.Count);
			Assert.Equal(8 * 12, glyphs.GetCells("Triangle").Count);
			// The box's first corner is (0.005, -0.005, 0.005): scaled by 0.1 at the smallest
			// magnitude, by 1.1 at the largest (glyphs go along x, then z, then y).
			Near(0.0005, -0.0005, 1.0005, (Point3D)glyphs.Points[2 * 8]);
			Near(1.0055, 0.9945, 0.0055, (Point3D)glyphs.Points[5 * 8]);
			// The box is closed: each edge of its 12 triangles is shared by two of them.
			int[,] edges = new int[8, 8];
			for (int i = 0; i < 12; i++)
			{
				Triangle t = (Triangle)glyphs.GetCells("Triangle")[i];
				edges[Math.Min(t.V1, t.V2), Math.Max(t.V1, t.V2)]++;
				edges[Math.Min(t.V2, t.V3), Math.Max(t.V2, t.V3)]++;
				edges[Math.Min(t.V1, t.V3), Math.Max(t.V1, t.V3)]++;
			}
			// A count of 1 would mean an open edge and 3 or more a non-manifold one.
			Assert.All(edges.Cast<int>(), n => Assert.True(n == 0 || n == 2));
		}

		[Fact]
		public void GlyphsAtUnstructuredPointsPointAlongTheirVectors()
		{
			ModuleMap map = Run(Loader("load", "UnstrGrid", Grid) +
				"<mod name='glyphs' type='GlyphsFromUnstrGrid'>" + Props("<AttributeName type='System.String'>v</AttributeName>" +
				"<KeepAtributes type='System.Boolean'>true</KeepAtributes><AddIndexes type='System.Boolean'>true</AddIndexes>") + "</mod>",
				"<conn modfrom='load' modto='glyphs' portto='UnstrGridIn'/><conn modfrom='glyphs' portfrom='UnstrGridOut' modto='print'/>");
			UnstrGrid arrows = Output<UnstrGrid>(map, "glyphs", "UnstrGridOut");
			// A default arrow has 19 points and 30 triangles; its tip (point 0) lies 0.085 along z and
			// its cone's base ring (point 1 on) 0.03 below it.
			Assert.Equal(3 * 19, arrows.Points.Count);
			Assert.Equal(3 * 30, arrows.GetCells("Triangle").Count);
			// Each arrow points along its own vector and keeps the same length whatever the
			// magnitude. The arrow at (0, 0, 0) along (1, 0, 0) has its tip at (0.085, 0, 0). The
			// arrow at (1, 0, 0) along (0, 2, 0) has its tip 0.085 up y, not 0.17.
			Near(0.085, 0, 0, (Point3D)arrows.Points[0]);
			// 0.085 - 0.03 = 0.055.
			Assert.Equal(0.055, ((Point3D)arrows.Points[1]).X, 6);
			Near(1, 0.085, 0, (Point3D)arrows.Points[19]);
			Near(0, 2, 0.085, (Point3D)arrows.Points[38]);
			// Point 40 lies in the third arrow (points 38 to 56). The added Index attribute says
			// 2, and the kept Original attribute is that point's v = (0, 0, 3).
			Assert.Equal(2, ((Integer)arrows.GetPointAttrs("Index")[40]).Value);
			Assert.Equal(3, ((Vector3D)arrows.GetPointAttrs("Original")[40]).Z);
		}

		[Fact]
		public void MaskedGlyphsAreCappedAndAConnectedGlyphReplacesTheShape()
		{
			string triangle = "<unstructuredgrid><points><mvearray elemtype='Jaldefen.Fennonia.Visualization.Point3D' rank='1' lengths='3'><i>0 0 0</i><i>1 0 0</i><i>0 1 0</i></mvearray></points>" +
				"<cells cellid='t'><mvearray elemtype='Jaldefen.Fennonia.Visualization.Triangle' rank='1' lengths='1'><i>0 1 2</i></mvearray></cells></unstructuredgrid>";
			ModuleMap map = Run(Loader("load", "UnstrGrid", Grid) + Loader("glyph", "UnstrGrid", triangle) +
				"<mod name='glyphs' type='GlyphsFromUnstrGrid'>" + Props("<AttributeName type='System.String'>s</AttributeName><AttributeType type='System.String'>Scalar</AttributeType>" +
				"<MaskPoints type='System.Boolean'>true</MaskPoints><MaxGlyphs type='System.Int32'>2</MaxGlyphs>") + "</mod>",
				"<conn modfrom='load' modto='glyphs' portto='UnstrGridIn'/><conn modfrom='glyph' modto='glyphs' portto='UnstrGridGlyphIn'/>" +
				"<conn modfrom='glyphs' portfrom='UnstrGridOut' modto='print'/>");
			UnstrGrid glyphs = Output<UnstrGrid>(map, "glyphs", "UnstrGridOut");
			// Two glyphs of the 3-point, 1-triangle input shape: 6 points and 2 triangles.
			Assert.Equal(6, glyphs.Points.Count);
			UniformDataArray cells = glyphs.GetCells("Triangle");
			Assert.Equal(2, cells.Count);
			// The second triangle's indexes are shifted by the first glyph's 3 points.
			Assert.Equal(new Triangle(3, 4, 5), (Triangle)cells[1]);
			// Two of three points at a stride of 1.5: points 0 and 1.
			Near(2, 0, 0, (Point3D)glyphs.Points[4]);
		}

		[Fact]
		public void TheCylinderPanelsResolutionSizesTheGlyph()
		{
			CylinderGui gui = new CylinderGui();
			System.Collections.Generic.List<string> parameters = gui.GetParametrs();
			// Index 6 of the cylinder's parameter list is its resolution; compare the Cylinder row
			// of the theory below.
			parameters[6] = "8";
			gui.SetParametrs(parameters);
			ModuleMap map = Run(Loader("load", "UnstrGrid", Grid) +
				"<mod name='glyphs' type='GlyphsFromUnstrGrid'>" + Props("<AttributeName type='System.String'>v</AttributeName>" +
				"<GlyphType type='Jaldefen.Fennonia.Visualization.Processing.GlyphType'>Cylinder</GlyphType>" +
				"<GlyphParameters type='System.String'>" + string.Join(";", gui.GetParametrs().ToArray()) + "</GlyphParameters>") + "</mod>",
				"<conn modfrom='load' modto='glyphs' portto='UnstrGridIn'/><conn modfrom='glyphs' portfrom='UnstrGridOut' modto='print'/>");
			// 8 sides: two rings of 8 points and two centres, 32 triangles with the caps.
			Assert.Equal(3 * 18, Output<UnstrGrid>(map, "glyphs", "UnstrGridOut").Points.Count);
			Assert.Equal(3 * 32, Output<UnstrGrid>(map, "glyphs", "UnstrGridOut").GetCells("Triangle").Count);
		}

		[Fact]
		public void AChosenShapesPanelStandsBelowTheShapeList()
		{
			ModuleSetup setup = new GlyphsFromUnstrGrid().InvokeSetup();
			// The editor's setup dialog scales the setup to its font before another shape is chosen.
			setup.Scale(new SizeF(1.5f, 1.5f));
			// Single asserts that there is exactly one ComboBox, and below exactly one SphereGui.
			ComboBox shapes = setup.Controls.OfType<ComboBox>().Single();
			shapes.SelectedItem = "Sphere";
			SphereGui panel = setup.Controls.OfType<SphereGui>().Single();
			Assert.Equal(shapes.Left, panel.Left);
			// The panel must start within 10 pixels below the list, even after the 1.5 scale.
			Assert.InRange(panel.Top, shapes.Bottom, shapes.Bottom + 10);
		}

		[Fact]
		public void AGlyphAttributeOfAnotherTypeIsNotFound()
		{
			// v holds Vector3D values, so no Scalar attribute named v exists.
			Exception e = Assert.ThrowsAny<Exception>(() => Run(Loader("load", "UnstrGrid", Grid) +
				"<mod name='glyphs' type='GlyphsFromUnstrGrid'>" + Props("<AttributeName type='System.String'>v</AttributeName><AttributeType type='System.String'>Scalar</AttributeType>") + "</mod>",
				"<conn modfrom='load' modto='glyphs' portto='UnstrGridIn'/><conn modfrom='glyphs' portfrom='UnstrGridOut' modto='print'/>"));
			// ToString includes inner exceptions, so the message is found even if it is wrapped.
			Assert.Contains("wasn't found", e.ToString());
		}

		[Theory]
		[InlineData("Cone", "600;0.5;1;0;0;0;True")]
		[InlineData("Cylinder", "1;0.5;0;0;0;True;600")]
		[InlineData("Sphere", "600;0.5;600;0;0;0")]
		public void AShapesPanelOpensWithAResolutionAboveItsSlider(string shape, string parameters)
		{
			// Each saved resolution, 600, is above the slider's 512.
			Glyphs glyphs = (Glyphs)MapRunner.Load("<modulemap>" + Libs + "<modules><mod name='glyphs' type='GlyphsFromUnstrGrid'>" +
				Props("<GlyphType type='Jaldefen.Fennonia.Visualization.Processing.GlyphType'>" + shape + "</GlyphType>" +
				"<GlyphParameters type='System.String'>" + parameters + "</GlyphParameters>") + "</mod></modules><connections/></modulemap>").GetModule("glyphs");
			// The slider ends at 512; the panel keeps the saved resolution.
			GlyphGui panel = glyphs.InvokeSetup().Controls.OfType<GlyphGui>().Single();
			// The panel's parameters must round-trip unchanged, including the value beyond the
			// slider's range.
			Assert.Equal(parameters, string.Join(";", panel.GetParametrs().ToArray()));
		}

		#endregion

		#region Tubes

		[Fact]
		public void PointsBecomeSpheresAndLinesTubes()
		{
			ModuleMap map = Run(Loader("load", "UnstrGrid", Grid) +
				"<mod name='tube' type='Jaldefen.Fennonia.Visualization.Processing.Tube'>" + Props("<SphereNumberOfSides type='System.Int32'>2</SphereNumberOfSides>" +
				"<TubeNumberOfSides type='System.Int32'>4</TubeNumberOfSides><TubeRadius type='System.Double'>0.1</TubeRadius>") + "</mod>",
				"<conn modfrom='load' modto='tube'/><conn modfrom='tube' modto='print'/>");
			// SphereNumberOfSides 2 gives the 6-point, 8-triangle spheres, and TubeNumberOfSides 4
			// gives the 4-point rings.
			UnstrGrid tubes = Output<UnstrGrid>(map, "tube", "Output");
			// Spheres of 6 points and 8 triangles, then tubes of two 4-point rings and 8 triangles.
			Assert.Equal(3 * 6 + 2 * 8, tubes.Points.Count);
			Assert.Equal(3 * 8 + 2 * 8, tubes.GetCells("triangles").Count);
			// Points 6 to 11 are the second sphere, centred on grid point 1 at (1, 0, 0); each
			// lies 0.05 from that centre.
			for (int i = 0; i < 6; i++)
				Near(0.05, ((Point3D)tubes.Points[6 + i] - new Point3D(1, 0, 0)).Abs());
			// The first tube runs along x from (0, 0, 0) to (1, 0, 0): rings at x = 0 and 1, 0.1 off the axis.
			for (int i = 0; i < 8; i++)
			{
				// The first tube starts after the 3 spheres' 18 points; its first ring is points
				// 18 to 21 and its second ring points 22 to 25.
				Point3D p = (Point3D)tubes.Points[18 + i];
				Near(i < 4 ? 0 : 1, p.X);
				Near(0.1, Math.Sqrt(p.Y * p.Y + p.Z * p.Z));
			}
			// Point 22 is the first point of the ring at grid point 1, so it carries that point's
			// s of 0.25.
			Assert.Equal(0.25, ((Scalar)tubes.GetPointAttrs("s")[18 + 4]).Value);
		}

		[Fact]
		public void AnAddedInputsAttributesCoverTheNewPoints()
		{
			ModuleMap map = Run(Loader("load", "UnstrGrid", Grid) +
				"<mod name='tube' type='Jaldefen.Fennonia.Visualization.Processing.Tube'>" + Props("<SphereNumberOfSides type='System.Int32'>2</SphereNumberOfSides>" +
				"<TubeNumberOfSides type='System.Int32'>4</TubeNumberOfSides><AddInput type='System.Boolean'>true</AddInput>") + "</mod>",
				"<conn modfrom='load' modto='tube'/><conn modfrom='tube' modto='print'/>");
			UnstrGrid tubes = Output<UnstrGrid>(map, "tube", "Output");
			// The 3 input points come first, then the spheres of 6 points and the tubes.
			Assert.Equal(3 + 3 * 6 + 2 * 8, tubes.GetPointAttrs("s").Count);
			// Index 9 = 3 + 6 is the first point of the sphere around grid point 1, where s =
			// 0.25.
			Assert.Equal(0.25, ((Scalar)tubes.GetPointAttrs("s")[3 + 6]).Value);
		}

		#endregion

		#region Elevation

		private static ColorRGBA[] Elevate(string config, string vector)
		{
			// An optional VectorSource feeds the ElevationVector port. The config XML is inserted
			// as given. Mesh z values are 0, 0.5 and 1, so the default direction puts the three
			// points at 0, halfway and the top.
			ModuleMap map = Run(Loader("load", "TriangleMesh", Mesh) + "<mod name='elev' type='Jaldefen.Fennonia.Visualization.Processing.Elevation'><config>" + config + "</config></mod>" +
				(vector == null ? "" : "<mod name='vec' type='VectorSource'><config type='Vector3D'>" + vector + "</config></mod>"),
				"<conn modfrom='load' modto='elev' portto='InputMesh'/><conn modfrom='elev' modto='print'/>" +
				(vector == null ? "" : "<conn modfrom='vec' modto='elev' portto='ElevationVector'/>"));
			TriangleMesh mesh = Output<TriangleMesh>(map, "elev", "OutputMesh");
			Assert.Equal(1, mesh.GetCells("Triangles").Count);
			UniformDataArray colours = mesh.GetPointAttrs("ColorRGBA");
			return new ColorRGBA[] { (ColorRGBA)colours[0], (ColorRGBA)colours[1], (ColorRGBA)colours[2] };
		}

		private static void Colour(float r, float g, float b, ColorRGBA c)
		{
			// Each channel may be off by 0.01.
			Assert.InRange(c.RedF, r - 0.01f, r + 0.01f);
			Assert.InRange(c.GreenF, g - 0.01f, g + 0.01f);
			Assert.InRange(c.BlueF, b - 0.01f, b + 0.01f);
		}

		[Fact]
		public void ElevationColoursAMeshAlongTheDirection()
		{
			// Classic: blue at the lowest point, green halfway, red at the top.
			ColorRGBA[] c = Elevate("", null);
			Colour(0, 0, 1, c[0]);
			Colour(0, 1, 0, c[1]);
			Colour(1, 0, 0, c[2]);
		}

		[Fact]
		public void ColourMapsAndAVectorOnThePort()
		{
			// Burn goes black, red, yellow, white; the vector on the port turns the direction round.
			ColorRGBA[] c = Elevate("<colorMapping>burn</colorMapping>", "0 0 -1");
			Colour(1, 1, 1, c[0]);
			Colour(1, 0.5f, 0, c[1]);
			Colour(0, 0, 0, c[2]);
			// Along x the points are at 0, 1 and 0, so point 0 is lowest (black) and point 1 is
			// highest (copper's top colour).
			c = Elevate("<elevationVector x='1' y='0' z='0'/><colorMapping>Copper</colorMapping>", null);
			Colour(0, 0, 0, c[0]);
			Colour(1, 0.8f, 0.5f, c[1]);
			// Rainbow is not an accepted mapping name.
			Assert.ThrowsAny<Exception>(() => Elevate("<colorMapping>Rainbow</colorMapping>", null));
		}

		[Fact]
		public void XrayTurnsTheBurnColoursRound()
		{
			// Halfway, burn's (1, 0.5, 0) goes to (0, 0.5, 1), blended with seven eighths of the elevation.
			Colour(0.4375f, 0.5f, 0.5625f, Elevate("<colorMapping>Xray</colorMapping>", null)[1]);
		}

		[Fact]
		public void ANewVectorOnThePortRecoloursTheSameMesh()
		{
			ModuleMap map = Run(Loader("load", "TriangleMesh", Mesh) + "<mod name='elev' type='Jaldefen.Fennonia.Visualization.Processing.Elevation'/>" +
				"<mod name='vec' type='VectorSource'><config type='Vector3D'>0 0 1</config></mod>",
				"<conn modfrom='load' modto='elev' portto='InputMesh'/><conn modfrom='elev' modto='print'/><conn modfrom='vec' modto='elev' portto='ElevationVector'/>");
			XmlElement config = new XmlDocument().CreateElement("config");
			config.SetAttribute("type", "Vector3D");
			config.InnerText = "0 0 -1";
			// The vector source takes a new config without being rebuilt, and the map is run again
			// with the same loaded mesh.
			map.GetModule("vec").ReadConfig(config);
			MapRunner.Run(map);
			// The lowest point is now the highest.
			Colour(1, 0, 0, (ColorRGBA)Output<TriangleMesh>(map, "elev", "OutputMesh").GetPointAttrs("ColorRGBA")[0]);
		}

		[Fact]
		public void ElevationSetupShowsItsChoicesAndAppliesThem()
		{
			Elevation elevation = new Elevation();
			ModuleSetup setup = elevation.InvokeSetup();
			((RadioButton)setup.Controls.Find("radioButtonSepia", true)[0]).Checked = true;
			((CheckBox)setup.Controls.Find("checkBoxColorAttr", true)[0]).Checked = false;
			setup.Controls.Find("textBoxColorAttr", true)[0].Text = "height";
			// The Classic choice shows a preview image.
			Assert.NotNull(((RadioButton)setup.Controls.Find("radioButtonClassic", true)[0]).Image);
			Assert.True(setup.OnOkClick());
			XmlElement config = new XmlDocument().CreateElement("config");
			// The applied choices are read back from the module's written config, not from the
			// dialog.
			elevation.WriteConfig(config);
			Assert.Equal("Sepia", config["colorMapping"].InnerText);
			Assert.Equal("height", config["colorAttribute"].InnerText);
		}

		#endregion

		#region Height map

		private static string Picture(Color[,] pixels)
		{
			string file = TempFile(".png");
			// Width is the array's second dimension and height its first, so pixels[row, col]
			// lands at (col, row). ARGB keeps each pixel's alpha in the file.
			using (Bitmap bmp = new Bitmap(pixels.GetLength(1), pixels.GetLength(0), PixelFormat.Format32bppArgb))
			{
				for (int row = 0; row < pixels.GetLength(0); row++)
					for (int col = 0; col < pixels.GetLength(1); col++)
						bmp.SetPixel(col, row, pixels[row, col]);
				bmp.Save(file, ImageFormat.Png);
			}
			return "<mod name='pic' type='PictureLoader'><config>" + file + "</config></mod>";
		}

		[Fact]
		public void HeightMapFromAnImage()
		{
			ModuleMap map = Run(Picture(new Color[,] { { Color.Red, Color.Lime, Color.Blue }, { Color.White, Color.Black, Color.FromArgb(255, 0, 0, 255) } }) +
				"<mod name='disp' type='Jaldefen.Fennonia.Visualization.Processing.CalculateDisplace'/>",
				"<conn modfrom='pic' modto='disp'/><conn modfrom='disp' modto='print'/>");
			// By default each pixel's height is (R + G + B) / 3 in 0 to 1: 1/3 for red, lime and
			// blue, 1 for white and 0 for black.
			UniformDataArray2D heights = Output<RegGrid2D>(map, "disp", "OutputGrid").GetPointAttrs("Scalar");
			// 3x2 pixels give 4x3 points: a corner takes its pixel, an edge point two, an inner point four.
			Assert.Equal(4, heights.Width);
			Assert.Equal(3, heights.Height);
			// [0, 0] is the red corner. [0, 1] averages red and lime, and [1, 0] averages red and
			// white. [1, 1] averages red, lime, white and black.
			Near(1 / 3.0, ((Scalar)heights[0, 0]).Value);
			Near(1 / 3.0, ((Scalar)heights[0, 1]).Value);
			Near((1 / 3.0 + 1) / 2, ((Scalar)heights[1, 0]).Value);
			Near((1 / 3.0 + 1 / 3.0 + 1 + 0) / 4, ((Scalar)heights[1, 1]).Value);
		}

		[Fact]
		public void ChannelTransparencyAndAttributeFallback()
		{
			ModuleMap map = Run(Picture(new Color[,] { { Color.FromArgb(255, 200, 0, 0), Color.FromArgb(0, 255, 0, 0) } }) +
				"<mod name='disp' type='Jaldefen.Fennonia.Visualization.Processing.CalculateDisplace'><config><colorFunction>Red</colorFunction>" +
				"<colorAttribute default='False'>missing</colorAttribute><scalarAttribute default='False'>height</scalarAttribute></config></mod>",
				"<conn modfrom='pic' modto='disp'/><conn modfrom='disp' modto='print'/>");
			// scalarAttribute names the output attribute height.
			UniformDataArray2D heights = Output<RegGrid2D>(map, "disp", "OutputGrid").GetPointAttrs("height");
			// A clear pixel adds nothing; the named attribute is missing, so the image's colours are used.
			Near(200 / 255.0, ((Scalar)heights[0, 0]).Value);
			Near(100 / 255.0, ((Scalar)heights[0, 1]).Value);
			Near(0, ((Scalar)heights[1, 2]).Value);
		}

		[Fact]
		public void HeightMapFollowsAColourFunctionChosenBetweenRuns()
		{
			// XmlLoader, unlike PictureLoader, passes its grid on as unchanged in the second simulation.
			RegGrid2D picture = new RegGrid2D(1, 1);
			UniformDataArray2D colours = new UniformDataArray2D(typeof(ColorRGBA), 1, 1);
			colours[0, 0] = (ColorRGBA)Color.Red;
			picture.AddCellAttrs("ColorRGBA", colours);
			ModuleMap map = Run("<mod name='pic' type='XmlLoader'>" + Props("<FileName type='System.String'>" + SaveXml(picture) + "</FileName>") + "</mod>" +
				"<mod name='disp' type='Jaldefen.Fennonia.Visualization.Processing.CalculateDisplace'/>",
				"<conn modfrom='pic' modto='disp'/><conn modfrom='disp' modto='print'/>");
			// One red cell gives (1 + 0 + 0) / 3 by default, then 1 once Red is chosen.
			Near(1 / 3.0, ((Scalar)Output<RegGrid2D>(map, "disp", "OutputGrid").GetPointAttrs("Scalar")[0, 0]).Value);
			ModuleSetup setup = map.GetModule("disp").InvokeSetup();
			((RadioButton)setup.Controls.Find("radioButtonRed", true)[0]).Checked = true;
			Assert.True(setup.OnOkClick());
			MapRunner.Run(map);
			Near(1, ((Scalar)Output<RegGrid2D>(map, "disp", "OutputGrid").GetPointAttrs("Scalar")[0, 0]).Value);
		}

		#endregion

		#region Palettes

		private const string Palette = "<mod name='pal' type='Jaldefen.Fennonia.Visualization.Processing.EditablePalette'><config><Point>0, 0, 255, 0, 0</Point><Point>255, 59, 0, 0, 255</Point></config></mod>";

		/// <summary>
		/// Runs the map and returns the colour attribute that ColorMapingUnstr adds to its grid.
		/// </summary>
		private static UniformDataArray Coloured(ModuleMap map)
		{
			MapRunner.Run(map);
			return Output<UnstrGrid>(map, "map", "UnstrGridOut").GetPointAttrs("colour");
		}

		private static ModuleMap PaletteMap()
		{
			// The mapper sends its scalars to the palette on ScalarOut and takes the palette's
			// colours back on ColorRGBAIN.
			return MapRunner.Load("<modulemap>" + Libs + "<modules>" + Loader("load", "UnstrGrid", Grid) + Palette +
				"<mod name='map' type='ColorMapingUnstr'>" + Props("<AtributeName type='System.String'>s</AtributeName><NewAtributeName type='System.String'>colour</NewAtributeName>") + "</mod>" +
				"<mod name='print' type='ConsolePrinter'/></modules><connections><conn modfrom='load' modto='map' portto='UnstrGridIN'/>" +
				"<conn modfrom='map' portfrom='ScalarOut' modto='pal'/><conn modfrom='pal' modto='map' portto='ColorRGBAIN'/><conn modfrom='map' portfrom='UnstrGridOut' modto='print'/></connections></modulemap>");
		}

		[Fact]
		public void APaletteModuleColoursAnUnstructuredGrid()
		{
			UniformDataArray colours = Coloured(PaletteMap());
			ColorRGBA first = (ColorRGBA)colours[0], quarter = (ColorRGBA)colours[1], last = (ColorRGBA)colours[2];
			// s = 0 gives opaque red.
			Assert.Equal(new byte[] { 255, 0, 0, 255 }, new byte[] { first.Red, first.Green, first.Blue, first.Alpha });
			// s = 0.25 is pixel 63 of 255: red and blue, and the transparency, in proportion.
			Assert.Equal(192, quarter.Red);
			Assert.Equal(63, quarter.Blue);
			Assert.InRange(quarter.Alpha, 190, 193);
			// The last point's y of 59 makes it clear.
			Assert.InRange(last.Blue, 253, 255);
			Assert.InRange(last.Alpha, 0, 2);
		}

		[Fact]
		public void PaletteBlendsByCosineWhenTheSetupSaysSo()
		{
			ModuleMap map = PaletteMap();
			PaletteGUI gui = (PaletteGUI)map.GetModule("pal").InvokeSetup();
			// The field is set directly on the dialog, without OK, and the next run shows its
			// effect.
			gui.function = 1;
			// Pixel 63 of 255 weighs the left colour 0.5 + 0.5 cos(pi 63 / 255).
			Assert.Equal((int)(255 * (0.5 + 0.5 * Math.Cos(Math.PI * 63 / 255))), ((ColorRGBA)Coloured(map)[1]).Red);
		}

		#endregion

		#region Calculator

		private static FennoniaArray Calculate(string expression, string cellData)
		{
			// Sizes 2 over 0 to 2 gives points at x = 0, 1 and 2 and two cells. cellData picks
			// which of them receives r.
			ModuleMap map = Run("<mod name='grid' type='Jaldefen.Fennonia.Visualization.Sources.RegGridNDSource'>" +
				Props("<Sizes type='System.String'>2</Sizes><Mins type='System.String'>0</Mins><Maxs type='System.String'>2</Maxs>") + "</mod>" +
				"<mod name='calc' type='RegGridNDCalculator'><config cellData='" + cellData + "' outputName='r'>" + expression + "</config></mod>",
				"<conn modfrom='grid' modto='calc'/><conn modfrom='calc' modto='print'/>");
			RegGridND grid = Output<RegGridND>(map, "calc", "Output");
			return cellData == "True" ? grid.GetCellAttrs("r") : grid.GetPointAttrs("r");
		}

		private static double Value(string expression)
		{
			// The value at the first point, x = 0, so constant expressions come back unchanged.
			return ((Scalar)Calculate(expression, "False")[0]).Value;
		}

		[Fact]
		public void CalculatorAddsAnAttributeFromAnExpression()
		{
			// Points at x = 0, 1, 2.
			FennoniaArray r = Calculate("pow(point; 2) + 1", "False");
			Assert.Equal(new double[] { 1, 2, 5 }, new double[] { ((Scalar)r[0]).Value, ((Scalar)r[1]).Value, ((Scalar)r[2]).Value });
			// Cells count by index.
			r = Calculate("index * 10", "True");
			Assert.Equal(2, r.Lengths[0]);
			Assert.Equal(10, ((Scalar)r[1]).Value);
		}

		[Fact]
		public void CalculatorPrecedenceSignsAndFunctions()
		{
			Assert.Equal(7, Value("1 + 2 * 3"));
			// - is left-associative: (2 - 3) - 4 = -5. On the next lines, * and % share a level
			// evaluated left to right: 6 % 4 = 2.
			Assert.Equal(-5, Value("2 - 3 - 4"));
			Assert.Equal(-6, Value("-2 * 3"));
			Assert.Equal(2, Value("2 * 3 % 4"));
			Assert.Equal(9, Value("(1 + 2) * 3"));
			// The comma is read as a decimal separator, so 3 / 2.0 = 1.5. Function arguments are
			// separated by ';' and log takes the base first: log base 2 of 8 = 3.
			Assert.Equal(1.5, Value("3 / 2,0"));
			Near(3, Value("log(2; 8)"));
			Assert.Equal(-2, Value("floor(-1.5)"));
			// |(3, 4, 0)| = 5. smul is the dot product, 4 + 10 + 18 = 32, and vmul the cross
			// product, i x j = k.
			Assert.Equal(5, Value("norm(3 * ivec + 4 * jvec)"));
			Assert.Equal(32, Value("smul(ivec + 2 * jvec + 3 * kvec; 4 * ivec + 5 * jvec + 6 * kvec)"));
			Vector3D v = (Vector3D)Calculate("vmul(ivec; jvec)", "False")[0];
			Assert.Equal(new double[] { 0, 0, 1 }, new double[] { v.X, v.Y, v.Z });
		}

		[Fact]
		public void CalculatorRejectsBadExpressions()
		{
			Assert.Contains("Division by zero", Assert.ThrowsAny<Exception>(() => Value("1 / 0")).ToString());
			Assert.Contains("Multiplication of vectors", Assert.ThrowsAny<Exception>(() => Value("ivec * jvec")).ToString());
			Assert.Contains("Unexpected symbol", Assert.ThrowsAny<Exception>(() => Value("(1 + 2")).ToString());
			// A sign is accepted at the start ("-2 * 3" above) but not right after another
			// operator.
			Assert.Contains("Unexpected operator -", Assert.ThrowsAny<Exception>(() => Value("1 + -2")).ToString());
			// An unknown name fails without a fixed message.
			Assert.ThrowsAny<Exception>(() => Value("missing + 1"));
		}

		[Fact]
		public void CalculatorSetupAppliesTheExpression()
		{
			RegGridNDCalculator calculator = new RegGridNDCalculator();
			CalculatorSetup setup = (CalculatorSetup)calculator.InvokeSetup();
			setup.Controls.Find("tbxExpression", true)[0].Text = "point * 2";
			setup.Controls.Find("tbxOutputName", true)[0].Text = "twice";
			Assert.True(setup.OnOkClick());
			// Changed reports that OK altered the module's settings.
			Assert.True(setup.Changed);
			XmlElement config = new XmlDocument().CreateElement("config");
			calculator.WriteConfig(config);
			// The expression is written as the config's text and the output name as its outputName
			// attribute.
			Assert.Equal("point * 2", config.InnerText);
			Assert.Equal("twice", config.GetAttribute("outputName"));
		}

		#endregion
	}
}
