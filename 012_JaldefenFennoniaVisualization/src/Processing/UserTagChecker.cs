using System;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Strings;
using Jaldefen.Fennonia.Visualization;


namespace Jaldefen.Fennonia.Visualization.Processing
{
	/// <summary>
	/// Prints the user tags of the input dataset to the console. For use in Framework's tests.
	/// </summary>
	[PortInfo("Input dataset", "DataSet instance to be checked. Only Visualisation.DataSet instances have user tags.")]
	internal class UserTagChecker : Module
	{
		public UserTagChecker()
		{
			AddInPort("Input dataset", typeof(DataSet));
		}
		
		public override void Execute()
		{
			DataSet contextBasedData = (DataSet)(GetInput("Input dataset"));
			
			// Tags are printed in the dictionary's enumeration order. A null input or a null tag
			// value throws here.
			foreach (string s in contextBasedData.UserTags.Keys)
			{
				Console.WriteLine(s + ": " + contextBasedData.UserTags[s].ToString());
			}
		}
	}
}
