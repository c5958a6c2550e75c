/*
 * Integration tests for the visualization modules and data types. Most tests build a module map as
 * an XML string with the Map, Mod, Props and Point helpers, then load and run it through
 * MapRunner. Afterwards they read a module's output port or search the printed text. Data enters a
 * map by being written with SaveXml and read back through an XmlLoader module, and RoundTrip uses
 * the same path to check XML persistence. The remaining tests call the data types directly:
 * arrays, grids, meshes, transforms, points and colours.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Elementals;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;
using Xunit;
using static Jaldefen.Fennonia.Tests.MapRunner;

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>
	/// Each test builds its own map and data; the static helpers below keep no state.
	/// </summary>
	public class VisualizationTests
	{
		/// <summary>
		/// Namespace prefix joined to short type names, so V + "PlaneSource" names the full module
		/// type.
		/// </summary>
		private const string V = "Jaldefen.Fennonia.Visualization.";

		private static string Map(string modules, string connections)
		{
			// Wraps the module and connection fragments into one map with runs='1' and a list of
			// four libraries. Either fragment may be empty, as in the CurveRenderer settings test.
			return "<modulemap runs='1'><libraries><lib>Visualization.dll</lib><lib>Elementals.dll</lib><lib>Numerics.dll</lib>"
				+ "<lib>FennoniaCore.dll</lib></libraries><modules>" + modules + "</modules><connections>" + connections + "</connections></modulemap>";
		}

		private static string Mod(string name, string type, string config = null)
		{
			// With a null config the mod element gets no config child. Otherwise the text goes
			// inside config verbatim, so it can be a Properties block or module-specific elements
			// such as C1 or Output_file.
			return "<mod name='" + name + "' type='" + type + "'>" + (config == null ? "" : "<config>" + config + "</config>") + "</mod>";
		}

		/// <summary>Properties config: name, type, value triples.</summary>
		private static string Props(params string[] p)
		{
			// Arguments are read in groups of three, so their count must be a multiple of three or
			// p[i + 1] and p[i + 2] run past the end. Example: Props("XS", "System.Int32", "3")
			// gives <Properties><XS type='System.Int32'>3</XS></Properties>.
			string s = "<Properties>";
			for (int i = 0; i < p.Length; i += 3)
				s += "<" + p[i] + " type='" + p[i + 1] + "'>" + p[i + 2] + "</" + p[i] + ">";
			return s + "</Properties>";
		}

		private static string Printer(string name)
		{
			return Mod(name, "Jaldefen.Fennonia.Elementals.ConsolePrinter");
		}

		private static string Point(string name, string coords)
		{
			// The dimension follows the number of comma-separated values, so "1.5,2,3,4" prints as
			// a 4-dimensional PointND in SourcesGenerateGeometry.
			return Mod(name, V + "PointNDSource", Props("Coords", "System.String", coords));
		}

		/// <summary>Saves with XmlSaver and loads back with XmlLoader, as a map does.</summary>
		private static IDataObject RoundTrip(IDataObject data)
		{
			// The loader's Output also feeds a printer. The object returned is what the loader
			// built from the saved file, so a field that matches the input shows the XML kept it.
			string file = SaveXml(data);
			ModuleMap map = MapRunner.Load(Map(Mod("load", "Jaldefen.Fennonia.Elementals.XmlLoader",
				Props("FileName", "System.String", file)) + Printer("print"), Conn("load", "Output", "print", "input")));
			MapRunner.Run(map);
			return Output<IDataObject>(map, "load", "Output");
		}

		/// <summary>A unit square of two triangles plus an unused fifth point, with a Scalar point attribute.</summary>
		private static TriangleMesh Square()
		{
			// Points 0 to 3 are the unit square's corners. No triangle references point 4: the
			// fixer test expects it dropped, and the round-trip test checks that it survives.
			TriangleMesh mesh = new TriangleMesh();
			UniformDataArray points = new UniformDataArray(typeof(Point3D), 5);
			points[0] = new Point3D(0, 0, 0);
			points[1] = new Point3D(0, 1, 0);
			points[2] = new Point3D(1, 0, 0);
			points[3] = new Point3D(1, 1, 0);
			points[4] = new Point3D(5, 5, 5);
			mesh.Points = points;
			// Both triangles share the diagonal from point 0 (0,0,0) to point 3 (1,1,0); the
			// Normal3D cell attribute gives each one +Z.
			mesh.AddCells("Triangle", UniformDataArray.FromList(new List<Triangle> { new Triangle(0, 2, 3), new Triangle(0, 3, 1) }));
			mesh.AddCellAttrs("Triangle", "Normal3D", UniformDataArray.FromList(new List<Normal3D> { new Normal3D(0, 0, 1), new Normal3D(0, 0, 1) }));
			// One height per point in point order, so point 3 gets 1 and the unused point 4 gets
			// 0.75.
			mesh.AddPointAttrs("height", UniformDataArray.FromList(new List<Scalar> { new Scalar(0), new Scalar(0.25), new Scalar(0.5), new Scalar(1), new Scalar(0.75) }));
			return mesh;
		}

		private static RegGridND ScalarVolume()
		{
			// Tests elsewhere fix the corners: GetPoint(1, 1, 1) returns the second array (1, 2,
			// 4) and GetPoint(0, 1, 1) returns (0, 2, 4). So on each axis, index 0 sits at the
			// first array and index 1 at the second.
			RegGridND grid = new RegGridND(new double[] { 0, 0, 0 }, new double[] { 1, 2, 4 }, 1, 1, 1);
			FennoniaArray values = new FennoniaArray(typeof(Scalar), 2, 2, 2);
			// Value i goes to [i / 4, (i / 2) % 2, i % 2], so the first index changes slowest: i =
			// 5 lands at [1, 0, 1] and i = 7 at [1, 1, 1].
			for (int i = 0; i < 8; i++)
				values[i / 4, (i / 2) % 2, i % 2] = new Scalar(i);
			grid.AddPointAttrs("density", values);
			return grid;
		}

		[Fact]
		public void SourcesGenerateGeometry()
		{
			ModuleMap map = MapRunner.Load(Map(
				Point("a", "0,0,0") + Point("v1", "1,0,0") + Point("v2", "0,2,0") + Point("p4", "1.5,2,3,4")
				+ Mod("plane", V + "PlaneSource", Props("XS", "System.Int32", "3", "YS", "System.Int32", "2"))
				+ Mod("sphere", V + "Sources.SphereSource", Props("PhiRes", "System.Int32", "8", "ThetaRes", "System.Int32", "4"))
				+ Mod("grid", V + "Sources.RegGridNDSource", Props("Mins", "System.String", "0, 0, 0", "Maxs", "System.String", "1, 2, 3", "Sizes", "System.String", "4, 4, 4"))
				+ Mod("field", V + "Sources.RandomVectorGrid", Props("SizeX", "System.Int32", "3", "SizeY", "System.Int32", "3", "SizeZ", "System.Int32", "3"))
				+ Printer("pPlane") + Printer("pSphere") + Printer("pGrid") + Printer("pField") + Printer("pPoint"),
				Conn("a", "Point", "plane", "A") + Conn("v1", "Point", "plane", "V1") + Conn("v2", "Point", "plane", "V2")
				+ Conn("plane", "Plane", "pPlane", "input") + Conn("sphere", "Sphere mesh", "pSphere", "input")
				+ Conn("grid", "RegGridND", "pGrid", "input") + Conn("field", "vectorGrid", "pField", "input") + Conn("p4", "Point", "pPoint", "input")));
			// Run returns the printers' text, which is searched below for the PointND line.
			string output = MapRunner.Run(map);

			// XS = 3 and YS = 2 give a 3 by 2 lattice of 6 points split into 4 triangles.
			TriangleMesh plane = Output<TriangleMesh>(map, "plane", "Plane");
			Assert.Equal(6, plane.Points.Count);
			Assert.Equal(4, plane.GetCells("triangles").Count);
			// The far corner is A+V1+V2.
			Assert.Equal(new Point3D(1, 2, 0), (Point3D)plane.Points[5]);
			TriangleMesh sphere = Output<TriangleMesh>(map, "sphere", "Sphere mesh");
			// PhiRes 8 and ThetaRes 4 are expected to give 8 * 3 + 2 = 26 points and 48 triangles.
			Assert.Equal(8 * 3 + 2, sphere.Points.Count);
			Assert.Equal(48, sphere.GetCells("Triangles").Count);
			// With Sizes 4, 4, 4 the index 4 is still valid on each axis and lands on Maxs (1, 2,
			// 3).
			Assert.Equal(new double[] { 1, 2, 3 }, Output<RegGridND>(map, "grid", "RegGridND").GetPoint(4, 4, 4).Values);
			// The vectors are random, so only the element type of the "vectors" attribute is
			// checked.
			Assert.Equal(typeof(Vector3D), Output<RegGridND>(map, "field", "vectorGrid").GetPointAttrs("vectors").ElemType);
			Assert.Contains("PointND (4 dimensions): [1.5; 2; 3; 4]", output);
		}

		[Fact]
		public void TransformSourcesBuildAndApplyMatrices()
		{
			// The plane's corners come from A = (0,0,0), V1 = (1,0,0) and V2 = (0,1,0). Point 2,
			// used in the rotation check below, is (1, 0, 0).
			ModuleMap map = MapRunner.Load(Map(
				Point("a", "0,0,0") + Point("v1", "1,0,0") + Point("v2", "0,1,0")
				+ Mod("plane", V + "PlaneSource", Props("XS", "System.Int32", "2", "YS", "System.Int32", "2"))
				+ Mod("matrix", V + "Transform3DSource", "<Properties><Transform3D>2 0 0 0; 0 2 0 0; 0 0 2 0; 0 0 0 1</Transform3D></Properties>")
				+ Mod("rotation", V + "RotationTransformSource", Props("Unit", V + "AngleUnits", "Degrees", "RotationAxis", V + "Axis", "Z", "Angle", "System.Single", "90"))
				+ MapRunner.Scalar("factor", 3)
				+ Mod("scale", V + "ScaleTransformSource")
				+ Mod("translation", V + "TransformTranslationSource", Props("X", "System.Double", "10", "Y", "System.Double", "20", "Z", "System.Double", "30"))
				+ Mod("rotate", V + "UnstrGridTransform")
				+ Mod("modify", V + "UnstrGridModifyTransform", Props("TransformOperation", V + "TransformOperation", "Multiply"))
				+ Printer("pMatrix") + Printer("pScale") + Printer("pRotated") + Printer("pModified"),
				Conn("a", "Point", "plane", "A") + Conn("v1", "Point", "plane", "V1") + Conn("v2", "Point", "plane", "V2")
				+ Conn("matrix", "outTransform3D", "pMatrix", "input") + Conn("factor", "Scalar", "scale", "Scale factor")
				+ Conn("scale", "Transform matrix", "pScale", "input")
				+ Conn("plane", "Plane", "rotate", "Data") + Conn("rotation", "outTransform3D", "rotate", "Transform") + Conn("rotate", "Output", "pRotated", "input")
				+ Conn("rotate", "Output", "modify", "inData") + Conn("translation", "Transform", "modify", "inTransform") + Conn("modify", "outData", "pModified", "input")));
			MapRunner.Run(map);

			// The Transform3D config is four rows separated by semicolons, so entry [1, 1] is the
			// second diagonal 2.
			Assert.Equal(2f, Output<Transform3D>(map, "matrix", "outTransform3D")[1, 1]);
			// The Scalar 3 arriving on "Scale factor" is expected on the diagonal; [2, 2] is the Z
			// entry.
			Assert.Equal(3f, Output<Transform3D>(map, "scale", "Transform matrix")[2, 2]);
			// (1, 0, 0) turned by 90 degrees around Z.
			Point3D turned = (Point3D)Output<UnstrGrid>(map, "rotate", "Output").Points[2];
			Assert.Equal(0, turned.X, 5);
			Assert.Equal(1, turned.Y, 5);
			// Multiply keeps the mesh's own type. The expected (11, 20, 30) is (1, 0, 0) moved by
			// the translation (10, 20, 30).
			UnstrGrid modified = Output<UnstrGrid>(map, "modify", "outData");
			Assert.IsType<TriangleMesh>(modified);
			Assert.Equal(new Point3D(11, 20, 30), ((Transform3D)modified.Transform).Transform(new Point3D(1, 0, 0)));
		}

		[Fact]
		public void PalettesColourAScalarAttribute()
		{
			// The square mesh reaches the map through a saved file and an XmlLoader.
			string file = SaveXml(Square());
			// colour and grey form a loop. colour sends each sample out on "Palette value", grey
			// turns it into a Color, and colour reads that back on "Palette input".
			ModuleMap map = MapRunner.Load(Map(
				MapRunner.Scalar("value", 0.25)
				+ Mod("linear", V + "PaletteLinear", "<C1>255, 0, 0</C1><C2>0, 0, 255</C2>")
				+ Mod("rainbow", V + "PaletteRainbow", "<C1>255, 0, 0</C1>")
				+ Mod("load", "Jaldefen.Fennonia.Elementals.XmlLoader", Props("FileName", "System.String", file))
				+ Mod("colour", V + "ScalarAttr2ColorTransformer", Props("InputAttributeName", "System.String", "height", "StepCount", "System.Int32", "4"))
				+ Mod("grey", V + "PaletteLinear", "<C1>0, 0, 0</C1><C2>255, 255, 255</C2>")
				+ Printer("pLinear") + Printer("pRainbow") + Printer("pColoured"),
				Conn("value", "Scalar", "linear", "Value") + Conn("value", "Scalar", "rainbow", "Value")
				+ Conn("linear", "Color", "pLinear", "input") + Conn("rainbow", "Color", "pRainbow", "input")
				+ Conn("load", "Output", "colour", "UnstrGrid") + Conn("colour", "Palette value", "grey", "Value")
				+ Conn("grey", "Color", "colour", "Palette input") + Conn("colour", "Output", "pColoured", "input")));
			string output = MapRunner.Run(map);

			// Interpolating at 0.25 from red (255, 0, 0) to blue (0, 0, 255) gives red 191.25 and
			// blue 63.75, printed as 191 and 64.
			Assert.Contains("ColorRGBA: [191; 0; 64; 255]", output);
			Assert.Contains("pRainbow: \r\nColorRGBA:", output);
			// A quarter turn from red at C1's full HSV value.
			Assert.Equal(255, Output<ColorRGBA>(map, "rainbow", "Color").Green);
			UnstrGrid coloured = Output<UnstrGrid>(map, "colour", "Output");
			Assert.IsType<TriangleMesh>(coloured);
			// The grey palette gives each sample s the red 255 * s: 0.25 gives 63.75, expected 64,
			// and 0.75 gives 191.25, expected 191. Point 3 (height 1) and point 4 (height 0.75)
			// both read 191.
			UniformDataArray colours = coloured.GetPointAttrs("Colours");
			// Samples at 0, 0.25, 0.5, 0.75; the maximum falls into the last sample.
			Assert.Equal(new byte[] { 0, 64, 128, 191, 191 }, Array.ConvertAll((ColorRGBA[])colours.Array, c => c.Red));
		}

		[Fact]
		public void DataToolsWork()
		{
			// The same mesh file feeds both the histogram and the fixer.
			string mesh = SaveXml(Square());
			RegGridND tagged = ScalarVolume();
			// The tag is saved with the grid. UserTagChecker has no printer attached, so the
			// "Position" line searched at the end comes from the checker itself.
			tagged.UserTags.Add("Position", new Point3D(1, 2, 3));
			string grid = SaveXml(tagged);
			ModuleMap map = MapRunner.Load(Map(
				Mod("load", "Jaldefen.Fennonia.Elementals.XmlLoader", Props("FileName", "System.String", mesh))
				+ Mod("histogram", V + "AttributeHistogram", Props("ClassCount", "System.Int32", "4", "AttributeName", "System.String", "height"))
				+ Point("point", "1,2")
				+ MapRunner.Scalar("five", 5)
				+ MapRunner.Scalar("seven", 7)
				+ Mod("adder", V + "CoordinateAdder") + Mod("composer", V + "UniformDataArrayComposer") + Mod("fixer", V + "TriangleMeshFixer")
				+ Mod("loadGrid", "Jaldefen.Fennonia.Elementals.XmlLoader", Props("FileName", "System.String", grid))
				+ Mod("tags", V + "UserTagChecker")
				+ Printer("pHistogram") + Printer("pPoint") + Printer("pArray") + Printer("pFixed"),
				Conn("load", "Output", "histogram", "Mesh") + Conn("histogram", "Histogram", "pHistogram", "input")
				+ Conn("point", "Point", "adder", "Point") + Conn("five", "Scalar", "adder", "New Coordinate") + Conn("adder", "Enlarged Point", "pPoint", "input")
				+ Conn("five", "Scalar", "composer", "Head") + Conn("seven", "Scalar", "composer", "E1") + Conn("composer", "Result", "pArray", "input")
				+ Conn("load", "Output", "fixer", "Input mesh") + Conn("fixer", "Output mesh", "pFixed", "input")
				+ Conn("loadGrid", "Output", "tags", "Input dataset")));
			string output = MapRunner.Run(map);

			// Four classes over the heights 0, 0.25, 0.5, 1 and 0.75 are expected to hold 2, 1, 1,
			// 1, with each Point2D carrying its count in Y.
			UniformDataArray histogram = Output<UniformDataArray>(map, "histogram", "Histogram");
			Assert.Equal(new double[] { 2, 1, 1, 1 }, Array.ConvertAll((Point2D[])histogram.Array, p => p.Y));
			// CoordinateAdder appends the Scalar 5 to the 2D point (1, 2), giving three
			// dimensions.
			Assert.Contains("PointND (3 dimensions): [1; 2; 5]", output);
			UniformDataArray composed = Output<UniformDataArray>(map, "composer", "Result");
			Assert.Equal(new double[] { 5, 7 }, Array.ConvertAll((Scalar[])composed.Array, s => s.Value));
			// The fixer drops the fifth point, which no triangle uses, leaving the square's four
			// corners.
			Assert.Equal(4, Output<TriangleMesh>(map, "fixer", "Output mesh").Points.Count);
			Assert.Contains("Position: Point3D: [1; 2; 3]", output);
		}

		[Fact]
		public void PictureLoaderReadsPixelsIntoAGrid()
		{
			// The bitmap is 3 pixels wide and 2 high; only pixel x = 2, y = 1 is set.
			string file = TempFile(".png");
			using (Bitmap bmp = new Bitmap(3, 2))
			{
				bmp.SetPixel(2, 1, Color.FromArgb(255, 10, 20, 30));
				bmp.Save(file, System.Drawing.Imaging.ImageFormat.Png);
			}
			// The PictureLoader config is the bare file path, not a Properties block.
			ModuleMap map = MapRunner.Load(Map(Mod("picture", V + "PictureLoader", file) + Printer("print"),
				Conn("picture", "Output", "print", "input")));
			MapRunner.Run(map);

			RegGrid2D grid = Output<RegGrid2D>(map, "picture", "Output");
			UniformDataArray2D pixels = grid.GetCellAttrs("ColorRGBA");
			Assert.Equal(2, pixels.Height);
			Assert.Equal(3, pixels.Width);
			// Pixels are indexed row first: pixels[1, 2] is y = 1, x = 2.
			Assert.Equal(Color.FromArgb(255, 10, 20, 30), (Color)(ColorRGBA)pixels[1, 2]);
		}

		[Fact]
		public void CurveRendererKeepsItsSettingsInTheMap()
		{
			// The connection list is empty; the map is only loaded so the module can be taken from
			// it.
			ModuleMap map = MapRunner.Load(Map(Mod("curve", V + "CurveRenderer"), ""));
			Module curve = map.GetModule("curve");
			XmlDocument doc = new XmlDocument();
			XmlElement config = doc.CreateElement("config");
			curve.WriteConfig(config);
			// SelectSingleNode returns null when no element holds the text PolyLine, so the
			// written default config has to contain it for this line to succeed.
			config.SelectSingleNode(".//*[text()='PolyLine']").InnerText = "Bezier";
			// Activator needs a public parameterless constructor. The copy starts fresh, so equal
			// XML shows the written settings, including the changed one, came through ReadConfig.
			Module copy = (Module)Activator.CreateInstance(curve.GetType());
			copy.ReadConfig(config);
			XmlElement again = doc.CreateElement("config");
			copy.WriteConfig(again);
			Assert.Equal(config.InnerXml, again.InnerXml);
		}

		[Fact]
		public void CurveRendererRejectsArraysOfOtherTypes()
		{
			// The composer builds an array of Scalar. The test only needs the exception text to
			// name Point2D.
			Exception e = Assert.ThrowsAny<Exception>(() => MapRunner.Run(Map(
				MapRunner.Scalar("five", 5)
				+ Mod("composer", V + "UniformDataArrayComposer") + Mod("curve", V + "CurveRenderer"),
				Conn("five", "Scalar", "composer", "Head") + Conn("composer", "Result", "curve", "Input"))));
			Assert.Contains("Point2D", e.ToString());
		}

		[Fact]
		public void SaversWriteMeshAndVolumeFiles()
		{
			// The temp name is used as a directory that all the savers write into.
			string dir = TempFile("");
			Directory.CreateDirectory(dir);
			TriangleMesh square = Square();
			// Replacing the points drops the unused fifth point, and removing "height" leaves the
			// mesh with no point attribute.
			square.Points = (UniformDataArray)UniformDataArray.FromList(new List<Point3D>
				{ new Point3D(0, 0, 0), new Point3D(0, 1, 0), new Point3D(1, 0, 0), new Point3D(1, 1, 0) });
			square.RemovePointAttrs("height");
			string mesh = SaveXml(square);
			string volume = SaveXml(ScalarVolume());
			string saver = V + "Savers.MeshSaver";
			// The three MeshSaver modules are chained through their Output ports, so stl and ply
			// receive the mesh through tri's and stl's Output.
			MapRunner.Run(Map(
				Mod("load", "Jaldefen.Fennonia.Elementals.XmlLoader", Props("FileName", "System.String", mesh))
				+ Mod("tri", saver, "<Output_file path='" + dir + "/m.tri' type='1'/><TRI_attributes Triangles='True' Triangles_normals='True' Triangles_neighbors='False' Vertices_normals='False'/>")
				+ Mod("stl", saver, "<Output_file path='" + dir + "/m.stl' type='2'/><TRI_attributes Triangles='True' Triangles_normals='True' Triangles_neighbors='True' Vertices_normals='True'/>")
				+ Mod("ply", saver, "<Output_file path='" + dir + "/m.ply' type='3'/><TRI_attributes Triangles='True' Triangles_normals='True' Triangles_neighbors='True' Vertices_normals='True'/>")
				+ Mod("obj", V + "Savers.ObjSaver", Props("FileName", "System.String", dir + "/m.obj"))
				+ Mod("loadVolume", "Jaldefen.Fennonia.Elementals.XmlLoader", Props("FileName", "System.String", volume))
				+ Mod("volume", V + "Savers.BinarySaver", Props("FileName", "System.String", dir + "/v", "ConvertScalarsToIntegers", "System.Boolean", "true"))
				+ Printer("print"),
				Conn("load", "Output", "tri", "Input") + Conn("tri", "Output", "stl", "Input") + Conn("stl", "Output", "ply", "Input")
				+ Conn("ply", "Output", "print", "input") + Conn("load", "Output", "obj", "Mesh") + Conn("loadVolume", "Output", "volume", "Data")));

			Assert.Contains("[Triangles]", File.ReadAllText(dir + "/m.tri"));
			Assert.Contains("facet normal 0.00000000 0.00000000 1.00000000", File.ReadAllText(dir + "/m.stl"));
			Assert.Contains("element face 2", File.ReadAllText(dir + "/m.ply"));
			// OBJ faces count from 1, so triangle (0, 3, 1) becomes f 1 4 2.
			Assert.Contains("f 1 4 2", File.ReadAllText(dir + "/m.obj"));
			// BinarySaver writes a header to v.vif and the values to v.vol; the volume has 2
			// points along x.
			Assert.Contains("x = 2", File.ReadAllText(dir + "/v.vif"));
			byte[] raw = File.ReadAllBytes(dir + "/v.vol");
			// Eight values of 4 bytes each are expected. The slot at byte 28, the last one, holds
			// 7, the value placed at [1, 1, 1].
			Assert.Equal(8 * 4, raw.Length);
			Assert.Equal(7, BitConverter.ToInt32(raw, 7 * 4));
		}

		[Fact]
		public void DataTypesRoundTripThroughXml()
		{
			// The translation lives in the mesh's Transform, so equality after loading shows the
			// transform is written to XML.
			TriangleMesh mesh = Square();
			((Transform3D)mesh.Transform).SetTranslation(1, 2, 3);
			TriangleMesh meshBack = (TriangleMesh)RoundTrip(mesh);
			Assert.Equal(new Point3D(5, 5, 5), meshBack.Points[4]);
			Assert.Equal(new Triangle(0, 3, 1), meshBack.GetCells("Triangle")[1]);
			Assert.Equal(0.75, ((Scalar)meshBack.GetPointAttrs("height")[4]).Value);
			Assert.Equal(mesh.Transform, meshBack.Transform);

			RegGridND grid = ScalarVolume();
			// ColorRGBA(1f, 0.5f, 0f) is expected back as bytes 255, 128, 0, since 0.5 times 255
			// is 127.5.
			grid.UserTags.Add("Colour", new ColorRGBA(1f, 0.5f, 0f));
			RegGridND gridBack = (RegGridND)RoundTrip(grid);
			Assert.Equal(new double[] { 1, 2, 4 }, gridBack.GetPoint(1, 1, 1).Values);
			Assert.Equal(7, ((Scalar)gridBack.GetPointAttrs("density")[1, 1, 1]).Value);
			Assert.Equal(Color.FromArgb(255, 255, 128, 0), (Color)(ColorRGBA)gridBack.UserTags["Colour"]);
			// Without user tags the header follows the data element directly.
			Assert.Equal(new double[] { 0, 2, 4 }, ((RegGridND)RoundTrip(ScalarVolume())).GetPoint(0, 1, 1).Values);

			// A one-element array of a 4D point checks that points of more than three dimensions
			// survive the round trip.
			UniformDataArray points = UniformDataArray.FromList(new List<PointND> { new PointND(1, 2, 3, 4) });
			Assert.Equal(new double[] { 1, 2, 3, 4 }, ((PointND)((UniformDataArray)RoundTrip(points))[0]).Values);
		}

		[Fact]
		public void CellsWithoutPointsRoundTripThroughXml()
		{
			// The first neighbour list is empty, to check that cells with no point indices survive
			// saving and loading.
			UniformDataArray neighbours = UniformDataArray.FromList(new List<VertexNeighbor> { new VertexNeighbor(new int[0]), new VertexNeighbor(new[] { 1, 2 }) });
			UniformDataArray neighboursBack = (UniformDataArray)RoundTrip(neighbours);
			Assert.Equal(0, ((VertexNeighbor)neighboursBack[0]).Count);
			Assert.Equal(new[] { 1, 2 }, ((VertexNeighbor)neighboursBack[1]).Neighbors);

			// The strip built with no arguments must come back with PointCount 0; the second strip
			// keeps its four indices in order.
			UniformDataArray strips = UniformDataArray.FromList(new List<TriangleStrip> { new TriangleStrip(), new TriangleStrip(0, 1, 2, 3) });
			UniformDataArray stripsBack = (UniformDataArray)RoundTrip(strips);
			Assert.Equal(0, ((TriangleStrip)stripsBack[0]).PointCount);
			Assert.Equal(new[] { 0, 1, 2, 3 }, ((TriangleStrip)stripsBack[1]).Points);
		}

		[Fact]
		public void ArraysWithEmptySlotsAreCopiedWrittenAndSearched()
		{
			PointND point = new PointND(1, 2);
			// Only slot [0, 1] is filled; the other three hold null.
			FennoniaArray slots = new FennoniaArray(typeof(PointND), 2, 2);
			slots[0, 1] = point;
			// Both the round trip and DeepCopy must keep the null slots as null, and the copy must
			// hold its own PointND rather than the original.
			FennoniaArray back = (FennoniaArray)RoundTrip(slots), copy = (FennoniaArray)slots.DeepCopy();
			Assert.Null(back[0, 0]);
			Assert.Equal(new double[] { 1, 2 }, ((PointND)back[0, 1]).Values);
			Assert.Null(copy[0, 0]);
			Assert.NotSame(point, copy[0, 1]);
			// IndexOf finds the stored object at flat index 1, which is row 0, column 1 in a grid
			// with two columns.
			Assert.Equal(1, slots.IndexOf(point));
		}

		[Fact]
		public void TransformsComposeAsMatrixProducts()
		{
			// SetRotaionZ takes radians, so PI / 2 is a quarter turn.
			Transform3D rotate = new Transform3D();
			rotate.SetRotaionZ((float)(Math.PI / 2));
			Transform3D move = new Transform3D();
			move.SetTranslation(1, 0, 0);
			Point3D p = new Point3D(1, 0, 0);

			// (a * b) applies b first.
			Point3D moved = (rotate * move).Transform(p);
			// move acts first and takes (1, 0, 0) to (2, 0, 0), then the rotation gives (0, 2, 0).
			Assert.Equal(0, moved.X, 5);
			Assert.Equal(2, moved.Y, 5);
			// Add* appends on the right, so the added step acts first.
			Transform3D t = new Transform3D();
			t.SetScale(2, 2, 2);
			t.AddTranslation(1, 0, 0);
			// The translation acts before the scale: (1 + 1) * 2 = 4 on X.
			Assert.Equal(new Point3D(4, 0, 0), t.Transform(p));
			Transform3D x = new Transform3D();
			x.SetRotaionX((float)(Math.PI / 2));
			Point3D up = x.Transform(new Point3D(0, 1, 0));
			// A quarter turn about X takes (0, 1, 0) to (0, 0, 1).
			Assert.Equal(1, up.Z, 5);
		}

		[Fact]
		public void PointsFollowTheirArithmetic()
		{
			// Point2D multiplies and divides coordinate by coordinate.
			Assert.Equal(new Point2D(3, 8), new Point2D(1, 2) * new Point2D(3, 4));
			Assert.Equal(new Point2D(2, 0.5), new Point2D(4, 2) / new Point2D(2, 4));
			Assert.Equal(new Point3D(0, 0, 1), new Point3D(1, 0, 0).CrossProduct(new Point3D(0, 1, 0)));

			PointND a = new PointND(1, 0, 0, 0), b = new PointND(0, 1, 0, 0), c = new PointND(0, 0, 1, 0);
			// With a, b and c on the first three unit axes, the result is orthogonal to each and
			// of length 1.
			PointND n = PointND.crossProduct(a, b, c);
			Assert.Equal(0, n.dotProduct(a));
			Assert.Equal(0, n.dotProduct(c));
			Assert.Equal(1, n.Size());
			// PointND's == must accept null on either side: null equals null, and a real point is
			// not null.
			Assert.True((PointND)null == null);
			Assert.False(a == null);
			Assert.Equal(new PointND(1, 1, 0, 0), a + b);

			BoundingBox box = new BoundingBox(UniformDataArray.FromList(new List<Point3D> { new Point3D(-1, 0, 2), new Point3D(1, 4, 2) }));
			// The corners (-1, 0, 2) and (1, 4, 2) give the middle (0, 2, 2) and a diagonal of
			// sqrt(2 * 2 + 4 * 4 + 0) = sqrt(20).
			Assert.Equal(new double[] { 0, 2, 2 }, ((PointND)box.MidPoint).Values);
			Assert.Equal(Math.Sqrt(20), box.MaxDiag, 10);
		}

		[Fact]
		public void ArraysAndGridsKeepTheirTypes()
		{
			UniformDataArray points = new UniformDataArray(typeof(Point3D), 1);
			// The element type given at construction is enforced on writes, and string is refused
			// as an element type.
			Assert.Throws<FennoniaException>(() => points[0] = new Scalar(1));
			Assert.Throws<FennoniaException>(() => new UniformDataArray(typeof(string), 1));
			TriangleMesh mesh = new TriangleMesh();
			// Points must hold Point3D, so a Scalar array is refused.
			Assert.Throws<FennoniaException>(() => mesh.Points = new UniformDataArray(typeof(Scalar), 1));
			// A triangle mesh takes triangle cells only.
			Assert.ThrowsAny<Exception>(() => mesh.AddCells("lines", UniformDataArray.FromList(new List<Line> { new Line(0, 1) })));
			Assert.IsType<TriangleMesh>(Square().ShallowCopy());
			// A grid may have no points yet.
			Assert.Null(new UnstrGrid().ShallowCopy().Points);
			Assert.Null(new TriangleMesh().ShallowCopy().Points);
			// The float constructor scales 0..1 to bytes, with 0.5 giving 128, and sets alpha to
			// 255.
			Assert.Equal(new ColorRGBA((byte)255, 128, 0, 255), new ColorRGBA(1f, 0.5f, 0f));
		}

		[Fact]
		public void DeepCopiesShareNothing()
		{
			UniformDataArray points = UniformDataArray.FromList(new List<PointND> { new PointND(1, 2) });
			// Changing a coordinate of the original point afterwards must leave the copy's point
			// at 1.
			UniformDataArray pointsCopy = (UniformDataArray)points.DeepCopy();
			((PointND)points[0])[0] = 9;
			Assert.Equal(1, ((PointND)pointsCopy[0])[0]);

			FennoniaArray cube = new FennoniaArray(typeof(Scalar), 2, 2);
			// The copy of a 2 by 2 array keeps both lengths even though no slot was set.
			Assert.Equal(new[] { 2, 2 }, ((FennoniaArray)cube.DeepCopy()).Lengths);

			UnstrGrid grid = new UnstrGrid();
			grid.Transform = new Transform4D();
			// The copy keeps the concrete transform type, here Transform4D.
			Assert.IsType<Transform4D>(((UnstrGrid)grid.DeepCopy()).Transform);
			Assert.IsType<TriangleMesh>(Square().DeepCopy());

			RegGridND volume = ScalarVolume();
			RegGridND volumeCopy = (RegGridND)volume.DeepCopy();
			// The original's density at [0, 0, 0] changes to -1, while the copy still reads 0, the
			// value for i = 0 set in ScalarVolume.
			volume.GetPointAttrs("density")[0, 0, 0] = new Scalar(-1);
			Assert.Equal(0, ((Scalar)volumeCopy.GetPointAttrs("density")[0, 0, 0]).Value);
			Assert.Equal(new double[] { 1, 2, 4 }, volumeCopy.GetPoint(1, 1, 1).Values);
		}
	}
}
