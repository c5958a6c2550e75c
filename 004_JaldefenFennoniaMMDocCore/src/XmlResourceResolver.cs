/*
 * Maps "res:" URIs to resources embedded in the running assembly and leaves other schemes to the
 * standard URL resolver. The caller gets a Stream, or an XmlTextReader when an XmlReader is
 * requested.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;

namespace Jaldefen.Fennonia.MMDocCore
{
	/// <summary>
	/// Resolves 'res:' URIs to resources embedded in this assembly.
	/// </summary>
	public class XmlResourceResolver : XmlUrlResolver
	{
		/// <summary>
		/// Resource name prefix. "res:file.ext" is looked up as seat + ".file.ext".
		/// </summary>
		string seat;

		public XmlResourceResolver(string seat)
		{
			this.seat = seat;
		}

		public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
		{
			if (absoluteUri.Scheme == "res") 
			{
				// absoluteUri = res:file.ext
				Stream strm = Assembly.GetExecutingAssembly().
					GetManifestResourceStream(seat + "." + absoluteUri.AbsolutePath);

				if (ofObjectToReturn == typeof(XmlReader)) 
				{
					return new XmlTextReader(strm);
				}

				return strm;
			}
			else
			{
				// delegate resolution to generic XmlUrlResolver
				object o = base.GetEntity(absoluteUri, role, System.Type.GetType("System.IO.Stream"));
				Stream strm = (Stream)o;

				if (ofObjectToReturn == typeof(XmlReader))
				{
					return new XmlTextReader(strm);
				}

				return strm;
			}
		}

		public override Uri ResolveUri (Uri baseUri, string relativeUri) 
		{
			if (relativeUri.StartsWith("res:")) 
				return new Uri(relativeUri);

			return base.ResolveUri (baseUri, relativeUri);
		}
	}
}
