using System;

namespace Jaldefen.Fennonia.MMDocCore {
	
	/// <summary>
	/// Used by logging of this library.
	/// </summary>
	internal class Report 
	{
		/// <summary>
		/// Characters of spaces used for intentation text definition.
		/// </summary>
		public const int INDENT = 2;
		
		/// <summary>
		/// Adds text 's' to standard output.
		/// </summary>
		/// <param name="s">Text to be added.</param>
		public static void Add(string s)
		{
			Console.WriteLine(s);
		}

		public static void Add(string s, int indent)
		{
			// Writes indent spaces before the text, e.g. 2 for INDENT.
			for (int i = 0; i < indent; i++) Console.Write(" ");
			Add(s);
		}

		public static void AddIf(bool condition, string s, int indent)
		{
			if (condition) Add(s, indent);
		}
	}
}
