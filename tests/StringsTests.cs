/*
 * Builds small module maps as XML strings, runs each one and checks the text that ConsolePrinter
 * modules write for three string modules: a regular-expression replacer, a file name composer and
 * a directory lister. Each test wires ScalarSource-style sources made by Str or Int into the
 * module under test and prints one or more of its output ports.
 */
using System;
using System.IO;
using Jaldefen.Fennonia.Core;
using Xunit;
using static Jaldefen.Fennonia.Tests.MapRunner;

namespace Jaldefen.Fennonia.Tests
{
	public class StringsTests
	{
		/// <summary>
		/// The libraries every map in this class loads.
		/// </summary>
		private const string Libs = "<libraries><lib>Numerics.dll</lib><lib>Strings.dll</lib><lib>Elementals.dll</lib></libraries>";

		[Fact]
		public void RegExReplacerReplacesTheSourceString()
		{
			// "w(or)ld" matches "world" with group 1 = "or", and "m$1e" turns that into "m" + "or"
			// + "e" = "more", so "Hello world" becomes "Hello more".
			string output = MapRunner.Run("<modulemap runs='1'>" + Libs + "<modules>" + Str("src", "Hello world") +
				"<mod name='re' type='RegExReplacer'><config><Properties><MatchPattern type='System.String'>w(or)ld</MatchPattern><ReplacePattern type='System.String'>m$1e</ReplacePattern></Properties></config></mod>" +
				"<mod name='print' type='ConsolePrinter'/></modules>" +
				"<connections><conn modfrom='src' modto='re'/><conn modfrom='re' modto='print'/></connections></modulemap>");
			Assert.Contains("FennoniaString: Hello more", output);
		}

		[Fact]
		public void FileNameComposerPadsTheNumber()
		{
			// Prefix "frame", number 7 and suffix ".png" arrive on named ports; AddLeadingZeros
			// with NumberLength 3 pads 7 to "007", giving "frame007.png".
			string map = "<modulemap>" + Libs + "<modules>" + Str("pre", "frame") + Int("n", 7) + Str("suf", ".png") +
				"<mod name='fn' type='FileNameComposer'><config><Properties><AddLeadingZeros type='System.Boolean'>true</AddLeadingZeros><NumberLength type='System.Int32'>3</NumberLength></Properties></config></mod>" +
				"<mod name='print' type='ConsolePrinter'/></modules><connections><conn modfrom='pre' modto='fn' portto='Prefix'/>" +
				"<conn modfrom='n' modto='fn' portto='Number'/><conn modfrom='suf' modto='fn' portto='Suffix'/><conn modfrom='fn' modto='print'/></connections></modulemap>";
			Assert.Contains("FennoniaString: frame007.png", MapRunner.Run(map));
		}

		[Fact]
		public void DirectoryListerPicksFilesInNaturalOrder()
		{
			// The temporary path is used as a directory, created on the next line.
			string dir = TempFile("");
			Directory.CreateDirectory(dir);
			// Natural order gives img1, IMG2, img10. A case-sensitive ordinal sort would put IMG2
			// first, and a case-insensitive ordinal sort would put img10 second. So only IMG2 at
			// index 1 proves that case is ignored and digits are compared as numbers.
			foreach (string name in new string[] { "img10.png", "IMG2.png", "img1.png" })
				File.WriteAllText(Path.Combine(dir, name), "");
			string output = MapRunner.Run("<modulemap>" + Libs + "<modules>" + Int("n", 1) +
				"<mod name='dir' type='DirectoryLister'><config><Properties><DirName type='System.String'>" + dir + "</DirName></Properties></config></mod>" +
				"<mod name='name' type='ConsolePrinter'/><mod name='path' type='ConsolePrinter'/></modules><connections><conn modfrom='n' modto='dir'/>" +
				"<conn modfrom='dir' portfrom='FileName' modto='name'/><conn modfrom='dir' portfrom='FileNameWithPath' modto='path'/></connections></modulemap>");
			// The new line right after the bare name pins this to the FileName printer, not the
			// path printer.
			Assert.Contains("FennoniaString: IMG2.png" + Environment.NewLine, output);
			Assert.Contains("FennoniaString: " + Path.Combine(dir, "IMG2.png"), output);
		}
	}
}
