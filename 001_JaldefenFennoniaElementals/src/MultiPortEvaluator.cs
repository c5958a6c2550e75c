/*
 * Forwards the data of one selectable input port to a single Output port while keeping a growing
 * row of inputs named Input1, Input2 and so on. Each connection appends a fresh empty port, so one
 * free trailing port is kept, and only the last connected port may be disconnected, which drops
 * the trailing one. _N counts the input ports, _throughPort picks the forwarded one, and the
 * Output type follows that port's type. The setup dialog backs up the choice when it opens and
 * restores or clamps it when it closes.
 */
using System;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Elementals
{
	public class MultiPortEvaluator:Module
	{
		const string PORT_PREFIX="Input";
		const string OUT_PORT="Output";

		public int PutThroughPortId
		{
			get
			{return _throughPort;}
			set
			{_throughPort=value;}
		}

		int _N;
		int _throughPort;
		int _throughPortBak;

		public MultiPortEvaluator():base()
		{			
			_N=1;
			_throughPort=0;
			AddInPort(GetPortName(0),typeof(IDataObject),false,true);
			AddOutPort(OUT_PORT,typeof(IDataObject),true);
			
			PortConnected+=new PortConnectedEventHandler(MultiPortEvaluator_PortConnected);
			PortDisconnecting+=new PortDisconnectingEventHandler(MultiPortEvaluator_PortDisconnecting);
			SetupDialogClosed+=new SetupDialogClosedEventHandler(MultiPortEvaluator_SetupDialogClosed);
		}

		private void MultiPortEvaluator_SetupDialogClosed(object sender, bool cancelled)
		{
			if(cancelled)
				_throughPort=_throughPortBak;

			// Clamps the choice to the last connected port: with _N=3 (Input1 and Input2 linked,
			// Input3 free) a choice of 2 or more becomes 1, and with _N=1 it becomes 0.
			if(_throughPort>=_N-1)
				_throughPort=Math.Max(0,_N-2);

			OutPort op=GetOutPort(OUT_PORT);
			InPort ip=GetInPort(GetPortName(_throughPort));
			if(op.PortType!=ip.PortType)
				op.PortType=ip.PortType;
		}

		private void MultiPortEvaluator_PortDisconnecting(object sender, OutPort portFrom, InPort portTo, out bool allowed)
		{
			// Only the port just before the free trailing one may be disconnected, e.g. Input2
			// when _N=3, so ports are removed from the end.
			allowed=portTo.Name.Equals(GetPortName(_N-2));
			if(allowed)
			{
				portTo.PortType=typeof(IDataObject);
				if(	_throughPort==_N-2)
				{
					_throughPort=Math.Max(0,_throughPort-1);
					GetOutPort(OUT_PORT).PortType=GetInPort(GetPortName(_throughPort)).PortType;
				}

				RemoveInPort(GetPortName(_N-1));
				_N--;
			}
		}

		private void MultiPortEvaluator_PortConnected(object sender, OutPort portFrom, InPort portTo)
		{
			portTo.PortType=portFrom.PortType;
			// Output takes the new type when the selection points at the free trailing port now
			// being filled, or when the port just connected is the selected one.
			if(_N-1<=_throughPort || portTo==GetInPort(GetPortName(_throughPort)))
			{
				GetOutPort(OUT_PORT).PortType=portFrom.PortType;
			}
			AddInPort(GetPortName(_N++),typeof(IDataObject),false,true);
		}

		string GetPortName(int id)
		{
			// Ids are zero-based and names one-based: id 0 gives "Input1".
			return PORT_PREFIX+Convert.ToString(id+1);
		}

		public override ModuleSetup InvokeSetup()
		{
			_throughPortBak=_throughPort;
			return base.InvokeSetup();
		}

		public override void Execute()
		{			
			// No output is set until Input1 is linked.
			if(GetInPort(GetPortName(0)).Link==null)
				return;
			
			SetOutput(OUT_PORT,GetInput(GetPortName(_throughPort)),IsDataSame(GetPortName(_throughPort)));
		}
	}
}
