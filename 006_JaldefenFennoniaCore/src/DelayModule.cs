using System;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// Closes a feedback loop: the first step gives the data of Initial, every later step the data that
	/// came to Input in the step before (the Runtime stores it in PrevData).
	/// </summary>
	[PortInfo("Initial", "Data of the first step.")]
	[PortInfo("Input", "Data given out in the next step.")]
	[PortInfo("Output", "Data of the previous step, or Initial in the first step.")]
	public class DelayModule : Module
	{
		private IDataObject prevData = null;

		public DelayModule() : base()
		{
			AddInPort("Initial", typeof(IDataObject), true, true);
			// The runtime pulls Input in its delay pass, not the first pass, so its source keeps the delay's level.
			AddInPort("Input", typeof(IDataObject), true, true);
			AddOutPort("Output", typeof(IDataObject));
			PortConnected += new PortConnectedEventHandler(DelayModule_PortConnected);
		}

		/// <summary>
		/// Output takes the type of the initial data, so typed modules can be connected to it.
		/// </summary>
		private void DelayModule_PortConnected(object sender, OutPort portFrom, InPort portTo)
		{
			if (portTo.Name == "Initial")
				GetOutPort("Output").PortType = portFrom.PortType;
		}

		public override void Execute()
		{
			SetOutput("Output", prevData != null ? prevData : GetInput("Initial"));
		}

		/// <summary>
		/// Data of Input from the previous step; null before the first step.
		/// </summary>
		public IDataObject PrevData
		{
			get { return prevData; }
			set { prevData = value; }
		}
	}
}
