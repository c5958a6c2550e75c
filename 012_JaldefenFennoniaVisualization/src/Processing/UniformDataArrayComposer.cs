/*
 * Packs a variable number of inputs of one type into a UniformDataArray. Each connection adds a
 * trailing port named "E" plus the current count, typed by whatever is connected to "Head".
 * Disconnecting is allowed only at the last connected port, and it removes the trailing empty port
 * so the list shrinks from the end.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using System;
using Jaldefen.Fennonia.Visualization.Processing;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    [PortInfo("Result", "Resulting UniformDataArray")]
    [PortInfo("Head", "First element of the array shoud be connected to this port, causing further ports to appear")]
    class UniformDataArrayComposer : Module
    {
        Port headPort;
        Type elemType;
        /// <summary>
        /// Number of input ports; the array is one shorter, because the trailing port stays
        /// unconnected.
        /// </summary>
        int portcount = 1;
        UniformDataArray result;

        public UniformDataArrayComposer()
        {
            AddInPort("Head", typeof(IDataObject));
            AddOutPort("Result", typeof(UniformDataArray));

            headPort = GetInPort("Head");

            PortConnected += new PortConnectedEventHandler(UnifrmDataArrayComposer_OnConnectEvent);
            PortDisconnecting += new PortDisconnectingEventHandler(UniformDataArrayComposer_OnDisconnectEvent);
        }

        void UniformDataArrayComposer_OnDisconnectEvent(object source, OutPort portFrom, InPort portTo, out bool allowed)
        {
            allowed = true;
            if (portcount == 1)
                return;
            
            // With portcount 3 the ports are Head, E1 and E2, so only E1 may be disconnected,
            // after which E2 is removed.
            if (portTo.Name != (portcount == 2 ? "Head" : "E" + (portcount - 2)))
            {
                allowed = false;
                return;
            }

            RemoveInPort("E" + (portcount-1));
            portcount--;
            return;
        }

        void UnifrmDataArrayComposer_OnConnectEvent(object source, OutPort portFrom, InPort portTo)
        {
            if (portTo == headPort) elemType = portFrom.PortType;

            AddInPort("E" + portcount, elemType, false);
            portcount++;
        }

        public override void Execute()
        {
            if (!IsAllDataSame() || result == null)
            {
                // With Head, E1 and E2 connected, portcount is 4 and a three-element array is
                // filled from Head, E1 and E2.
                result = new UniformDataArray(elemType, portcount - 1);

                result[0] = GetInput("Head");
                for (int i = 1; i < portcount - 1; ++i)
                    result[i] = GetInput("E" + i);

                SetOutput("Result", result);
            }
            else
                SetOutput("Result", result, true);

            return;
        }
    }
}
