/*
 * Runs small maps through MapRunner.Run, each wiring Numerics sources and operations into
 * ConsolePrinter modules, and checks the captured console text for the expected values.
 */
using System;
using Jaldefen.Fennonia.Core;
using Xunit;
using static Jaldefen.Fennonia.Tests.MapRunner;

namespace Jaldefen.Fennonia.Tests
{
	public class NumericsTests
	{
		/// <summary>
		/// Library list shared by every map below; the Numerics modules and ConsolePrinter are
		/// loaded from these two assemblies.
		/// </summary>
		private const string Libs = "<libraries><lib>Numerics.dll</lib><lib>Elementals.dll</lib></libraries>";

		[Fact]
		public void ScalarOperationsChosenByName()
		{
			// Two chains: -3 times 5 is -15, and its absolute value 15 goes to p1; -3 plus 5 is 2,
			// turned to an integer, then A*2+B with A=2 and B=1 gives 5 for p2.
			string output = MapRunner.Run("<modulemap>" + Libs + "<modules>" + Scalar("a", -3) + Scalar("b", 5) +
				"<mod name='mul' type='ScalarBinaryOp'><config><Properties><Operation type='System.String'>op_Multiply</Operation></Properties></config></mod>" +
				"<mod name='abs' type='ScalarAbsoluteValue'/><mod name='sum' type='Summation'/><mod name='toInt' type='Scalar2IntegerConvertor'/>" +
				"<mod name='lin' type='LinearTransform'><config><Properties><A type='System.Double'>2</A><B type='System.Double'>1</B></Properties></config></mod>" +
				"<mod name='p1' type='ConsolePrinter'/><mod name='p2' type='ConsolePrinter'/></modules><connections>" +
				"<conn modfrom='a' modto='mul' portto='Arg1'/><conn modfrom='b' modto='mul' portto='Arg2'/><conn modfrom='mul' modto='abs'/><conn modfrom='abs' modto='p1'/>" +
				"<conn modfrom='a' modto='sum' portto='a'/><conn modfrom='b' modto='sum' portto='b'/><conn modfrom='sum' modto='toInt'/>" +
				"<conn modfrom='toInt' modto='lin'/><conn modfrom='lin' modto='p2'/></connections></modulemap>");
			// The printer writes its module name on one line and the value on the next, so the
			// assertion ties each value to its printer.
			Assert.Contains("p1: \r\nScalar: 15", output);
			Assert.Contains("p2: \r\nScalar: 5", output);
		}

		[Fact]
		public void VectorsComposedScaledAndMeasured()
		{
			// Composing 3 and 4 gives a vector whose norm is 5; the vector 1 2 scaled by a=3 gives
			// [3; 6].
			string output = MapRunner.Run("<modulemap>" + Libs + "<modules>" + Scalar("a", 3) + Scalar("b", 4) +
				"<mod name='comp' type='VectorComposer'/><mod name='norm' type='VectorNorm'/>" +
				"<mod name='v' type='VectorSource'><config type='Vector2D'>1 2</config></mod><mod name='mul' type='VectMultScalar'/>" +
				"<mod name='p1' type='ConsolePrinter'/><mod name='p2' type='ConsolePrinter'/></modules><connections>" +
				"<conn modfrom='a' modto='comp' portto='V1'/><conn modfrom='b' modto='comp' portto='V2'/><conn modfrom='comp' modto='norm'/><conn modfrom='norm' modto='p1'/>" +
				"<conn modfrom='v' modto='mul' portto='vector'/><conn modfrom='a' modto='mul' portto='scalar'/><conn modfrom='mul' modto='p2'/></connections></modulemap>");
			Assert.Contains("Scalar: 5", output);
			Assert.Contains("p2: \r\nVector2D: [3; 6]", output);
		}

		[Fact]
		public void ZeroToARealComplexPowerIsZero()
		{
			// The zero source sets no property, and the other source sets only its real part to 2.
			string output = MapRunner.Run("<modulemap>" + Libs + "<modules><mod name='zero' type='ComplexSource'/>" +
				Mod("two", "ComplexSource", "<Real type='System.Double'>2</Real>") + Mod("pow", "ComplexBinaryOp", "<Operation type='System.String'>Power</Operation>") +
				"<mod name='print' type='ConsolePrinter'/></modules><connections>" +
				"<conn modfrom='zero' modto='pow' portto='Arg1'/><conn modfrom='two' modto='pow' portto='Arg2'/><conn modfrom='pow' modto='print'/></connections></modulemap>");
			Assert.Contains("0+i0", output);
		}
	}
}
