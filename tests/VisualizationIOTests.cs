/*
 * Tests for the visualization loaders and viewers, each run through MapRunner on small files
 * written into a per-test temporary folder. Raw grids, .vol volumes, DICOM slices and meshes are
 * built byte by byte so every expected value can be traced back to a formula. Samples gives x + 10
 * y + 100 z on a 4 × 3 × 2 grid, and WriteDicom adds 100 per slice. RunMap appends a
 * ConsolePrinter fed from the 'load' module, and Run<T> returns what that module's port holds
 * after the run. Viewer tests watch for the windows a run opens from a pool thread and close them
 * through Invoke; the volume renderer tests read the files the wrapper exports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Strings;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Visualization.Loaders;
using Jaldefen.Fennonia.Visualization.Renderers;
using Xunit;
using static Jaldefen.Fennonia.Tests.MapRunner;

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>
	/// Visualization loaders (raw grids, .vol, DICOM, meshes), the slice viewers and the volume renderer export.
	/// </summary>
	public class VisualizationIOTests : IDisposable
	{
		/// <summary>
		/// The libraries every map here loads.
		/// </summary>
		private const string Libs = "<libraries><lib>Visualization.dll</lib><lib>Numerics.dll</lib><lib>Elementals.dll</lib></libraries>";
		/// <summary>
		/// Enum-valued properties name their type as this class plus "+Name", for example Consts +
		/// "+PointsOrCells".
		/// </summary>
		private const string Consts = "Jaldefen.Fennonia.Visualization.Loaders.BinaryLoaderGlobalConstants";
		/// <summary>
		/// xUnit makes a new instance for each test, so every test gets its own folder. The
		/// constructor creates it and Dispose deletes it with all its contents.
		/// </summary>
		private readonly string dir = TempFile("");

		public VisualizationIOTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		private string F(string name)
		{
			return Path.Combine(dir, name);
		}

		/// <summary>
		/// A property element for a module's config. The type defaults to string.
		/// </summary>
		private static string P(string name, string value, string type = "System.String")
		{
			return "<" + name + " type='" + type + "'>" + value + "</" + name + ">";
		}

		/// <summary>
		/// A module element whose name defaults to 'load', the name RunMap and Run&lt;T&gt; read
		/// from.
		/// </summary>
		private static string Mod(string type, string properties, string name = "load")
		{
			return "<mod name='" + name + "' type='" + type + "'><config><Properties>" + properties + "</Properties></config></mod>";
		}

		/// <summary>
		/// Runs the modules with 'load' feeding a ConsolePrinter and returns the map.
		/// </summary>
		private static ModuleMap RunMap(string modules, string port, string links = "")
		{
			// links come before the printer's own connection. The printer takes whatever the given
			// port of 'load' holds, so the map has a sink to run towards.
			ModuleMap map = MapRunner.Load("<modulemap>" + Libs + "<modules>" + modules + "<mod name='print' type='ConsolePrinter'/></modules><connections>" +
				links + "<conn modfrom='load' portfrom='" + port + "' modto='print'/></connections></modulemap>");
			MapRunner.Run(map);
			return map;
		}

		private static T Run<T>(string modules, string port, string links = "") where T : class
		{
			// The port's Data is cast through object to the class the caller expects.
			return (T)(object)RunMap(modules, port, links).GetModule("load").GetOutPort(port).Data;
		}

		private static string Error(Action run)
		{
			// ToString includes the messages of inner exceptions, so a message thrown deep inside
			// a loader can still be found.
			return Assert.ThrowsAny<Exception>(run).ToString();
		}

		private static int I(FennoniaArray a, params int[] index)
		{
			// Value of an Integer element of the array at the given index.
			return ((Integer)a[index]).Value;
		}

		private static double S(FennoniaArray a, params int[] index)
		{
			// Value of a Scalar element of the array at the given index.
			return ((Scalar)a[index]).Value;
		}

		/// <summary>
		/// Samples of a 4 x 3 x 2 grid, value x + 10 y + 100 z; xFastest gives the raw readers' order, else the .vol order.
		/// </summary>
		private static int[] Samples(bool xFastest)
		{
			// xFastest: the outer loop a is z (0..1), then y, and the inner b is x (0..3).
			// Otherwise a is x, b is z, and z changes fastest. Index 5 is x 1, y 1, z 0 → 11 in
			// the first order, and x 0, y 2, z 1 → 120 in the second.
			List<int> v = new List<int>();
			for (int a = 0; a < (xFastest ? 2 : 4); a++)
				for (int y = 0; y < 3; y++)
					for (int b = 0; b < (xFastest ? 4 : 2); b++)
						v.Add(xFastest ? b + 10 * y + 100 * a : a + 10 * y + 100 * b);
			return v.ToArray();
		}

		private static byte[] Bytes(IEnumerable<int> values, int size, bool bigEndian)
		{
			List<byte> b = new List<byte>();
			foreach (int v in values)
			{
				// GetBytes of a long is little-endian on the usual platforms, so Take keeps the
				// low size bytes in two's complement: -5 at size 2 gives FB FF. Reversing them
				// gives big-endian order.
				byte[] one = BitConverter.GetBytes((long)v).Take(size).ToArray();
				b.AddRange(bigEndian ? one.Reverse() : one);
			}
			return b.ToArray();
		}

		private static string Vif(int bytesPerVoxel, string signed, int headerSize)
		{
			// Header text for a 4 × 3 × 2 grid with position 1 2 3 and distortion 3 2 1. Voxel
			// size, signedness and header size are left to the caller.
			return "[Main]\n\nCaption = test\nSource = data\nHeader size = " + headerSize + "\nBytes per voxel = " + bytesPerVoxel +
				"\nSigned = " + signed + "\nByte order = little endian\n[Resolution]\n\nX = 4\nY = 3\nZ = 2\n[Correction - position]\n\nX = 1\nY = 2\nZ = 3\n" +
				"[Correction - rotation]\n\nX = 0\nY = 0\nZ = 0\n[Distortion]\n\nX = 3\nY = 2\nZ = 1\n";
		}

		#region Raw binary grids

		[Fact]
		public void SingleAttributeReaderTakesGridAndTypeFromVifHeader()
		{
			// Four filler bytes, skipped because the header's size is 4, then uint16 samples in
			// little-endian order.
			File.WriteAllBytes(F("s.raw"), new byte[] { 9, 9, 9, 9 }.Concat(Bytes(Samples(true), 2, false)).ToArray());
			File.WriteAllText(F("s.vif"), Vif(2, "no", 4));
			RegGridND grid = Run<RegGridND>(Mod("BinaryReaderSingleAttribute", P("DataFilePath", F("s.raw")) + P("HeaderFilePath", F("s.vif"))), "OutputDataGrid");
			FennoniaArray values = grid.GetPointAttrs("Values");
			Assert.Equal(new[] { 4, 3, 2 }, values.Lengths);
			// (3, 2, 1) is 3 + 20 + 100 = 123; (1, 2, 0) is 1 + 20 = 21.
			Assert.Equal(123, I(values, 3, 2, 1));
			Assert.Equal(21, I(values, 1, 2, 0));
			// Mins are the header's position and maxs that position plus the distortion: 1 + 3, 2
			// + 2, 3 + 1, all 4.
			Assert.Equal(new double[] { 1, 2, 3 }, grid.Mins);
			Assert.Equal(new double[] { 4, 4, 4 }, grid.Maxs);
			Assert.Equal(F("s.raw"), ((FennoniaString)grid.UserTags["FileName"]).Value);
		}

		[Fact]
		public void MultiAttributeReaderReadsTheSubBlockOfItsSubsetPort()
		{
			// Per sample: a float32 little endian, then b as two int16 big endian ("inv").
			using (BinaryWriter w = new BinaryWriter(File.Create(F("m.raw"))))
				foreach (int v in Samples(true))
				{
					// a is v / 2 as a float; b is the pair v, -v as big-endian int16.
					w.Write(v / 2f);
					w.Write(Bytes(new[] { v, -v }, 2, true));
				}
			// The VectorSource supplies the subset's lower corner 1 1 0 and its inclusive upper
			// corner 2 2 1, so two cells are read along each axis.
			RegGridND grid = Run<RegGridND>("<mod name='sub' type='VectorSource'><config type='VectorND'>1 1 0 2 2 1</config></mod>" +
				Mod("BinaryReaderMultiAttributes", P("DataFilePath", F("m.raw")) + P("DataDesc", "a,float32[1];b,int16[2],inv") +
					P("NumberOfSamples", "4;3;2") + P("MaximalValues", "3;2;1") + P("PointOrCells", "cell", Consts + "+PointsOrCells")),
				"OutputDataGrid", "<conn modfrom='sub' modto='load' portto='DataSubsetDefinition'/>");
			FennoniaArray a = grid.GetCellAttrs("a");
			Assert.Equal(new[] { 2, 2, 2 }, a.Lengths);
			// Cells 1..2, 1..2, 0..1 of 0.75 x 2/3 x 0.5 each.
			Assert.Equal(new double[] { 0.75, 2.0 / 3, 0 }, grid.Mins);
			Assert.Equal(new double[] { 2.25, 2, 1 }, grid.Maxs);
			// Subset cell (0, 0, 0) is grid cell (1, 1, 0), value 11, halved to 5.5. Cell (1, 1,
			// 1) is (2, 2, 1): 122 / 2 = 61.
			Assert.Equal(5.5, S(a, 0, 0, 0));
			Assert.Equal(61, S(a, 1, 1, 1));
			// Subset cell (1, 0, 1) is grid cell (2, 1, 1) = 112, so b is (112, -112).
			Vector2D b = (Vector2D)grid.GetCellAttrs("b")[1, 0, 1];
			Assert.Equal(112, b.X);
			Assert.Equal(-112, b.Y);
		}

		[Fact]
		public void ThirtyTwoBitIntegersStayIntegersAndSixtyFourBitOnesBecomeScalars()
		{
			// One sample holds -5 as big-endian int32, 70000 as big-endian uint32, -2^40 as
			// big-endian int64 and 2^40 + 1 as little-endian uint64. Only the first three
			// attributes carry inv. The file holds the sample twice, for a 2 × 1 grid.
			byte[] sample = Bytes(new[] { -5 }, 4, true).Concat(Bytes(new[] { 70000 }, 4, true))
				.Concat(BitConverter.GetBytes(-(1L << 40)).Reverse()).Concat(BitConverter.GetBytes((1UL << 40) + 1)).ToArray();
			File.WriteAllBytes(F("i.raw"), sample.Concat(sample).ToArray());
			RegGridND grid = Run<RegGridND>(Mod("BinaryReaderMultiAttributes", P("DataFilePath", F("i.raw")) +
				P("DataDesc", "i,int32[1],inv;u,uint32[1],inv;l,int64[1],inv;m,uint64[1]") + P("DataGridDimension", "_2D_", Consts + "+AllowedDimension") +
				P("NumberOfSamples", "2;1") + P("MinimalValues", "0;0") + P("MaximalValues", "1;1")), "OutputDataGrid");
			// The second sample is read at (1, 0). 2^40 + 1 fits a double exactly, so the
			// conversion to Scalar loses nothing.
			Assert.Equal(-5, I(grid.GetPointAttrs("i"), 1, 0));
			Assert.Equal(70000, I(grid.GetPointAttrs("u"), 1, 0));
			Assert.Equal(-(double)(1L << 40), S(grid.GetPointAttrs("l"), 1, 0));
			Assert.Equal((double)((1UL << 40) + 1), S(grid.GetPointAttrs("m"), 1, 0));
		}

		[Fact]
		public void SingleAttributeReaderRunsOnItsPropertiesAndDefaultBounds()
		{
			// Eight floats i × 0.25 with their bytes reversed to big-endian order; InvertEndian
			// reads them back.
			File.WriteAllBytes(F("f.raw"), Enumerable.Range(0, 8).SelectMany(i => BitConverter.GetBytes(i * 0.25f).Reverse()).ToArray());
			RegGridND grid = Run<RegGridND>(Mod("BinaryReaderSingleAttribute", P("DataFilePath", F("f.raw")) + P("AttrTypeName", "float32", Consts + "+DataTypeNames") +
				P("AttrDim", "1") + P("NumberOfSamples", "2;2;2") + P("InvertEndian", "true", "System.Boolean")), "OutputDataGrid");
			// With no minimal or maximal values given, two samples per axis span 0..1.
			Assert.Equal(new double[] { 1, 1, 1 }, grid.Maxs);
			// In x-fastest order (1, 1, 1) is sample 7, 7 × 0.25 = 1.75; (1, 0, 0) is sample 1,
			// 0.25.
			Assert.Equal(1.75, S(grid.GetPointAttrs("Values"), 1, 1, 1));
			Assert.Equal(0.25, S(grid.GetPointAttrs("Values"), 1, 0, 0));
		}

		[Fact]
		public void RawReadersSkipTheHeaderSizeOfTheirProperties()
		{
			// 32 zero bytes ahead of the data. Both readers are given the same HeaderSize property
			// and must skip them.
			File.WriteAllBytes(F("h.raw"), new byte[32].Concat(Bytes(Samples(true), 2, false)).ToArray());
			string grid = P("DataFilePath", F("h.raw")) + P("HeaderSize", "32", "System.Int32") + P("NumberOfSamples", "4;3;2");
			RegGridND multi = Run<RegGridND>(Mod("BinaryReaderMultiAttributes", grid + P("DataDesc", "v,uint16[1]")), "OutputDataGrid");
			Assert.Equal(123, I(multi.GetPointAttrs("v"), 3, 2, 1));
			RegGridND single = Run<RegGridND>(Mod("BinaryReaderSingleAttribute", grid + P("AttrTypeName", "uint16", Consts + "+DataTypeNames") + P("AttrDim", "1")), "OutputDataGrid");
			Assert.Equal(123, I(single.GetPointAttrs("Values"), 3, 2, 1));
		}

		[Fact]
		public void VifHeaderWithAnUnknownVoxelSizeIsRefused()
		{
			// 72 bytes is 24 samples of 3 bytes, a voxel size the header check refuses.
			File.WriteAllBytes(F("s.raw"), new byte[72]);
			File.WriteAllText(F("s.vif"), Vif(3, "no", 0));
			Assert.Contains(".vif header file corrupted", Error(() =>
				RunMap(Mod("BinaryReaderSingleAttribute", P("DataFilePath", F("s.raw")) + P("HeaderFilePath", F("s.vif"))), "OutputDataGrid")));
		}

		#endregion

		#region .vol volumes

		[Fact]
		public void VolLoaderReadsVolumeAndDescriptor()
		{
			// A .vol file holds samples in z-fastest order. Its header is the .vif of the same
			// base name next to it; only the .vol path is given.
			File.WriteAllBytes(F("v.vol"), Bytes(Samples(false), 2, false));
			File.WriteAllText(F("v.vif"), Vif(2, "no", 0));
			RegGridND grid = Run<RegGridND>(Mod("VolLoader", P("FileName", F("v.vol"))), "Out");
			FennoniaArray values = grid.GetPointAttrs("Values");
			Assert.Equal(new[] { 4, 3, 2 }, values.Lengths);
			// The loader still indexes values by x, y, z: (3, 2, 1) = 123 and (2, 1, 0) = 12.
			Assert.Equal(123, I(values, 3, 2, 1));
			Assert.Equal(12, I(values, 2, 1, 0));
			// Min and Max tags are 0 and 123 from the samples; Caption and Position come from the
			// header's Main and position sections.
			Assert.Equal(0, ((Scalar)grid.UserTags["Min"]).Value);
			Assert.Equal(123, ((Scalar)grid.UserTags["Max"]).Value);
			Assert.Equal("test", ((FennoniaString)grid.UserTags["Caption"]).Value);
			Assert.Equal(new Point3D(1, 2, 3), (Point3D)grid.UserTags["Position"]);
		}

		[Fact]
		public void VolLoaderReadsSignedAndByteVoxelsAndRefusesOtherSizes()
		{
			// Negated samples with Signed = yes must read back negative, down to -123.
			File.WriteAllBytes(F("s.vol"), Bytes(Samples(false).Select(v => -v), 2, false));
			File.WriteAllText(F("s.vif"), Vif(2, "yes", 0));
			RegGridND grid = Run<RegGridND>(Mod("VolLoader", P("FileName", F("s.vol"))), "Out");
			Assert.Equal(-123, I(grid.GetPointAttrs("Values"), 3, 2, 1));
			Assert.Equal(-123, ((Scalar)grid.UserTags["Min"]).Value);

			// One-byte voxels after a 2-byte header: (2, 1, 1) is 2 + 10 + 100 = 112.
			File.WriteAllBytes(F("b.vol"), new byte[] { 2, 1 }.Concat(Bytes(Samples(false), 1, false)).ToArray());
			File.WriteAllText(F("b.vif"), Vif(1, "no", 2));
			grid = Run<RegGridND>(Mod("VolLoader", P("FileName", F("b.vol"))), "Out");
			Assert.Equal(112, I(grid.GetPointAttrs("Values"), 2, 1, 1));

			// 24 samples of 3 bytes, again refused for the voxel size.
			File.WriteAllBytes(F("t.vol"), new byte[72]);
			File.WriteAllText(F("t.vif"), Vif(3, "no", 0));
			Assert.Contains("Unsupported volume data type", Error(() => RunMap(Mod("VolLoader", P("FileName", F("t.vol"))), "Out")));
			// n.vol has no n.vif beside it, so the loader reports the missing descriptor.
			File.WriteAllBytes(F("n.vol"), new byte[48]);
			Assert.Contains("Vif file is contain description", Error(() => RunMap(Mod("VolLoader", P("FileName", F("n.vol"))), "Out")));
		}

		[Fact]
		public void BinarySaversVolumeIsReadBackByVolLoader()
		{
			File.WriteAllBytes(F("v.vol"), Bytes(Samples(false), 2, false));
			File.WriteAllText(F("v.vif"), Vif(2, "no", 0));
			// BinarySaver is given the base name b; its output is then read back as b.vol.
			RunMap(Mod("VolLoader", P("FileName", F("v.vol"))) + Mod("Jaldefen.Fennonia.Visualization.Savers.BinarySaver", P("FileName", F("b")), "save"), "Out",
				"<conn modfrom='load' modto='save' portto='Data'/>");
			// BinarySaver leaves the caption empty; XmlSaver writes the grid with its user tags.
			ModuleMap map = MapRunner.Load("<modulemap>" + Libs + "<modules>" + Mod("VolLoader", P("FileName", F("b.vol"))) + "<mod name='save' type='XmlSaver'><config>" + F("b.xml") +
				"</config></mod><mod name='print' type='ConsolePrinter'/></modules><connections><conn modfrom='load' modto='save'/><conn modfrom='save' modto='print'/></connections></modulemap>");
			MapRunner.Run(map);
			// The grid is read from the loader's port after the run.
			RegGridND grid = Output<RegGridND>(map, "load", "Out");
			Assert.Equal(123, I(grid.GetPointAttrs("Values"), 3, 2, 1));
			Assert.Equal("", ((FennoniaString)grid.UserTags["Caption"]).Value);
		}

		#endregion

		#region DICOM

		private static byte[] Order(byte[] b, bool bigEndian)
		{
			return bigEndian ? b.Reverse().ToArray() : b;
		}

		/// <summary>
		/// One DICOM data element: group and element in the chosen byte order. Explicit VR writes
		/// the two VR letters. OW and SQ get two zero bytes and a 4-byte length; any other VR gets
		/// a 2-byte length, then the value, and returns. Implicit VR and the item and delimiter
		/// tags of group FFFE get only a 4-byte length. An undefined length is written as
		/// 0xFFFFFFFF.
		/// </summary>
		private static void Element(BinaryWriter w, int group, int element, string vr, byte[] value, bool implicitVr, bool bigEndian, bool undefinedLength = false)
		{
			w.Write(Order(BitConverter.GetBytes((ushort)group), bigEndian));
			w.Write(Order(BitConverter.GetBytes((ushort)element), bigEndian));
			uint length = undefinedLength ? 0xFFFFFFFF : (uint)value.Length;
			if (!implicitVr && group != 0xFFFE)
			{
				w.Write(Encoding.ASCII.GetBytes(vr));
				if (vr == "OW" || vr == "SQ")
					w.Write((ushort)0);
				else
				{
					w.Write(Order(BitConverter.GetBytes((ushort)length), bigEndian));
					w.Write(value);
					return;
				}
			}
			w.Write(Order(BitConverter.GetBytes(length), bigEndian));
			w.Write(value);
		}

		/// <summary>
		/// A Part-10 file with a 4 x 3 16-bit image, value x + 10 y + 100 slice, behind a sequence of undefined length.
		/// </summary>
		private static void WriteDicom(string file, string transferSyntax, int slice)
		{
			// The three DICOM transfer syntaxes used: ...1.2 is implicit VR little endian,
			// ...1.2.1 explicit VR little endian, ...1.2.2 explicit VR big endian.
			bool implicitVr = transferSyntax == "1.2.840.10008.1.2", big = transferSyntax == "1.2.840.10008.1.2.2";
			using (BinaryWriter w = new BinaryWriter(File.Create(file)))
			{
				// The 128-byte preamble and the DICM marker of a Part-10 file.
				w.Write(new byte[128]);
				w.Write(Encoding.ASCII.GetBytes("DICM"));
				// The file meta element holding the transfer syntax is always written explicit VR
				// little endian, whatever syntax the rest uses.
				Element(w, 0x0002, 0x0010, "UI", Encoding.ASCII.GetBytes(transferSyntax + "\0"), false, false);
				// A sequence of undefined length with one undefined-length item holding a UID. An
				// item delimiter and a sequence delimiter close it, and the loader has to step
				// over the whole nest.
				Element(w, 0x0008, 0x1140, "SQ", new byte[0], implicitVr, big, true);
				Element(w, 0xFFFE, 0xE000, null, new byte[0], implicitVr, big, true);
				Element(w, 0x0008, 0x1155, "UI", Encoding.ASCII.GetBytes("1.2\0"), implicitVr, big);
				Element(w, 0xFFFE, 0xE00D, null, new byte[0], implicitVr, big);
				Element(w, 0xFFFE, 0xE0DD, null, new byte[0], implicitVr, big);
				Element(w, 0x0018, 0x0050, "DS", Encoding.ASCII.GetBytes("2.5 "), implicitVr, big);
				// Rows 3 and columns 4, each a US value in the file's byte order.
				Element(w, 0x0028, 0x0010, "US", Order(BitConverter.GetBytes((ushort)3), big), implicitVr, big);
				Element(w, 0x0028, 0x0011, "US", Order(BitConverter.GetBytes((ushort)4), big), implicitVr, big);
				Element(w, 0x0028, 0x0030, "DS", Encoding.ASCII.GetBytes("0.5\\0.5 "), implicitVr, big);
				// Bits allocated 16 and high bit 11.
				Element(w, 0x0028, 0x0100, "US", Order(BitConverter.GetBytes((ushort)16), big), implicitVr, big);
				Element(w, 0x0028, 0x0102, "US", Order(BitConverter.GetBytes((ushort)11), big), implicitVr, big);
				// 12 pixels, column fastest: column i % 4, row i / 4, plus 100 per slice.
				Element(w, 0x7FE0, 0x0010, "OW", Bytes(Enumerable.Range(0, 12).Select(i => i % 4 + 10 * (i / 4) + 100 * slice), 2, big), implicitVr, big);
			}
		}

		[Fact]
		public void DicomLoaderStacksTheDirectorysSlicesInNameOrder()
		{
			Directory.CreateDirectory(F("dicom"));
			// Written in the order c, a, b with three different syntaxes; the loader must sort by
			// name, so a, b, c are slices 0, 1, 2.
			WriteDicom(F("dicom/c.dcm"), "1.2.840.10008.1.2.2", 2);
			WriteDicom(F("dicom/a.dcm"), "1.2.840.10008.1.2", 0);
			WriteDicom(F("dicom/b.dcm"), "1.2.840.10008.1.2.1", 1);
			RegGridND grid = Run<RegGridND>(Mod("DICOM_Loader", P("Path", F("dicom"))), "OutRegGridND");
			FennoniaArray values = grid.GetPointAttrs("Values");
			// [column, slice, row]
			Assert.Equal(new[] { 4, 3, 3 }, values.Lengths);
			// [1, 0, 2] is column 1 and row 2 of slice 0: 1 + 20 = 21. Likewise [3, 1, 1] = 113
			// and [3, 2, 2] = 223, the Max tag.
			Assert.Equal(21, I(values, 1, 0, 2));
			Assert.Equal(113, I(values, 3, 1, 1));
			Assert.Equal(223, I(values, 3, 2, 2));
			Assert.Equal(0, ((Scalar)grid.UserTags["Min"]).Value);
			Assert.Equal(223, ((Scalar)grid.UserTags["Max"]).Value);
		}

		[Fact]
		public void DicomLoaderRefusesAFileThatIsNeitherDicomNorAcrNema()
		{
			Directory.CreateDirectory(F("dicom"));
			// Plain text with no preamble or marker.
			File.WriteAllText(F("dicom/x.dcm"), "not an image");
			Assert.Contains("Problems processing DICOM file", Error(() => RunMap(Mod("DICOM_Loader", P("Path", F("dicom"))), "OutRegGridND")));
		}

		#endregion

		#region Meshes

		private static string LoadMesh(string file)
		{
			// MeshLoader's format code follows the extension; anything other than .tri, .stl, .ply
			// and .cmx gets 5, which the .wrl files here use.
			string type = file.EndsWith(".tri") ? "1" : file.EndsWith(".stl") ? "2" : file.EndsWith(".ply") ? "3" : file.EndsWith(".cmx") ? "4" : "5";
			return "<mod name='load' type='MeshLoader'><config><Output_file path='" + file + "' type='" + type + "'/></config></mod>";
		}

		/// <summary>
		/// The unit tetrahedron's four corners and its four triangles.
		/// </summary>
		private static readonly double[][] Tetra = { new double[] { 0, 0, 0 }, new double[] { 1, 0, 0 }, new double[] { 0, 1, 0 }, new double[] { 0, 0, 1 } };
		private static readonly int[][] TetraFaces = { new[] { 0, 2, 1 }, new[] { 0, 1, 3 }, new[] { 0, 3, 2 }, new[] { 1, 2, 3 } };

		private static void AssertTetra(Mesh mesh)
		{
			Assert.Equal(4, mesh.Points.Count);
			UniformDataArray cells = mesh.GetCells("Triangle");
			Assert.Equal(4, cells.Count);
			// The last face is 1 2 3, so its third corner is point 3, (0, 0, 1).
			Triangle last = (Triangle)cells[3];
			Assert.Equal(new Point3D(0, 0, 1), (Point3D)mesh.Points[last.V3]);
		}

		/// <summary>
		/// Writes the faces of the tetrahedron as a binary STL file with zero normals.
		/// </summary>
		private void WriteBinaryStl(string name, int[][] faces)
		{
			// Binary STL layout: an 80-byte header, a 32-bit facet count, then per facet a 12-byte
			// normal (left zero), three corners of three floats and a 2-byte attribute field.
			using (BinaryWriter w = new BinaryWriter(File.Create(F(name))))
			{
				w.Write(Encoding.ASCII.GetBytes("binary tetra".PadRight(80)));
				w.Write(faces.Length);
				foreach (int[] f in faces)
				{
					w.Write(new byte[12]);
					foreach (int v in f)
						foreach (double c in Tetra[v])
							w.Write((float)c);
					w.Write((short)0);
				}
			}
		}

		[Theory]
		[InlineData(".tri")]
		[InlineData(".stl")]
		[InlineData(".ply")]
		public void MeshSaversFilesAreReadBackByMeshLoader(string extension)
		{
			// A lastIndex of 3 makes the fourth face 1 2 3, the whole tetrahedron.
			WriteTri("t.tri", 3);
			string file = F("saved" + extension);
			MapRunner.Run("<modulemap>" + Libs + "<modules>" + LoadMesh(F("t.tri")) +
				"<mod name='save' type='MeshSaver'><config><Output_file path='" + file + "' type='0'/><TRI_attributes Triangles='True' Triangles_normals='True' Triangles_neighbors='False' Vertices_normals='False'/></config></mod>" +
				"<mod name='print' type='ConsolePrinter'/></modules><connections><conn modfrom='load' modto='save' portto='Input'/><conn modfrom='save' modto='print'/></connections></modulemap>");
			// Each saved format is read back, chosen by its extension.
			AssertTetra(Run<Mesh>(LoadMesh(file), "Output"));
		}

		[Fact]
		public void MeshLoaderReadsBinaryStlCmxAndWrl()
		{
			WriteBinaryStl("t.stl", TetraFaces);
			Mesh stl = Run<Mesh>(LoadMesh(F("t.stl")), "Output");
			AssertTetra(stl);
			// The loader gives STL triangles a Normal3D cell attribute.
			Assert.NotNull(stl.GetCellAttrs("Triangle", "Normal3D"));

			using (BinaryWriter w = new BinaryWriter(File.Create(F("t.cmx"))))
			{
				// An 84-byte header that begins with the "LFSCMX" signature.
				byte[] head = new byte[84];
				Encoding.ASCII.GetBytes("LFSCMX").CopyTo(head, 0);
				head[9] = 1;
				head[80] = 1;
				w.Write(head);
				w.Write(Encoding.ASCII.GetBytes("tetra".PadRight(20, '\0')));
				w.Write((short)0); w.Write((short)4); w.Write((short)4); w.Write((short)0);
				// Per vertex: integer coordinates, the normal (0, 0, 1) as floats, then 12 zero
				// bytes. Faces follow as three shorts and a zero short each.
				foreach (double[] v in Tetra)
				{
					foreach (double c in v)
						w.Write((int)c);
					w.Write(0f); w.Write(0f); w.Write(1f);
					w.Write(new byte[12]);
				}
				foreach (int[] f in TetraFaces)
				{
					foreach (int v in f)
						w.Write((short)v);
					w.Write((short)0);
				}
			}
			Mesh cmx = Run<Mesh>(LoadMesh(F("t.cmx")), "Output");
			AssertTetra(cmx);
			// Every vertex was given Nz = 1, so point 2 reads it back.
			Assert.Equal(1, ((Normal3D)cmx.GetPointAttrs("Normal3D")[2]).Nz);

			// A VRML IndexedFaceSet: the points, then each face's indices ended by -1.
			File.WriteAllText(F("t.wrl"), "#VRML V2.0 utf8\nShape { geometry IndexedFaceSet {\ncoord Coordinate { point [\n" +
				string.Join("\n", Tetra.Select(v => string.Join(" ", v))) + "\n]\n}\ncoordIndex [\n" +
				string.Join("\n", TetraFaces.Select(f => string.Join(" ", f) + " -1")) + "\n]\n} }\n");
			AssertTetra(Run<Mesh>(LoadMesh(F("t.wrl")), "Output"));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void StlWhoseFirstFacetHasTwoEqualCornersLoads(bool binary)
		{
			// A degenerate first facet 0 1 1 ahead of the four real ones. The mesh must keep it as
			// a triangle, give 5 triangles in all, and merge the 15 corners into 4 points.
			int[][] faces = new[] { new[] { 0, 1, 1 } }.Concat(TetraFaces).ToArray();
			if (binary)
				WriteBinaryStl("d.stl", faces);
			else
				File.WriteAllText(F("d.stl"), "solid tetra\n" + string.Concat(faces.Select(f => "facet normal 0 0 0\nouter loop\n" +
					string.Concat(f.Select(v => "vertex " + string.Join(" ", Tetra[v]) + "\n")) + "endloop\nendfacet\n")) + "endsolid tetra\n");
			Mesh mesh = Run<Mesh>(LoadMesh(F("d.stl")), "Output");
			Assert.Equal(4, mesh.Points.Count);
			Assert.Equal(new Triangle(0, 1, 1), (Triangle)mesh.GetCells("Triangle")[0]);
			Assert.Equal(5, mesh.GetCells("Triangle").Count);
		}

		[Fact]
		public void WrlWithCommasAfterPointsAndIndicesLoads()
		{
			// Each coordinate is written as "0.0" with Globals.nfi, and both points and indices
			// end in commas.
			File.WriteAllText(F("c.wrl"), "#VRML V2.0 utf8\nShape { geometry IndexedFaceSet {\ncoord Coordinate { point [\n" +
				string.Join("\n", Tetra.Select(v => string.Join(" ", v.Select(c => c.ToString("0.0", Globals.nfi))) + ",")) + "\n]\n}\ncoordIndex [\n" +
				string.Join("\n", TetraFaces.Select(f => string.Join(", ", f) + ", -1,")) + "\n]\n} }\n");
			AssertTetra(Run<Mesh>(LoadMesh(F("c.wrl")), "Output"));
		}

		[Theory]
		[InlineData("ascii")]
		[InlineData("binary_little_endian")]
		[InlineData("binary_big_endian")]
		public void PlyFacesThatAreNotTrianglesMakeAPolygonMesh(string format)
		{
			// A square pyramid: face 1 is the four-cornered base, the other faces are triangles to
			// the apex 4.
			double[][] points = { new double[] { 0, 0, 0 }, new double[] { 1, 0, 0 }, new double[] { 1, 1, 0 }, new double[] { 0, 1, 0 }, new double[] { 0.5, 0.5, 1 } };
			int[][] faces = { new[] { 0, 1, 4 }, new[] { 0, 3, 2, 1 }, new[] { 1, 2, 4 }, new[] { 2, 3, 4 }, new[] { 3, 0, 4 } };
			using (BinaryWriter w = new BinaryWriter(File.Create(F("p.ply"))))
			{
				// Faces are lists with a uchar count and int indices. Binary formats write the
				// floats in their byte order, a count byte and int32 indices.
				w.Write(Encoding.ASCII.GetBytes("ply\nformat " + format + " 1.0\nelement vertex 5\nproperty float x\nproperty float y\nproperty float z\n" +
					"element face 5\nproperty list uchar int vertex_indices\nend_header\n"));
				bool big = format == "binary_big_endian";
				if (format == "ascii")
					w.Write(Encoding.ASCII.GetBytes(string.Join("\n", points.Select(p => string.Join(" ", p)).Concat(faces.Select(f => f.Length + " " + string.Join(" ", f)))) + "\n"));
				else
				{
					foreach (double[] p in points)
						foreach (double c in p)
							w.Write(Order(BitConverter.GetBytes((float)c), big));
					foreach (int[] f in faces)
					{
						w.Write((byte)f.Length);
						w.Write(Bytes(f, 4, big));
					}
				}
			}
			Mesh mesh = Run<Mesh>(LoadMesh(F("p.ply")), "Output");
			Assert.Equal(5, mesh.Points.Count);
			UniformDataArray cells = mesh.GetCells("Polygon");
			Assert.Equal(5, cells.Count);
			// Polygon cells keep the file's order: the base 0 3 2 1 has 2 at position 2, and the
			// first face 0 1 4 has 4 there.
			Polygon quad = (Polygon)cells[1], triangle = (Polygon)cells[0];
			Assert.Equal(4, quad.PointCount);
			Assert.Equal(2, quad[2]);
			Assert.Equal(3, triangle.PointCount);
			Assert.Equal(4, triangle[2]);
			Assert.Equal(0.5, ((Point3D)mesh.Points[4]).Y);
		}

		/// <summary>
		/// A .tri file: the first three faces as given, then "1 2 lastIndex" as the fourth, and one
		/// normal per triangle. lastIndex 9 points past the four vertices.
		/// </summary>
		private void WriteTri(string name, int lastIndex)
		{
			File.WriteAllText(F(name), "# Number of triangles : 4\n# Number of vertices : 4\n[Vertices]\n" + string.Join("\n", Tetra.Select(v => string.Join(" ", v))) +
				"\n[Triangles]\n" + string.Join("\n", TetraFaces.Take(3).Select(f => string.Join(" ", f))) + "\n1 2 " + lastIndex +
				"\n[Triangles' Normals]\n0 0 -1\n0 -1 0\n-1 0 0\n0.57 0.57 0.57\n");
		}

		[Fact]
		public void TriangleLoaderReadsTriAsTriangleMesh()
		{
			WriteTri("t.tri", 3);
			TriangleMesh mesh = Run<TriangleMesh>(Mod("TriangleLoader", P("FileName", F("t.tri"))), "Output");
			AssertTetra(mesh);
			// Triangle 1's normal is (0, -1, 0). The same file also loads through MeshLoader.
			Assert.Equal(-1, ((Normal3D)mesh.GetCellAttrs("Triangle", "Normal3D")[1]).Ny);
			AssertTetra(Run<Mesh>(LoadMesh(F("t.tri")), "Output"));
		}

		[Fact]
		public void TriangleMeshFixerDropsTheUnusedPointsNormals()
		{
			// Point 2 at (9, 9, 9) is used by no triangle. Every point has its own normal, and
			// point 2's is (1, 0, 0).
			File.WriteAllText(F("u.tri"), "[Vertices]\n0 0 0\n1 0 0\n9 9 9\n0 1 0\n[Triangles]\n0 1 3\n[Vertices' Normals]\n0 0 1\n0 1 0\n1 0 0\n0 0 1\n");
			ModuleMap map = MapRunner.Load("<modulemap>" + Libs + "<modules>" + Mod("TriangleLoader", P("FileName", F("u.tri"))) + "<mod name='fix' type='TriangleMeshFixer'/>" +
				"<mod name='save' type='MeshSaver'><config><Output_file path='" + F("fixed.tri") + "' type='0'/><TRI_attributes Triangles='True' Triangles_normals='False' Triangles_neighbors='False' Vertices_normals='True'/></config></mod>" +
				"<mod name='print' type='ConsolePrinter'/></modules><connections><conn modfrom='load' modto='fix'/><conn modfrom='fix' modto='save' portto='Input'/><conn modfrom='save' modto='print'/></connections></modulemap>");
			MapRunner.Run(map);
			// Point 2 and its normal (1, 0, 0) are gone.
			UniformDataArray normals = Output<TriangleMesh>(map, "fix", "Output mesh").GetPointAttrs("Normal3D");
			Assert.Equal(3, normals.Count);
			// The normals left are (0, 0, 1), (0, 1, 0) and (0, 0, 1), so index 2 is the last
			// point's, with Nz 1.
			Assert.Equal(1, ((Normal3D)normals[2]).Nz);
			Assert.Contains("[Vertices' Normals]", File.ReadAllText(F("fixed.tri")));
		}

		[Fact]
		public void MeshReadersRefuseMalformedFiles()
		{
			// Each file breaks one rule: a face index of 9 among four vertices, a wrong signature,
			// a point with two coordinates, and a ply vertex with only x.
			WriteTri("bad.tri", 9);
			Assert.Contains("index is greater then number of vertices", Error(() => RunMap(LoadMesh(F("bad.tri")), "Output")));
			File.WriteAllBytes(F("bad.cmx"), Encoding.ASCII.GetBytes("LFSXXX".PadRight(100, '\0')));
			Assert.Contains("isn't original Live for Speed .cmx file", Error(() => RunMap(LoadMesh(F("bad.cmx")), "Output")));
			File.WriteAllText(F("bad.wrl"), "point [\n0 0\n]\n");
			Assert.Contains("WRL line contains less that three coordinates", Error(() => RunMap(LoadMesh(F("bad.wrl")), "Output")));
			File.WriteAllText(F("bad.ply"), "ply\nformat ascii 1.0\nelement vertex 1\nproperty float x\nend_header\n0\n");
			Assert.ThrowsAny<Exception>(() => RunMap(LoadMesh(F("bad.ply")), "Output"));
		}

		[Fact]
		public void LoaderSetupsSetTheFileTheLoadersRead()
		{
			WriteTri("t.tri", 3);
			// Files at the paths typed into the setup below.
			File.WriteAllText(F("t.stl"), "solid t\nendsolid t\n");
			MeshLoader meshLoader = new MeshLoader();
			meshLoader.FileName = F("t.tri");
			// The setup edits the loader it came from. OK returns true and copies the text box
			// into FileName, for .stl and .wrl alike.
			ModuleSetup setup = meshLoader.InvokeSetup();
			Assert.IsType<MeshLoaderSetup>(setup);
			setup.Controls.OfType<TextBox>().Single().Text = F("t.stl");
			Assert.True(setup.OnOkClick());
			Assert.Equal(F("t.stl"), meshLoader.FileName);
			File.WriteAllText(F("t.wrl"), "point [\n0 0 0\n]\n");
			setup.Controls.OfType<TextBox>().Single().Text = F("t.wrl");
			Assert.True(setup.OnOkClick());
			Assert.Equal(F("t.wrl"), meshLoader.FileName);

			TriangleLoader triangleLoader = new TriangleLoader();
			ModuleSetup triangleSetup = triangleLoader.InvokeSetup();
			Assert.IsType<TriangleLoaderSetup>(triangleSetup);
			triangleSetup.Controls.OfType<TextBox>().Single().Text = F("t.tri");
			Assert.True(triangleSetup.OnOkClick());
			Assert.Equal(F("t.tri"), triangleLoader.FileName);
		}

		#endregion

		#region Viewers and the volume renderer

		/// <summary>
		/// The first window of the type that shows within ten seconds.
		/// </summary>
		private static T Window<T>() where T : Form
		{
			// Polls up to 100 × 100 ms for a form of the type whose handle exists and which is
			// visible; null if none shows.
			for (int i = 0; i < 100; i++)
			{
				Thread.Sleep(100);
				T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.IsHandleCreated && f.Visible);
				if (form != null)
					return form;
			}
			return null;
		}

		/// <summary>
		/// Closes the first window that shows within ten seconds and gives its title.
		/// </summary>
		private static Task<string> CloseWindow()
		{
			// Runs on a pool thread so it can watch for the window while the test thread is inside
			// MapRunner.Run. It reads the title and closes through Invoke, on the window's own
			// thread.
			return Task.Run(() =>
			{
				Form form = Window<Form>();
				return form == null ? null : (string)form.Invoke((Func<string>)(() => { string title = form.Text; form.Close(); return title; }));
			});
		}

		/// <summary>
		/// Hands a key to the window as a key press does.
		/// </summary>
		private static void Press(Form form, Keys key)
		{
			// Raise runs on the form's thread, where its controls can be touched.
			form.Invoke((Action)(() => Raise(form, "OnKeyDown", new KeyEventArgs(key))));
		}

		[Fact]
		public void VolumeSliceViewerShowsTheChosenSlice()
		{
			File.WriteAllBytes(F("v.vol"), Bytes(Samples(false), 2, false));
			File.WriteAllText(F("v.vif"), Vif(2, "no", 0));
			// Started before the run, so the window is found and closed while the run may still be
			// waiting on it.
			Task<string> title = CloseWindow();
			ModuleMap map = MapRunner.Load("<modulemap>" + Libs + "<modules>" + Mod("VolLoader", P("FileName", F("v.vol"))) +
				Mod("VolumeSliceViewer", P("Plane", "XZ", "Jaldefen.Fennonia.Visualization.Renderers.Plane"), "view") +
				"</modules><connections><conn modfrom='load' modto='view'/></connections></modulemap>");
			MapRunner.Run(map);
			Assert.Contains("1 / 2", title.Result);
			// XZ steps along the last axis: slice 0 is z = 0, drawn x across and y down, grey = value * 255 / 123.
			VolumeSliceViewer viewer = (VolumeSliceViewer)map.GetModule("view");
			Assert.Equal(4, viewer.bmp.Width);
			Assert.Equal(3, viewer.bmp.Height);
			Assert.Equal(0, viewer.bmp.GetPixel(0, 0).R);
			// Value 23 at (3, 2) is scaled by 255 over the volume's maximum of 123.
			Assert.Equal((int)(23 * 255.0 / 123), viewer.bmp.GetPixel(3, 2).R);
		}

		private ModuleMap SliceViewerMap(string plane)
		{
			File.WriteAllBytes(F("v.vol"), Bytes(Samples(false), 2, false));
			File.WriteAllText(F("v.vif"), Vif(2, "no", 0));
			return MapRunner.Load("<modulemap>" + Libs + "<modules>" + Mod("VolLoader", P("FileName", F("v.vol"))) +
				Mod("VolumeSliceViewer", P("Plane", plane, "Jaldefen.Fennonia.Visualization.Renderers.Plane"), "view") +
				"</modules><connections><conn modfrom='load' modto='view'/></connections></modulemap>");
		}

		[Fact]
		public void VolumeSliceViewerFallsBackToTheFirstSliceOfAShorterPlane()
		{
			// The first run opens the XY view, closed at once. Slice 3 is then asked for on XZ,
			// which has only two slices.
			ModuleMap map = SliceViewerMap("XY");
			Task<string> first = CloseWindow();
			MapRunner.Run(map);
			first.Wait();
			// The third of three XY slices, then XZ, which has two.
			VolumeSliceViewer viewer = (VolumeSliceViewer)map.GetModule("view");
			viewer.Index = 3;
			viewer.Plane = Plane.XZ;
			Task<string> title = CloseWindow();
			MapRunner.Run(map);
			Assert.Contains("1 / 2", title.Result);
		}

		[Fact]
		public void SliceWindowKeepsTheSliceInRangeWhenThePlaneChanges()
		{
			// On the window's thread, moves to slice 3 and then switches to XZ. The title must
			// show the slice kept within XZ's two.
			Task<string> title = Task.Run(() =>
			{
				Form form = Window<Form>();
				return (string)form.Invoke((Func<string>)(() =>
				{
					try
					{
						((TrackBar)Field(form, "trackBarSlice")).Value = 3;
						((ComboBox)Field(form, "comboBoxPlane")).SelectedIndex = (int)Plane.XZ;
						return form.Text;
					}
					finally
					{
						form.Close();
					}
				}));
			});
			MapRunner.Run(SliceViewerMap("XY"));
			Assert.Contains("2 / 2", title.Result);
		}

		[Fact]
		public void DicomViewerScalesAGridWithoutMinAndMaxTagsToItsValues()
		{
			// Raw samples in x-fastest order with no Min or Max tags, so the viewer has to find
			// 0..123 itself.
			File.WriteAllBytes(F("s.raw"), Bytes(Samples(true), 2, false));
			File.WriteAllText(F("s.vif"), Vif(2, "no", 0));
			Task<string> title = CloseWindow();
			MapRunner.Run("<modulemap>" + Libs + "<modules>" + Mod("BinaryReaderSingleAttribute", P("DataFilePath", F("s.raw")) + P("HeaderFilePath", F("s.vif"))) +
				"<mod name='view' type='DICOM_Viewer'/></modules><connections><conn modfrom='load' portfrom='OutputDataGrid' modto='view'/></connections></modulemap>");
			title.Wait();
			// Values 0..123 and no Min or Max tag; pixel (3, 1) of the first slice is x = 3, z = 1, value 103.
			Assert.Equal((int)(103 * 255.0 / 123), DICOM_Viewer.RegGridNDtoBitmap().GetPixel(3, 1).R);
		}

		[Fact]
		public void DicomViewerOpensTheFirstSlice()
		{
			Directory.CreateDirectory(F("dicom"));
			for (int i = 0; i < 3; i++)
				WriteDicom(F("dicom/" + i + ".dcm"), "1.2.840.10008.1.2.1", i);
			Task<string> title = CloseWindow();
			MapRunner.Run("<modulemap>" + Libs + "<modules>" + Mod("DICOM_Loader", P("Path", F("dicom"))) + "<mod name='view' type='DICOM_Viewer'/>" +
				"</modules><connections><conn modfrom='load' modto='view'/></connections></modulemap>");
			Assert.Equal("1 / 3", title.Result);
			System.Drawing.Bitmap bmp = DICOM_Viewer.RegGridNDtoBitmap();
			Assert.Equal(4, bmp.Width);
			// Across the three slices the maximum is 223; slice 0 holds 23 at (3, 2).
			Assert.Equal((int)(23 * 255.0 / 223), bmp.GetPixel(3, 2).R);
		}

		[Fact]
		public void DicomViewerInvertsOnIAndStepsOnTheArrows()
		{
			Directory.CreateDirectory(F("dicom"));
			for (int i = 0; i < 3; i++)
				WriteDicom(F("dicom/" + i + ".dcm"), "1.2.840.10008.1.2.1", i);
			MapRunner.Run("<modulemap>" + Libs + "<modules>" + Mod("DICOM_Loader", P("Path", F("dicom"))) + "<mod name='view' type='DICOM_Viewer'/>" +
				"</modules><connections><conn modfrom='load' modto='view'/></connections></modulemap>");
			Form form = Window<Form>();
			Press(form, Keys.I);
			Press(form, Keys.Right);
			string title = form.Text;
			int grey = DICOM_Viewer.RegGridNDtoBitmap().GetPixel(3, 2).R;
			// Back to the first slice, not inverted, as the other viewer test expects.
			Press(form, Keys.Left);
			Press(form, Keys.I);
			string back = form.Text;
			form.Invoke((Action)form.Close);
			Assert.Equal("2 / 3", title);
			Assert.Equal(255 - (int)(123 * 255.0 / 223), grey);
			Assert.Equal("1 / 3", back);
		}

		[Fact]
		public void CurveSettingsResizeThePanelToMaxXAndMaxY()
		{
			// The points are written as the XML the XmlLoader reads.
			string data = SaveXml(UniformDataArray.FromList(new List<Point2D> { new Point2D(0, 0), new Point2D(1, 2) }));
			RunMap(Mod("XmlLoader", P("FileName", data)) + "<mod name='curve' type='CurveRenderer'/>", "Output", "<conn modfrom='load' modto='curve' portto='Input'/>");
			CurveRendererPanel panel = Window<CurveRendererPanel>();
			// BeginInvoke, so this thread does not wait for the menu click, which opens the
			// settings window.
			panel.BeginInvoke((Action)(() => panel.Menu.MenuItems[1].PerformClick()));
			CurveRendererSettings settings = Window<CurveRendererSettings>();
			settings.Invoke((Action)(() =>
			{
				object style = settings.Controls.OfType<PropertyGrid>().Single().SelectedObject;
				// MaxX and MaxY are set on the object the settings' property grid shows. Its only
				// button then applies them, and the panel's client area must become 500 × 300.
				System.ComponentModel.TypeDescriptor.GetProperties(style)["MaxX"].SetValue(style, 500);
				System.ComponentModel.TypeDescriptor.GetProperties(style)["MaxY"].SetValue(style, 300);
				settings.Controls.OfType<Button>().Single().PerformClick();
			}));
			System.Drawing.Size size = (System.Drawing.Size)panel.Invoke((Func<System.Drawing.Size>)(() => panel.ClientSize));
			panel.Invoke((Action)panel.Close);
			Assert.Equal(new System.Drawing.Size(500, 300), size);
		}

		[Fact]
		public void CurveRendererDrawsAConstantFunction()
		{
			// All y values are 1, so the value range has zero height. The test passes if Refresh
			// completes.
			string data = SaveXml(UniformDataArray.FromList(new List<Point2D> { new Point2D(0, 1), new Point2D(1, 1), new Point2D(2, 1) }));
			RunMap(Mod("XmlLoader", P("FileName", data)) + "<mod name='curve' type='CurveRenderer'/>", "Output", "<conn modfrom='load' modto='curve' portto='Input'/>");
			CurveRendererPanel panel = Window<CurveRendererPanel>();
			Assert.NotNull(panel);
			try
			{
				panel.Invoke((Action)panel.Refresh);
			}
			finally
			{
				panel.Invoke((Action)panel.Close);
			}
		}

		/// <summary>
		/// Writes 24 int32 values 4 × (x + 10 y + 100 z) in x-fastest order, read as cells over
		/// 0..3, 0..2, 0..1. The wrapper exports into data/volume_renderer under the base
		/// directory. more and links add further modules and connections.
		/// </summary>
		private static string RendererMap(string file, string wrapperProperties, string more = "", string links = "")
		{
			using (BinaryWriter w = new BinaryWriter(File.Create(file)))
				foreach (int v in Samples(true))
					w.Write(v * 4);
			return "<modulemap>" + Libs + "<modules>" + Mod("BinaryReaderMultiAttributes", P("DataFilePath", file) + P("DataDesc", "d,int32[1]") +
				P("NumberOfSamples", "4;3;2") + P("MaximalValues", "3;2;1") + P("PointOrCells", "cell", Consts + "+PointsOrCells")) +
				Mod("VolumeRendererWrapper", P("Directory", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "volume_renderer") + "/") + wrapperProperties, "vr") +
				more + "</modules><connections><conn modfrom='load' modto='vr' portto='Input3DGrid'/>" + links + "</connections></modulemap>";
		}

		[Fact]
		public void VolumeRendererWrapperExportsTheCellsAndStartsTheRenderer()
		{
			// A unique target name, since the export folder is shared and the files are deleted
			// afterwards.
			string target = "t" + Guid.NewGuid().ToString("N");
			string directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "volume_renderer");
			MapRunner.Run(RendererMap(F("d.raw"), P("TargetFile", target)));
			string[] dat = File.ReadAllLines(Path.Combine(directory, target + ".dat"));
			Assert.Contains("ObjectFileName: " + target + ".raw", dat);
			Assert.Contains("Format:         USHORT", dat);
			// The slice thickness is the cell size along each axis: 0.75, 2/3 and 0.5.
			Assert.Contains("SliceThickness: 0.75 0.666666666666667 0.5", dat);
			// z fastest: cell (1, 2, 0) is the 1 * 6 + 2 * 2 + 0 = 10th value, 4 * (1 + 20).
			byte[] raw = File.ReadAllBytes(Path.Combine(directory, target + ".raw"));
			// 24 values as 2-byte USHORT make 48 bytes. Value 10 starts at byte 20.
			Assert.Equal(48, raw.Length);
			Assert.Equal(84, BitConverter.ToUInt16(raw, 20));
			foreach (string ext in new[] { ".dat", ".raw" })
				File.Delete(Path.Combine(directory, target + ext));
		}

		[Fact]
		public void ColouredExportRescalesToBytesAndWritesThePaletteTable()
		{
			string target = "t" + Guid.NewGuid().ToString("N");
			string directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "volume_renderer");
			// The palette module is wired both ways, fed from the wrapper's PaletteInput and
			// feeding its PaletteOutput.
			MapRunner.Run(RendererMap(F("d.raw"), P("TargetFile", target) + P("Colored", "true", "System.Boolean"), "<mod name='pal' type='PaletteRainbow'/>",
				"<conn modfrom='vr' portfrom='PaletteInput' modto='pal'/><conn modfrom='pal' modto='vr' portto='PaletteOutput'/>"));
			Assert.Contains("Format:         BYTE", File.ReadAllLines(Path.Combine(directory, target + ".dat")));
			// The values 0..492 exceed a byte and are stretched onto 0..255.
			byte[] raw = File.ReadAllBytes(Path.Combine(directory, target + ".raw"));
			// Cell (0, 0, 0) is 0 and the last cell is 4 × 123 = 492, so they map to 0 and 255. 84
			// becomes 255 × 84 / 492 = 43.5, truncated to 43.
			Assert.Equal(0, raw[0]);
			Assert.Equal(255, raw[23]);
			Assert.Equal((int)(255.0 * 84 / 492), raw[10]);
			string[] table = File.ReadAllLines(Path.Combine(directory, target + ".table"));
			// One line per byte value, each of four numbers.
			Assert.Equal(256, table.Length);
			Assert.Equal(4, table[128].Split(' ').Length);
			foreach (string ext in new[] { ".dat", ".raw", ".table" })
				File.Delete(Path.Combine(directory, target + ext));
		}

		#endregion
	}
}
