/*
 * Passes its single input through unchanged to an Output port that exists only while the input is
 * connected. Connecting creates Output with the source port's type, disconnecting removes it, and
 * Execute forwards the current input together with its same-data flag.
 */
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Elementals
{
	class DummyLevelDescreaser : Module
	{

		public DummyLevelDescreaser():base()
		{					
			this.AddInPort("Input",typeof(IDataObject),true,false);

			this.PortConnected+=new PortConnectedEventHandler(DummyLevelDescreaser_PortConnecting);
			this.PortDisconnected+=new PortDisconnectedEventHandler(DummyLevelDescreaser_PortDisconnecting);
		}

		private void DummyLevelDescreaser_PortDisconnecting(object source, OutPort portFrom, InPort portTo)
		{
			this.RemoveOutPort("Output");
		}

		private void DummyLevelDescreaser_PortConnecting(object source, OutPort portFrom, InPort portTo)
		{
			this.AddOutPort("Output",portFrom.PortType);
		}

		public override void Execute()
		{
			this.UpdateInput("Input");
			this.SetOutput("Output", this.GetInput("Input"), this.IsDataSame("Input"));
		}
	}
}
