/*
 * Gathers the objects on a growing chain of input ports into one UniformDataArray. Each connection
 * adds a new empty port E<n>, and the disconnect handler only lets the last filled port be
 * unlinked, removing the newest port, so the chain grows and shrinks at its end. Execute packs
 * Head, E1, E2 and so on into the array in that order and rebuilds it only when input data changed
 * or on the first run.
 */
using System;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
    [ModuleInfo("Alex Sample", "A general class that composes a new uniformDataArray. Any Dataobject can be attached to the input port, causing further ports of the same type to appear.")]
    [PortInfo("Head", "First element of the array shoud be connected to this port, causing further ports to appear")]
    [PortInfo("Result", "Resulting UniformDataArray")]
    class UniformDataArrayComposer : Module
    {
        Port headPort;
        Type elemType;
        UniformDataArray result;
        /// <summary>
        /// Number of input ports, Head included; portcount - 1 is the number of elements Execute
        /// reads.
        /// </summary>
        private int portcount = 1;

        public UniformDataArrayComposer()
        {
            AddInPort("Head", typeof(IDataObject));
            AddOutPort("Result", typeof(UniformDataArray));

            headPort = GetInPort("Head");
            this.PortConnecting += new PortConnectingEventHandler(UnifrmDataArrayComposer_OnConnectEvent);
            this.PortDisconnecting += new PortDisconnectingEventHandler(UniformDataArrayComposer_OnDisconnectEvent);
        }

        private void UniformDataArrayComposer_OnDisconnectEvent(object source, OutPort portFrom, InPort portTo, out bool allowed)
        {
            allowed = true;
            if (portcount != 1)
            {
                // With Head, E1 and E2 present (portcount 3), only E1 may be unlinked, which
                // removes E2 and leaves portcount 2.
                string lastConnected = portcount == 2 ? "Head" : ("E" + (portcount - 2).ToString());
                if (portTo.Name != lastConnected)
                {
                    allowed = false;
                    return;
                }
                RemoveInPort("E" + (portcount - 1).ToString());
                portcount--;
            }
        }

        private void UnifrmDataArrayComposer_OnConnectEvent(object source, OutPort portFrom, InPort portTo,
                                       out bool allowed)
        {
            if (portTo == headPort)
            {
                // The element type is set by whatever output feeds Head and is used for each port
                // added afterwards.
                elemType = portFrom.PortType;
            }
            AddInPort("E" + portcount.ToString(), elemType,false);
            portcount++;
            allowed = true;
        }

        public override void Execute()
        {
            if (!IsAllDataSame() || result == null)
            {
                result = new UniformDataArray(elemType, portcount-1);
                result[0] = GetInput("Head");
                for (int i = 1; i < portcount - 1; i++)
                {
                    result[i] = GetInput("E" + i.ToString());
                }
                SetOutput("Result", result);
            }
            else
            {
                SetOutput("Result", result, true);
            }

        }
    }
}
