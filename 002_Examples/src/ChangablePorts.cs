using System;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Examples
{
    [PortInfo("input","Only ScalarNumber and VectorND can be connected.")]
    [ModuleInfo("Tomas Horak","Sample module. Example of varying ports.",Category = "Example")]
    public class ChangablePorts:Module
    {//V constructoru si vytvorime prvni port
        /// <summary>
        /// Starts with one generic input port; the output port exists only while an input link is
        /// connected.
        /// </summary>
        public ChangablePorts(): base()
        {
            AddInPort("input",typeof(DataObject));
            PortConnecting += new PortConnectingEventHandler(OnConnect);
            PortDisconnecting +=new PortDisconnectingEventHandler(OnDisconnect);
        }
        //Zde reagujeme na pripojeni portu - hlidame kompatibilitu a pripadne menime vystupni port
        private void OnConnect(object source, OutPort portFrom, InPort portTo, out bool allowed)
        {
            allowed = true;
            // Matches on the source port's type name string, so a renamed type would stop matching
            // and be rejected.
            switch (portFrom.PortType.Name)//Podle typu portu, od ktereho chce vzstupnipot prijimat vytvorime odpovidajici vystupni port
            {
                case "ScalarNumber":
                    // The output is recreated on every connect so its type follows the type of the
                    // new input.
                    if (ContainsOutPort("output")) RemoveOutPort("output");
                    AddOutPort("output",typeof(Scalar));
                    break;
                case "VectorND":
                    if (ContainsOutPort("output")) RemoveOutPort("output");
                    AddOutPort("output",typeof(VectorND));
                    break;
                // Setting allowed to false refuses the link, so no output port is created.
                default://Nechceme jiny vstup, nez skalar nebo vektor
                    allowed = false;
                    break;
            }
            
        }

        private void OnDisconnect(object source, OutPort portFrom, InPort portTo, out bool allowed)
        {
            allowed = true;
            // Without an input there is nothing to forward, so the output port is removed as well.
            if (GetOutPort("output")!=null) RemoveOutPort("output");//vstupni port se zrusil, tak zrusime i vystupni
        }





        public override void Execute()
        {
            // Execute only prints; this module exists to show dynamic ports.
            Console.WriteLine("Module "+Name+" do nothing.");
            return;
        }

    }
}
