using System;
using System.IO;
using Jaldefen.Fennonia.Core;
using Xunit;
using static Jaldefen.Fennonia.Tests.MapRunner;

namespace Jaldefen.Fennonia.Tests
{
	public class ElementalsTests
	{
		private const string Libs = "<libraries><lib>Numerics.dll</lib><lib>Strings.dll</lib><lib>Elementals.dll</lib></libraries>";

		[Fact]
		public void XmlSaverFileIsReadBackByXmlLoader()
		{
			string file = TempFile(".xml");
			ModuleMap map = MapRunner.Load("<modulemap>" + Libs + "<modules>" + Str("s", "kept text") +
				"<mod name='save' type='XmlSaver'><config>" + file + "</config></mod><mod name='check' type='DataChecker'/></modules>" +
				"<connections><conn modfrom='s' modto='save'/><conn modfrom='save' modto='check'/></connections></modulemap>");
			MapRunner.Run(map);
			Assert.Contains("<lib>Strings.dll</lib>", File.ReadAllText(file));
			// A new file name is written on the next run, though the data are the same.
			string second = TempFile(".xml");
			((Jaldefen.Fennonia.Elementals.XmlSaver)map.GetModule("save")).FileName = second;
			MapRunner.Run(map);
			Assert.True(File.Exists(second));
			string output = MapRunner.Run("<modulemap>" + Libs + "<modules>" +
				"<mod name='load' type='XmlLoader'><config><Properties><FileName type='System.String'>" + file + "</FileName></Properties></config></mod>" +
				"<mod name='print' type='ConsolePrinter'/></modules><connections><conn modfrom='load' modto='print'/></connections></modulemap>");
			Assert.Contains("FennoniaString: kept text", output);
		}

		[Fact]
		public void MultiPortEvaluatorPassesTheChosenInput()
		{
			string output = MapRunner.Run("<modulemap>" + Libs + "<modules>" + Str("a", "first") + Str("b", "second") +
				"<mod name='mpe' type='MultiPortEvaluator'><config><Properties><PutThroughPortId type='System.Int32'>1</PutThroughPortId></Properties></config></mod>" +
				"<mod name='print' type='ConsolePrinter'/></modules><connections><conn modfrom='a' modto='mpe' portto='Input1'/>" +
				"<conn modfrom='b' modto='mpe' portto='Input2'/><conn modfrom='mpe' modto='print'/></connections></modulemap>");
			Assert.Contains("second", output);
			Assert.DoesNotContain("first", output);
		}

		[Fact]
		public void GenericJunctionSwitchesAndReconnects()
		{
			string xml = "<modulemap>" + Libs + "<modules>" + Str("a", "zero") + Str("b", "one") +
				"<mod name='j' type='GenericJunction'><config><Properties><Control type='System.Int32'>1</Control></Properties></config></mod>" +
				"<mod name='low' type='DummyLevelDescreaser'/><mod name='print' type='ConsolePrinter'/></modules>" +
				"<connections><conn modfrom='a' modto='j' portto='Input 0'/><conn modfrom='b' modto='j' portto='Input 1'/>" +
				"<conn modfrom='j' modto='low'/><conn modfrom='low' modto='print'/></connections></modulemap>";
			ModuleMap map = MapRunner.Load(xml);
			string output = MapRunner.Run(map);
			Assert.Contains("one", output);
			Assert.DoesNotContain("zero", output);

			// Once both inputs are disconnected the junction drops its output, and makes it anew on the next connection.
			Module j = map.GetModule("j");
			map.RemoveConnection(j.GetInPort("Input 0").Link, j.GetInPort("Input 0"));
			map.RemoveConnection(j.GetInPort("Input 1").Link, j.GetInPort("Input 1"));
			Assert.False(j.ContainsOutPort("Output"));
			map.AddConnection(map.GetModule("a").GetOutPort("String"), j.GetInPort("Input 0"));
			Assert.True(j.ContainsOutPort("Output"));
		}

		[Fact]
		public void GenericJunctionIsSwitchedByItsControlPort()
		{
			string output = MapRunner.Run("<modulemap runs='2'>" + Libs + "<modules><mod name='ctl' type='Counter'/>" + Str("a", "zero") + Str("b", "one") +
				"<mod name='j' type='GenericJunction'/><mod name='print' type='ConsolePrinter'/></modules><connections>" + Conn("ctl", "Value", "j", "Control") +
				Conn("a", "String", "j", "Input 0") + Conn("b", "String", "j", "Input 1") + Conn("j", "Output", "print", "input") + "</connections></modulemap>");
			Assert.Matches("(?s)FennoniaString: zero.*FennoniaString: one", output);
		}
	}
}
