/*
 * Supplies RunMap's settings on top of AbstractConfig: Init creates a CoreConfig, the schema
 * declares no config sections, and LibPaths reads from Globals but writes through the CoreConfig.
 */
using System.Xml;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.RunMap
{
	/// <summary>
	/// RunMap configuration.
	/// </summary>
	public class RMConfig : AbstractConfig
	{
		private const string XML_LIBPATHS = "lib-paths";

		private CoreConfig coreConfig;

		protected override void Init()
		{
			coreConfig = new CoreConfig();
		}

		protected override XmlNode MakeXmlSchema()
		{
			XmlDocument doc = new XmlDataDocument();
			doc.LoadXml("<configSections></configSections>");
			return doc.DocumentElement;
		}

		internal string[] LibPaths {
			get { return Globals.LibPaths; }
			// The setter needs Init to have created coreConfig first.
			set { coreConfig.LibPaths = value; }
		}
	}
}
