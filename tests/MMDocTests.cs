using System;
using System.IO;
using System.Text;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.MMDocCore;
using Xunit;
using static Jaldefen.Fennonia.Tests.MapRunner;

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>
	/// The mht job changes the current folder for a moment, so these tests run apart from the others.
	/// </summary>
	[CollectionDefinition("MMDoc", DisableParallelization = true)]
	public class MMDocCollection { }

	/// <summary>
	/// MMDocCore: documentation of the project's module libraries, as the GUI's Build runs it.
	/// </summary>
	[Collection("MMDoc")]
	public class MMDocTests
	{
		private static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;

		/// <summary>
		/// Builds the documentation of the libraries into a new folder and returns that folder.
		/// </summary>
		private static string Build(OutTypes type, string outputName, params string[] libraries)
		{
			string dest = TempFile("");
			Directory.CreateDirectory(dest);
			Options o = new Options();
			o.DestinationFolder = dest;
			o.OutputName = outputName;
			o.DocumentationType = type;
			foreach (string lib in libraries)
				o.AddLibrary(Path.Combine(BinDir, lib));
			// hhc.exe and the OfficeWrapper are looked up in the current folder, the program folder.
			string cwd = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(BinDir);
			try { new LibrariesDoc(o).Build(); }
			finally { Directory.SetCurrentDirectory(cwd); }
			return dest;
		}

		[Theory]
		[InlineData(OutTypes.html, "strdoc/Jaldefen.Fennonia.Strings.StringSource.html", "Output FennoniaString.")]
		[InlineData(OutTypes.hhc, "strdoc/toc.hhc", "Jaldefen.Fennonia.Strings.StringSource-dialog.html")]
		[InlineData(OutTypes.chm, "strdoc.chm", "ITSF")]
		[InlineData(OutTypes.xml, "index.xml", "<port name=\"String\" type=\"out\">Output FennoniaString.</port>")]
		[InlineData(OutTypes.lhtml, "strdoc/linear-strdoc.html", "Output FennoniaString.")]
		[InlineData(OutTypes.mht, "strdoc/linear-strdoc.mht", "Content-Type: text/css")]
		[InlineData(OutTypes.doc, "strdoc/linear-strdoc.doc", "Output FennoniaString.")]
		[InlineData(OutTypes.rtf, "strdoc/linear-strdoc.rtf", "Output FennoniaString.\\par")]
		public void DocumentsStringsLibrary(OutTypes type, string file, string expected)
		{
			string dest = Build(type, "strdoc", "Strings.dll");
			Assert.Contains(expected, File.ReadAllText(Path.Combine(dest, file), Encoding.ASCII));
		}

		[Fact]
		public void ModulesDataObjectsAndPortsOfALibrary()
		{
			XmlDocument xml = new XmlDocument();
			xml.Load(Path.Combine(Build(OutTypes.xml, "library-doc", "Strings.dll"), "index.xml"));
			XmlElement lib = (XmlElement)xml.SelectSingleNode("/root/library[@name='Strings']");

			// Every subclass of Module is a module, internal ones too; IDataObject types are data objects.
			Assert.Equal(4, lib.SelectNodes("modules/module").Count);
			Assert.NotNull(lib.SelectSingleNode("modules/module[@name='Jaldefen.Fennonia.Strings.DirectoryLister']"));
			Assert.Equal("Jaldefen.Fennonia.Strings.FennoniaString", ((XmlElement)lib.SelectSingleNode("structures/dataobject")).GetAttribute("name"));
			Assert.Equal(1, lib.SelectNodes("structures/dataobject").Count);

			// Ports come from an instance, their descriptions from PortInfo; a port without one is listed empty.
			XmlElement composer = (XmlElement)lib.SelectSingleNode("modules/module[@shortname='FileNameComposer']");
			Assert.Equal(3, composer.SelectNodes("ports/port[@type='in']").Count);
			Assert.Equal("An FennoniaString port that exposes the composed filename", composer.SelectSingleNode("ports/port[@name='Filename'][@type='out']").InnerText);
			Assert.Equal("", lib.SelectSingleNode("modules/module[@shortname='DirectoryLister']/ports/port[@name='FileNumber']").InnerText);
			// Settings are the properties with a Description.
			Assert.NotNull(lib.SelectSingleNode("modules/module[@shortname='StringSource']/guiproperties/property[@name='Value']"));
		}

		[Fact]
		public void IndexListsAllLibraries()
		{
			string index = File.ReadAllText(Path.Combine(Build(OutTypes.html, "library-doc", "Strings.dll", "Elementals.dll"), "library-doc", "index.html"));
			Assert.Contains("href=\"index-Strings.html\"", index);
			Assert.Contains("href=\"index-Elementals.html\"", index);
		}

		[Fact]
		public void SummaryMatchesItsOwnTypeAndItsImagesAreCopied()
		{
			// A copy of Strings whose comments hold a type named like StringSource, before it, and an image.
			string dir = TempFile("");
			string res = Path.Combine(dir, "res");
			Directory.CreateDirectory(res);
			File.Copy(Path.Combine(BinDir, "Strings.dll"), Path.Combine(dir, "Strings.dll"));
			File.WriteAllBytes(Path.Combine(res, "pic.png"), new byte[] { 1, 2, 3 });
			File.WriteAllText(Path.Combine(dir, "Strings.xml"), "<doc><members>"
				+ "<member name=\"T:Jaldefen.Fennonia.Strings.StringSourceSetup\"><summary>Other type.</summary></member>"
				+ "<member name=\"T:Jaldefen.Fennonia.Strings.StringSource\"><summary>Own summary <img src=\"pic.png\"/></summary></member>"
				+ "</members></doc>");

			string dest = Path.Combine(dir, "out");
			Directory.CreateDirectory(dest);
			Options o = new Options();
			o.DestinationFolder = dest;
			o.ResourceFolder = res;
			o.AddLibrary(Path.Combine(dir, "Strings.dll"));
			new LibrariesDoc(o).Build();

			string page = File.ReadAllText(Path.Combine(dest, "library-doc", "Jaldefen.Fennonia.Strings.StringSource.html"));
			Assert.Contains("Own summary", page);
			Assert.DoesNotContain("Other type.", page);
			Assert.True(File.Exists(Path.Combine(dest, "library-doc", "pic.png")));
		}

		[Fact]
		public void OptionsRoundTripThroughProjectFile()
		{
			string dir = TempFile("");
			Directory.CreateDirectory(dir);
			Options o = new Options();
			o.AddLibrary("/libs/A.dll");
			o.AddLibrary("B");
			o.DocumentationType = OutTypes.rtf;
			o.OutputName = "mydoc";
			o.DestinationFolder = dir;
			o.IncludeProtected = false;
			o.Title = "My title";
			o.ShowWarnings = true;
			string file = Path.Combine(dir, "p.mmdoc");
			o.Write(file);

			Options r = Options.Read(file);
			Assert.Equal(new object[] { "/libs/A.dll", "B" }, r.Libraries.ToArray());
			Assert.Equal(OutTypes.rtf, r.DocumentationType);
			Assert.Equal("mydoc", r.OutputName);
			Assert.Equal(dir, r.DestinationFolder);
			Assert.False(r.IncludeProtected);
			Assert.Equal("My title", r.Title);
			Assert.True(r.ShowWarnings);

			// A project naming a resource folder that is gone can't be loaded.
			File.WriteAllText(file, File.ReadAllText(file).Replace("<ResourceFolder />", "<ResourceFolder>" + Path.Combine(dir, "gone") + "</ResourceFolder>"));
			Assert.Contains("Cannot load project file", Assert.Throws<Exception>(() => Options.Read(file)).Message);
		}

		[Fact]
		public void RefusesBadLibraryLists()
		{
			Options o = new Options();
			Assert.Equal("No library is loaded.", Assert.Throws<Exception>(() => new LibrariesDoc(o)).Message);

			o.AddLibrary("X.dll");
			Assert.Throws<Exception>(() => o.AddLibrary("X.dll"));

			// A library without its XML documentation file beside it is refused.
			string dir = TempFile("");
			Directory.CreateDirectory(dir);
			File.Copy(Path.Combine(BinDir, "Strings.dll"), Path.Combine(dir, "Strings.dll"));
			Options p = new Options();
			p.AddLibrary(Path.Combine(dir, "Strings.dll"));
			Assert.Contains("Strings.xml", Assert.Throws<FennoniaException>(() => new LibrariesDoc(p)).Message);
		}
	}
}
