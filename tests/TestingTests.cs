/*
 * Tests modules from the Testing, Visualization and Numerics libraries: a delay-loop simulation
 * with its windows, an image stack that is loaded, sliced, downsampled and gridded, the volume
 * modules' error messages, a convolution mask and the test sources and filters. Maps are XML
 * strings built with the Scalar and Conn helpers. Several tests first load a map and drive a
 * module's setup dialog by finding controls by name and calling OnOkClick, and only then run the
 * map. They then read results either from the printed text or from
 * GetModule(...).GetOutPort(...).Data.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;
using Xunit;
using static Jaldefen.Fennonia.Tests.MapRunner;

namespace Jaldefen.Fennonia.Tests
{
	public class TestingTests
	{
		/// <summary>
		/// The five libraries every map in this class loads.
		/// </summary>
		private const string Libs = "<libraries><lib>FennoniaCore.dll</lib><lib>Numerics.dll</lib><lib>Elementals.dll</lib><lib>Visualization.dll</lib><lib>Testing.dll</lib></libraries>";

		/// <summary>
		/// Returns a ScalarSource module holding the given value. The double is formatted with the
		/// current culture, which is harmless for the whole numbers passed here.
		/// </summary>
		private static string Scalar(string name, double value)
		{
			return Mod(name, "ScalarSource", "<Value type='System.Double'>" + value + "</Value>");
		}

		private static string Conn(string from, string to, string portTo)
		{
			// A null portTo leaves portto out so the connection goes to the target's default
			// input. No portfrom is written, so the default output is used.
			return "<conn modfrom='" + from + "' modto='" + to + "'" + (portTo == null ? "" : " portto='" + portTo + "'") + "/>";
		}

		[Fact]
		public void OscillatorAndBodyRunInDelayLoopsShownByPendulumAndPositions()
		{
			// x0 = 2, v0 = 0: v += a, x += v with a = -0.05x - 0.09v; the body at (0.8, 0.6) moves
			// towards the sun at the origin by the size of its pull, 1 * 1 / 1 times the default
			// oveckin 0.0001 (its port and the renderer's B are optional and left unconnected).
			string output = MapRunner.Run("<modulemap runs='2'>" + Libs + "<modules>" + Scalar("x0", 2) + Scalar("v0", 0) +
				"<mod name='x' type='Jaldefen.Fennonia.Core.DelayModule'/><mod name='v' type='Jaldefen.Fennonia.Core.DelayModule'/>" +
				"<mod name='osc' type='Oscilation'/><mod name='vNext' type='Summation'/><mod name='xNext' type='Summation'/>" +
				"<mod name='pendulum' type='Pendulum'/><mod name='printX' type='ConsolePrinter'/>" +
				"<mod name='p' type='VectorSource'><config type='Vector2D'>0.8 0.6</config></mod><mod name='sun' type='VectorSource'><config type='Vector2D'>0 0</config></mod>" +
				Scalar("one", 1) + "<mod name='pos' type='Jaldefen.Fennonia.Core.DelayModule'/><mod name='gravity' type='GravityAcceleration'/>" +
				"<mod name='pull' type='VectorNorm'/>" + Mod("factor", "ScalarBinaryOp", "<Operation type='System.String'>op_Subtraction</Operation>") +
				"<mod name='next' type='VectMultScalar'/><mod name='positions' type='PositionRenderer'/><mod name='printPos' type='ConsolePrinter'/></modules><connections>" +
				Conn("x0", "x", "Initial") + Conn("v0", "v", "Initial") + Conn("x", "osc", "x") + Conn("v", "osc", "v") +
				Conn("osc", "vNext", "a") + Conn("v", "vNext", "b") + Conn("vNext", "v", "Input") + Conn("x", "xNext", "a") +
				Conn("vNext", "xNext", "b") + Conn("xNext", "x", "Input") + Conn("xNext", "pendulum", null) + Conn("xNext", "printX", null) +
				Conn("p", "pos", "Initial") + Conn("pos", "gravity", "pos1") + Conn("sun", "gravity", "pos2") + Conn("one", "gravity", "weight1") +
				Conn("one", "gravity", "weight2") + "<conn modfrom='gravity' portfrom='acceleration1' modto='pull'/>" +
				Conn("one", "factor", "Arg1") + Conn("pull", "factor", "Arg2") + Conn("pos", "next", "vector") + Conn("factor", "next", "scalar") +
				Conn("next", "pos", "Input") + Conn("next", "positions", "A") + Conn("next", "printPos", null) +
				"</connections></modulemap>");
			// The trailing new line makes the match exact, so a longer number starting with 1.9
			// cannot pass.
			Assert.Contains("Scalar: 1.9\n", output);
			Assert.Contains("Scalar: 1.714\n", output);
			Assert.Contains("Vector2D: [0.79992; 0.59994]", output);
			// The pendulum's window goes at the simulation's end; the position window stays open.
			Assert.Contains("Pendulum: simulation finished.", output);
			// Finds the renderer window among the application's open forms by its title, then
			// disposes it so it does not stay open after the test.
			Form positions = null;
			foreach (Form form in Application.OpenForms)
				if (form.Text == "Position Renderer Window")
					positions = form;
			Assert.NotNull(positions);
			positions.Dispose();
		}

		/// <summary>
		/// Writes a 4x3 stack of three slices, pixel (x, y) of slice k = (20x, 50y, 100k); returns the loader's file settings.
		/// </summary>
		private static string WriteStack(string dir)
		{
			Directory.CreateDirectory(dir);
			for (int k = 0; k < 3; k++)
				using (Bitmap b = new Bitmap(4, 3))
				{
					for (int x = 0; x < 4; x++)
						for (int y = 0; y < 3; y++)
							b.SetPixel(x, y, Color.FromArgb(20 * x, 50 * y, 100 * k));
					// Files s0.bmp, s1.bmp and s2.bmp match the Prefix + index + Suffix pattern
					// returned below, with EndIndex 2.
					b.Save(Path.Combine(dir, "s" + k + ".bmp"), ImageFormat.Bmp);
				}
			return "<Prefix type='System.String'>" + Path.Combine(dir, "s") + "</Prefix><Suffix type='System.String'>.bmp</Suffix><EndIndex type='System.Int32'>2</EndIndex>";
		}

		[Fact]
		public void ImageStackLoadedSlicedDownsampledAndGridded()
		{
			// The temporary path serves as the stack's directory and is deleted at the end of the
			// test.
			string dir = TempFile("");
			string files = WriteStack(dir);
			ModuleMap map = MapRunner.Load("<modulemap>" + Libs + "<modules>" +
				Mod("volume", "VolumeImageLoader", files + "<DataType type='System.String'>V</DataType>") +
				Mod("half", "ArrayDownsampler", "<DownsampleFactor type='System.Int32'>2</DownsampleFactor>") +
				Mod("slice", "OrthoSlicer", "<Coordinates type='System.String'>0,1,0</Coordinates><HeightDim type='System.Int32'>2</HeightDim>") +
				"<mod name='grid' type='UniformArray2RegGrid'/><mod name='print' type='ConsolePrinter'/>" +
				Mod("colors", "VolumeImageLoader", files + "<DataType type='System.String'>RGB</DataType>") +
				"<mod name='gridND' type='FennoniaArray2RegGridND'/><mod name='printND' type='ConsolePrinter'/></modules><connections>" +
				Conn("volume", "half", null) + Conn("half", "slice", null) + Conn("slice", "grid", null) + Conn("grid", "print", null) +
				Conn("colors", "gridND", null) + Conn("gridND", "printND", null) + "</connections></modulemap>");
			// One run of the map; afterwards each module's output port still holds its data for
			// the checks below.
			MapRunner.Run(map);
			// Slice y = 1 of the volume halved along x: rows are the slices, columns the halves.
			UniformDataArray2D values = ((RegGrid2D)map.GetModule("grid").GetOutPort("Output grid").Data).GetCellAttrs("values");
			Assert.Equal(3, values.Height);
			Assert.Equal(2, values.Width);
			// Brightness (max + min) / 2 of (0, 50, 200) and (20, 50, 200), averaged: 105 / 255.
			Assert.Equal(105.0 / 255, ((Scalar)values[2, 0]).Value, 6);
			// RGB keeps the colours as point data of a grid one cell smaller in each dimension.
			RegGridND grid = (RegGridND)map.GetModule("gridND").GetOutPort("Output RegGridND").Data;
			Assert.Equal(new int[] { 3, 2, 2 }, grid.Dimensions);
			// Index [3, 2, 1] is x = 3, y = 2 of slice 1, written as (20*3, 50*2, 100*1) = (60,
			// 100, 100).
			ColorRGBA c = (ColorRGBA)grid.GetPointAttrs("data")[3, 2, 1];
			Assert.Equal(new byte[] { 60, 100, 100 }, new byte[] { c.Red, c.Green, c.Blue });
			// This is reached only if every assertion above passes.
			Directory.Delete(dir, true);
		}

		[Fact]
		public void VolumeModulesRefuseWhatTheyCannotHandle()
		{
			string dir = TempFile("");
			string files = WriteStack(dir);
			// The RGB loader shared by the first two maps.
			string rgb = Mod("volume", "VolumeImageLoader", files + "<DataType type='System.String'>RGB</DataType>");
			// Slicing and downsampling take Scalar volumes only; the slice needs one coordinate per dimension.
			FennoniaException e = Assert.Throws<FennoniaException>(() => MapRunner.Run("<modulemap>" + Libs + "<modules>" + rgb +
				Mod("slice", "OrthoSlicer", "<Coordinates type='System.String'>0,0,0</Coordinates>") + "<mod name='print' type='ConsolePrinter'/></modules><connections>" +
				Conn("volume", "slice", null) + Conn("slice", "print", null) + "</connections></modulemap>"));
			Assert.Contains("must be Scalar", e.Message);
			e = Assert.Throws<FennoniaException>(() => MapRunner.Run("<modulemap>" + Libs + "<modules>" + rgb +
				"<mod name='half' type='ArrayDownsampler'/><mod name='print' type='ConsolePrinter'/></modules><connections>" +
				Conn("volume", "half", null) + Conn("half", "print", null) + "</connections></modulemap>"));
			Assert.Contains("only applicable to Scalar", e.Message);
			// A loader without a DataType, and two coordinates for the three-dimensional stack.
			e = Assert.Throws<FennoniaException>(() => MapRunner.Run("<modulemap>" + Libs + "<modules>" +
				Mod("volume", "VolumeImageLoader", files) + Mod("slice", "OrthoSlicer", "<Coordinates type='System.String'>0,0</Coordinates>") +
				"<mod name='print' type='ConsolePrinter'/></modules><connections>" +
				Conn("volume", "slice", null) + Conn("slice", "print", null) + "</connections></modulemap>"));
			Assert.Contains("Wrong number of coordinates", e.Message);
			Directory.Delete(dir, true);
		}

		[Fact]
		public void ConvolutionMaskReadEditedInSetupAndNormalised()
		{
			// Attribute posRC holds row R, column C of the 3x3 mask.
			ModuleMap map = MapRunner.Load("<modulemap>" + Libs + "<modules><mod name='mask' type='ConvSource'>" +
				"<config pos00='0' pos01='1' pos02='0' pos10='1' pos11='4' pos12='1' pos20='0' pos21='1' pos22='0'/></mod>" +
				"<mod name='print' type='ConsolePrinter'/></modules><connections>" + Conn("mask", "print", null) + "</connections></modulemap>");
			Module source = map.GetModule("mask");
			ModuleSetup setup = source.InvokeSetup();
			// The centre box shows the configured 4 with two decimals.
			Assert.Equal("4.00", setup.Controls.Find("textBox11", true)[0].Text);
			// The box in row 2, column 0 shows mask[0, 2].
			setup.Controls.Find("textBox20", true)[0].Text = "2";
			// True means the dialog accepted the edit and applied it to the module.
			Assert.True(setup.OnOkClick());
			MapRunner.Run(map);
			UniformDataArray2D mask = (UniformDataArray2D)source.GetOutPort("Mask").Data;
			// The nine entries (sum 10) are scaled to sum to 1.
			Assert.Equal(0.4, ((Scalar)mask[1, 1]).Value, 10);
			Assert.Equal(0.2, ((Scalar)mask[0, 2]).Value, 10);
			Assert.Equal(0.1, ((Scalar)mask[0, 1]).Value, 10);
		}

		[Fact]
		public void TestDataAndTestFilters()
		{
			ModuleMap map = MapRunner.Load("<modulemap>" + Libs + "<modules><mod name='grid' type='Jaldefen.Fennonia.Testing.TestSource'/>" +
				"<mod name='tags' type='DummyModule'/>" + Mod("points", "RandomPoint2DGenerator", "<PointCount type='System.Int32'>3</PointCount>") +
				"<mod name='sphere' type='Jaldefen.Fennonia.Visualization.Sources.SphereSource'/><mod name='elevation' type='ElevationFilter'/>" +
				"<mod name='moved' type='TestFilter'/><mod name='p1' type='ConsolePrinter'/><mod name='p2' type='ConsolePrinter'/>" +
				"<mod name='p3' type='ConsolePrinter'/><mod name='p4' type='ConsolePrinter'/></modules><connections>" +
				Conn("grid", "p1", null) + Conn("tags", "p2", null) + Conn("points", "p3", null) + Conn("sphere", "elevation", null) +
				Conn("elevation", "moved", null) + Conn("moved", "p4", null) + "</connections></modulemap>");
			// The filter's setup sets its axis: the Z button, then OK.
			ModuleSetup setup = map.GetModule("elevation").InvokeSetup();
			((Button)setup.Controls.Find("buttonZ", true)[0]).PerformClick();
			Assert.True(setup.OnOkClick());
			// One run after the setup change; everything the printers write is returned as text.
			string output = MapRunner.Run(map);

			// The test source's printed output lists a ColorRGBA attribute named color.
			Assert.Contains("ID: color Type: Jaldefen.Fennonia.Visualization.ColorRGBA", output);
			// The DummyModule's RegGridND carries a Scalar user tag, cislo2, of 3.14.
			Assert.Equal(3.14, ((Scalar)((RegGridND)map.GetModule("tags").GetOutPort("Output").Data).UserTags["cislo2"]).Value);
			// PointCount 3 yields exactly three generated points.
			Assert.Equal(3, ((UniformDataArray)map.GetModule("points").GetOutPort("Points").Data).Count);
			// Elevation along z of the unit sphere: 0 at the south pole, 1 at the north pole.
			Mesh mesh = (Mesh)map.GetModule("elevation").GetOutPort("Mesh").Data;
			UniformDataArray elevation = mesh.GetPointAttrs("Scalar");
			// Every sphere point is checked, not just the poles.
			for (int i = 0; i < mesh.Points.Count; i++)
				Assert.Equal((((Point3D)mesh.Points[i]).Z + 1) / 2, ((Scalar)elevation[i]).Value, 6);
			// TestFilter moves the first point of a copy; the filter's input keeps its own.
			UnstrGrid moved = (UnstrGrid)map.GetModule("moved").GetOutPort("out").Data;
			Assert.Equal(10, ((Point3D)moved.Points[0]).X);
			Assert.NotEqual(10, ((Point3D)mesh.Points[0]).X);
		}
	}
}
