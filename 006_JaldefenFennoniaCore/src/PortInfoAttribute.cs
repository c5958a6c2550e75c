using System;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// Names and describes one port of a module; a module class carries one attribute for each port.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class PortInfoAttribute : Attribute
	{
		private string name;

		private string description;

		public PortInfoAttribute(string name, string description)
		{
			this.name = name;
			this.description = description;
		}

		public string Name { get { return name; } }

		public string Description { get { return description; } }

		/// <summary>
		/// Returns the port descriptions of the module type, its base classes included.
		/// </summary>
		public static PortInfoAttribute[] GetPorts(Type type)
		{
			return (PortInfoAttribute[])type.GetCustomAttributes(typeof(PortInfoAttribute), true);
		}

		/// <summary>
		/// Returns the description of the named port, or null if the type describes no such port.
		/// </summary>
		public static string GetDescriptionByName(Type type, string portName)
		{
			foreach (PortInfoAttribute info in GetPorts(type))
				if (info.Name == portName)
					return info.Description;
			return null;
		}
	}
}
