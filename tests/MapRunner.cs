using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Jaldefen.Fennonia.Core;

// Maps change the working directory and the core's globals, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>
	/// Loads a map from XML text and runs it as RunMap does, returning what the modules wrote to the console.
	/// </summary>
	static class MapRunner
	{
		private static readonly object consoleLock = new object();

		/// <summary>
		/// A map's module element for a source module whose Value property is set.
		/// </summary>
		public static string Source(string name, string type, string valueType, object value)
		{
			return "<mod name='" + name + "' type='" + type + "'><config><Properties><Value type='" + valueType + "'>" + value + "</Value></Properties></config></mod>";
		}

		public static string Str(string name, string value) { return Source(name, "StringSource", "System.String", value); }

		public static string Int(string name, int value) { return Source(name, "IntegerSource", "System.Int32", value); }

		public static string Scalar(string name, double value) { return Source(name, "ScalarSource", "System.Double", value); }

		/// <summary>
		/// A map's module element whose config holds the given property elements.
		/// </summary>
		public static string Mod(string name, string type, params string[] props)
		{
			return "<mod name='" + name + "' type='" + type + "'><config><Properties>" + string.Concat(props) + "</Properties></config></mod>";
		}

		public static string Conn(string from, string portFrom, string to, string portTo)
		{
			return "<conn modfrom='" + from + "' portfrom='" + portFrom + "' modto='" + to + "' portto='" + portTo + "'/>";
		}

		/// <summary>
		/// Data on a module's out-port after a run.
		/// </summary>
		public static T Output<T>(ModuleMap map, string module, string port)
		{
			return (T)map.GetModule(module).GetOutPort(port).Data;
		}

		/// <summary>
		/// Calls the handler or On... method by which the window system hands an event to the control.
		/// </summary>
		public static void Raise(object control, string method, params object[] args)
		{
			control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null,
				Array.ConvertAll(args, arg => arg.GetType()), null).Invoke(control, args);
		}

		/// <summary>
		/// A non-public field of the object.
		/// </summary>
		public static object Field(object owner, string name)
		{
			return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		/// <summary>
		/// A new path in the temporary folder, ending with the suffix (a file extension, or nothing for a folder).
		/// </summary>
		public static string TempFile(string suffix)
		{
			return Path.Combine(Path.GetTempPath(), "fennonia-" + Guid.NewGuid().ToString("N") + suffix);
		}

		/// <summary>
		/// Writes the data object to a temporary file as XmlSaver does (indented, which XmlLoader needs).
		/// </summary>
		public static string SaveXml(IDataObject data)
		{
			string file = TempFile(".xml");
			XmlTextWriter writer = new XmlTextWriter(file, System.Text.Encoding.UTF8);
			writer.Formatting = Formatting.Indented;
			writer.WriteStartDocument();
			Jaldefen.Fennonia.Elementals.XmlSaver.WriteDataObjectXML(writer, data);
			writer.WriteEndDocument();
			writer.Close();
			return file;
		}

		public static ModuleMap Load(string xml)
		{
			string file = TempFile(".xml");
			File.WriteAllText(file, xml);
			// The core's lib paths are taken against the working directory, which loading a map changes.
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			new CoreConfig();
			ModuleMap map = new ModuleMap();
			map.LoadFromXML(file);
			return map;
		}

		public static string Run(string xml)
		{
			return Run(Load(xml));
		}

		public static string Run(ModuleMap map)
		{
			lock (consoleLock)
			{
				TextWriter old = Console.Out;
				StringWriter output = new StringWriter();
				Console.SetOut(output);
				try
				{
					Runtime runtime = new Runtime();
					runtime.Map = map;
					if (map.Program.Count > 0)
						for (int line = 0; line < map.Program.Count; line++)
						{
							map.gotoLine(line);
							runtime.Execute(map.NRuns);
						}
					else
						runtime.Execute(map.NRuns);
				}
				finally
				{
					Console.SetOut(old);
				}
				return output.ToString();
			}
		}
	}
}
