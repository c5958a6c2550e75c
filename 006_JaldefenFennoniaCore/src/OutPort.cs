using System;
using System.Collections;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// Class implements output port; it holds the data produced by its module and the links to input ports.
	/// </summary>
	public class OutPort : Port
	{
		private bool evokeUpdate;

		private ArrayList linkList = new ArrayList();

		private IDataObject data = null;

		internal int numberOfRuns = 0;

		private long lastModificationTime = -1;

		internal OutPort(string name, Module owner, Type type, bool evokeUpdate) : base(name, owner, type)
		{
			this.evokeUpdate = evokeUpdate;
		}

		internal void AddLink(InPort port)
		{
			linkList.Add(port);
		}

		internal void RemoveLink(InPort port)
		{
			linkList.Remove(port);
		}

		#region Getters & Setters
		/// <summary>
		/// If new data on this port make the linked modules update.
		/// </summary>
		public bool EvokeUpdate { get { return evokeUpdate; } }

		/// <summary>
		/// Input ports linked to this port.
		/// </summary>
		public ArrayList LinkList { get { return linkList; } }

		public IDataObject Data
		{
			get { return data; }
			set
			{
				data = value;
				if (value is DataObject)
					lastModificationTime = ((DataObject)value).ModificationTime;
			}
		}

		public int NumberOfRuns
		{
			get { return numberOfRuns; }
			set { numberOfRuns = value; }
		}

		/// <summary>
		/// Modification time of the data last set on the port.
		/// </summary>
		public long LastModificationTime { get { return lastModificationTime; } }
		#endregion
	}
}
