// Stand-in for the WordConverter of Jaldefen.Fennonia.OfficeWrapper.dll, which had Microsoft Word
// open an HTML page and save it as DOC or RTF. Word can't be had here. MMDocCore loads this class by
// reflection and calls Convert(source, target, format): "doc" saves the page as it is (Word opens an
// HTML page saved as .doc), "rtf" writes the page's text as plain RTF paragraphs.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Jaldefen.Fennonia.OfficeWrapper
{
	/// <summary>
	/// Converts an HTML file into a Word document.
	/// </summary>
	public class WordConverter
	{
		/// <summary>
		/// Converts the HTML file source into target in the format "doc" or "rtf".
		/// </summary>
		public void Convert(string source, string target, string format)
		{
			if (format == "doc")
				File.Copy(source, target, true);
			else
				File.WriteAllText(target, ToRtf(File.ReadAllText(source)), Encoding.ASCII);
		}

		private static string ToRtf(string html)
		{
			html = Regex.Replace(html, "<(script|style|head)[^>]*>.*?</\\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			html = Regex.Replace(html, "<(br|/p|/div|/h\\d|/li|/tr|/dt|/dd)[^>]*>", "\n", RegexOptions.IgnoreCase);
			string text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", ""));
			StringBuilder rtf = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}}\\f0\\fs20\n");
			foreach (string line in text.Split('\n'))
			{
				string l = Regex.Replace(line, "\\s+", " ").Trim();
				if (l.Length == 0)
					continue;
				foreach (char c in l)
				{
					if (c == '\\' || c == '{' || c == '}')
						rtf.Append('\\').Append(c);
					else if (c > 127)
						rtf.Append("\\u" + (int)(short)c + "?");
					else
						rtf.Append(c);
				}
				rtf.Append("\\par\n");
			}
			return rtf.Append("}").ToString();
		}
	}
}
