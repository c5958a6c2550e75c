using System;
using System.Reflection;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// Base class of module's input and output ports.
	/// </summary>
	public abstract class Port
	{
		/// <summary>
		/// Side of the module on which the editor draws the port.
		/// </summary>
		public enum Positions { L = 0, U = 1, R = 2, D = 3 }

		private string name;

		private Module owner;

		private Type portType;

		/// <summary>
		/// Group which shows this port as its foreign port, or null.
		/// </summary>
		internal ModuleGroup groupOwner = null;

		internal PortState state = PortState.NotReady;

		internal Port(string name, Module owner, Type type)
		{
			this.name = name;
			this.owner = owner;
			this.portType = type;
		}

		/// <summary>
		/// Returns <c>true</c> if data of the output port can be given to the input port: the same or a derived
		/// type, or a type with an implicit conversion that <see cref="Module.GetInput"/> performs.
		/// </summary>
		public static bool IsSameType(OutPort from, InPort to)
		{
			if (to.PortType.IsAssignableFrom(from.PortType))
				return true;
			foreach (MethodInfo m in from.PortType.GetMethods(BindingFlags.Static | BindingFlags.Public))
				if (m.Name == "op_Implicit" && m.ReturnType.Equals(to.PortType))
					return true;
			foreach (MethodInfo m in to.PortType.GetMethods(BindingFlags.Static | BindingFlags.Public))
				if (m.Name == "op_Implicit" && m.ReturnType.Equals(to.PortType) && m.GetParameters()[0].ParameterType.IsAssignableFrom(from.PortType))
					return true;
			return false;
		}

		#region Getters & Setters
		public string Name { get { return name; } }

		public Module Owner { get { return owner; } }

		/// <summary>
		/// Type of the data; setting it tells the owner that the port changed its type.
		/// </summary>
		public Type PortType
		{
			get { return portType; }
			set
			{
				portType = value;
				owner.InvokePortsChanged(this, PortChangeType.TypeChange);
			}
		}

		public string PortTypeName { get { return portType.Name; } }

		public PortState State { get { return state; } }

		/// <summary>
		/// Side of the module chosen for the port, <see cref="PortPosition.Default"/> if the editor decides.
		/// </summary>
		public PortPosition Position { get { return PortPosition.Default; } }
		#endregion
	}
}
