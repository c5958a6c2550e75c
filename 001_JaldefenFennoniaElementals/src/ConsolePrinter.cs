using System;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Elementals
{
	/// <summary>
	/// This module prints its data input to the debug console.
	/// </summary>
	[PortInfo("input","Data to be printed.")]
	public class ConsolePrinter : Module 
	{
		public ConsolePrinter():base()
		{
			AddInPort("input",typeof(IDataObject));
		}

		/// <summary>
		/// The printed text is whatever the data object's ToString returns.
		/// </summary>
		public override void Execute()
		{
			Console.WriteLine(Name+": \r\n"+this.GetInput("input").ToString());
		}
	}
}
