/*
 * Reads one data object from the Input port and prints to the console, prefixed with the module
 * name, whether its CheckConsistence call reported the data as consistent or inconsistent.
 */
using System;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Elementals
{
	[PortInfo("Input","checking data")]
	public class DataChecker : Module
	{
		public DataChecker():base()
		{
			AddInPort("Input",typeof(IDataObject));
		}

		public override void Execute()
		{
			IDataObject dataObject = (IDataObject)GetInput("Input");
			if(dataObject.CheckConsistence())
			{
				Console.WriteLine(this.Name+": Data are consistent. Possible warnigs are written above.");
			}
			else
			{
				Console.WriteLine(this.Name+": Data are inconsistent. Reason and possible warnigs are written above.");
			}
			
		}
	}
}
