// Stand-in for the COM interop of "Microsoft CDO for Windows 2000" (cdosys) and ADO (ADODB), which
// LibrariesDoc.MakeMht uses to turn the linear HTML page into one MHT file. Windows COM can't be had
// here, so this writes the MHTML (multipart/related, RFC 2557) itself: the page and every local
// image, stylesheet and icon it names. Only the members LibrariesDoc calls are here.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace CDO
{
	/// <summary>
	/// Flags of CreateMHTMLBody; only the value 0 (include all) is used.
	/// </summary>
	public enum CdoMHTMLFlags
	{
		cdoSuppressNone = 0
	}

	/// <summary>
	/// A message whose body is built from a web page.
	/// </summary>
	public class MessageClass
	{
		private string mht = String.Empty;

		/// <summary>
		/// Accepted and ignored: the MHT is always written as MIME.
		/// </summary>
		public bool MimeFormatted
		{
			set { }
		}

		/// <summary>
		/// Reads the page at url (a file: URL) and the local files it links into one MHTML message.
		/// </summary>
		public void CreateMHTMLBody(string url, CdoMHTMLFlags flags, string userName, string password)
		{
			string page = Path.GetFullPath(LocalFile(url, Directory.GetCurrentDirectory()));
			string dir = Path.GetDirectoryName(page);
			string html = File.ReadAllText(page);
			string boundary = "----=_NextPart_" + Guid.NewGuid().ToString("N");
			Uri baseUri = new Uri(page);

			StringBuilder sb = new StringBuilder();
			sb.Append("MIME-Version: 1.0\r\n");
			sb.Append("Content-Type: multipart/related; type=\"text/html\"; boundary=\"" + boundary + "\"\r\n\r\n");
			sb.Append("This is a multi-part message in MIME format.\r\n\r\n");
			sb.Append("--" + boundary + "\r\n");
			sb.Append("Content-Type: text/html; charset=\"utf-8\"\r\n");
			sb.Append("Content-Transfer-Encoding: base64\r\n");
			sb.Append("Content-Location: " + baseUri.AbsoluteUri + "\r\n\r\n");
			sb.Append(Base64(Encoding.UTF8.GetBytes(html)));

			Hashtable done = new Hashtable();
			foreach (Match m in Regex.Matches(html, "(?:src|href)\\s*=\\s*\"([^\"]+)\"", RegexOptions.IgnoreCase))
			{
				string link = m.Groups[1].Value;
				string file = LocalFile(link, dir);
				if (file == null || done.ContainsKey(link) || !File.Exists(file))
					continue;
				done.Add(link, null);
				sb.Append("\r\n--" + boundary + "\r\n");
				sb.Append("Content-Type: " + ContentType(file) + "\r\n");
				sb.Append("Content-Transfer-Encoding: base64\r\n");
				sb.Append("Content-Location: " + new Uri(Path.GetFullPath(file)).AbsoluteUri + "\r\n\r\n");
				sb.Append(Base64(File.ReadAllBytes(file)));
			}
			sb.Append("\r\n--" + boundary + "--\r\n");
			mht = sb.ToString();
		}

		/// <summary>
		/// The message as a stream that can be saved.
		/// </summary>
		public object GetStream()
		{
			return new ADODB.Stream(mht);
		}

		/// <summary>
		/// The file behind a link: "file:" links and relative paths (relative to dir), not web links or anchors.
		/// </summary>
		private static string LocalFile(string link, string dir)
		{
			if (link.StartsWith("#") || link.IndexOf("://") > 0 && !link.StartsWith("file://"))
				return null;
			if (link.StartsWith("file://"))
				return new Uri(link).LocalPath;
			if (link.StartsWith("file:"))
				link = link.Substring(5);
			if (link.IndexOf(':') > 1)
				return null;
			return Path.Combine(dir, link.Replace('\\', Path.DirectorySeparatorChar));
		}

		private static string ContentType(string file)
		{
			switch (Path.GetExtension(file).ToLower())
			{
				case ".css": return "text/css";
				case ".jpg": case ".jpeg": return "image/jpeg";
				case ".png": return "image/png";
				case ".gif": return "image/gif";
				case ".ico": return "image/x-icon";
				default: return "application/octet-stream";
			}
		}

		private static string Base64(byte[] data)
		{
			return Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks) + "\r\n";
		}
	}
}

namespace ADODB
{
	/// <summary>
	/// How SaveToFile treats an existing file.
	/// </summary>
	public enum SaveOptionsEnum
	{
		adSaveCreateOverWrite = 2
	}

	/// <summary>
	/// Text held in memory until it is saved.
	/// </summary>
	public class Stream
	{
		private string text;

		internal Stream(string text)
		{
			this.text = text;
		}

		/// <summary>
		/// Writes the text to a file, over any file of that name.
		/// </summary>
		public void SaveToFile(string fileName, SaveOptionsEnum options)
		{
			File.WriteAllText(fileName, text, Encoding.ASCII);
		}

		/// <summary>
		/// Drops the text.
		/// </summary>
		public void Close()
		{
			text = null;
		}
	}
}
