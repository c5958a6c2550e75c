using System;
using System.Collections;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// Class implements input port.
	/// </summary>
	public class InPort : Port
	{

		/// <summary>
		/// Null while the port has no linked output; Data then yields null as well.
		/// </summary>
		private OutPort link = null;		

		private bool required;		

		private bool autoUpdate;		

		/// <summary>
		/// The number os runs of the module which produces data on linked input.
		/// </summary>
		internal int numberOfRuns = 0;
		
		/// <summary>
		/// Used in XML-parsing.
		/// </summary>
		internal string inputModule = "";		

		/// <summary>
		/// Used in XML-parsing.
		/// </summary>
		internal string inputPort = "";

		/// <summary>
		/// Starts with capacity for two entries; it is only handed out through Path, never filled
		/// here.
		/// </summary>
		private ArrayList path = new ArrayList(2);

		/// <summary>
		/// InPort constructor.
		/// </summary>
		internal InPort(string name, Module owner, Type type, bool required, bool autoUpdate) : base(name, owner, type)
		{
			this.required = required;
			this.autoUpdate = autoUpdate;
		}

		/// <summary>
		/// Records the linked module name, port name and run count so they survive after the link
		/// is cleared; without a link the old values stay as they were.
		/// </summary>
		internal void SaveLastExecutionData()
		{
			if (link == null)
				return;

			inputModule = link.Owner.Name;
			inputPort   = link.Name;
			// Copies the producer's run count, so it can later be compared against a newer run of
			// that module.
			numberOfRuns = link.NumberOfRuns;
		}

		#region Getters & Setters
		/// <summary>
		/// Represents link to an output port.
		/// </summary>
		/// <value>OutPort or <c>null</c> if there aren't any output port linked to this input port.</value>
		public OutPort Link
		{
			get
			{
				return link;
			}
			// Assigning only swaps the reference; the saved execution data is left alone until
			// SaveLastExecutionData runs again.
			set
			{
				link = value;
			}
		}

		/// <summary>		
		/// If the port is required to have a link or owner module can't be executed.
		/// </summary>
		/// <value><c>true</c> if required <c>false</c> otherwise</value>
		/// <returns><see cref="InPort.required"><c>required</c></see>value</returns>
		public bool Required
		{
			get
			{
				return required;
			}
		}

		/// <summary>		
		/// If the port has an autoupdate feature.
		/// It means that data is checked from the execution point of view every time it should be used.
		/// </summary>
		/// <value><c>true</c> if auto update, <c>false</c> otherwise</value>
		/// <returns><see cref="InPort.autoUpdate"><c>autoUpdate</c></see>value</returns>
		public bool AutoUpdate
		{
			get
			{
				return autoUpdate;
			}
		}		

		/// <summary>
		/// Provides access to the data served an input for this object.
		/// </summary>
		internal IDataObject Data
		{
			get
			{
				// An unlinked port yields null rather than throwing, so callers must check for
				// null data.
				if (link != null)
					return link.Data;
				else
					return null;
			}
		}

		/// <summary>
		/// Represents connection path between input and output port if this input port has a link to appropriate output port.
		/// </summary>
		/// <returns><see cref="InPort.path"><c>path</c></see> value</returns>
		public ArrayList Path
		{
			get
			{
				return path;
			}
		}

		/// <summary>
		/// Represents number of execution runs performed last time by the output port module.
		/// </summary>
		/// <returns><see cref="InPort.numberOfRuns"><c>numberOfRuns</c></see> value</returns>
		public int NumberOfRuns
		{
			get
			{
				return numberOfRuns;
			}
		}

		/// <summary>
		/// Returns parsed name of module, which was attached to this port in last execution. 
		/// Only little bit useful.
		/// </summary>
		/// <returns><see cref="InPort.inputModule"><c>inputModule</c></see> value</returns>
		public string InputModule
		{
			get
			{
				return inputModule;
			}
		}

		/// <summary>
		/// Returns parsed name of port, which was attached to this port in last execution.
		/// Only little bit useful.
		/// </summary>
		/// <returns><see cref="InPort.inputPort"><c>inputPort</c></see> value</returns>
        public string InputPort
        {
            get
            {
                return inputPort;
            }
        }

		#endregion
	}

}
