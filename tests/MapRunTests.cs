using System;
using System.IO;
using Jaldefen.Fennonia.Core;
using Xunit;

namespace Jaldefen.Fennonia.Tests
{
	public class MapRunTests
	{
		[Fact]
		public void StringMapRuns()
		{
			string output = MapRunner.Run(@"<modulemap runs='1'>
  <libraries><lib>Strings.dll</lib><lib>Elementals.dll</lib></libraries>
  <modules>
    <mod name='src' type='Jaldefen.Fennonia.Strings.StringSource'><config><Properties><Value type='System.String'>Hello world</Value></Properties></config></mod>
    <mod name='re' type='RegExReplacer'><config><Properties><MatchPattern type='System.String'>world</MatchPattern><ReplacePattern type='System.String'>map</ReplacePattern></Properties></config></mod>
    <mod name='print' type='ConsolePrinter'/>
  </modules>
  <connections>
    <conn modfrom='src' modto='re'/><conn modfrom='re' modto='print'/>
  </connections>
</modulemap>");
			Assert.Contains("Hello map", output);
		}
	}
}
