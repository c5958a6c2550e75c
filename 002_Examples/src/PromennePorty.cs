using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Examples
{
    /// <summary>
    /// Sample module. Example of varying ports. Only ScalarNumber and VectorND can be connected.
    /// </summary> 
    [ModuleInfo("RensaLor", "Sample module. Example of varying ports.", Category = "Example")]
    [PortInfo("input", "Only ScalarNumber and VectorND can be connected.")]
    public class PromennePorty : Module
    {
        public PromennePorty()
        {
            AddInPort("input", typeof(DataObject));
            // The output port does not exist until something is connected. Its type is decided by
            // these callbacks.
            this.PortConnecting += new PortConnectingEventHandler(OnConnect);
            this.PortDisconnecting += new PortDisconnectingEventHandler(OnDisconnect);
        }

        // funkce volana po spojeni portu
        private void OnConnect(object source, OutPort portFrom, InPort portTo, out bool allowed)
        {
            allowed = true;
            // The decision is made by type name, so only types named exactly ScalarNumber or
            // VectorND are accepted. Any other type leaves allowed false and the connection is
            // refused.
            switch (portFrom.PortType.Name)
            {
                // Back Compatibility 0.2
                case "ScalarNumber":
                    {
                        // Any earlier "output" port is removed first, so the module never has two
                        // ports with that name.
                        if (this.ContainsOutPort("output"))
                            this.RemoveOutPort("output");
                        this.AddOutPort("output", typeof(Scalar));
                    }
                    break;
                case "VectorND":
                    {
                        if (this.ContainsOutPort("output"))
                            this.RemoveOutPort("output");
                        this.AddOutPort("output", typeof(VectorND));
                    }
                    break;
                default:
                    allowed = false;
                    break;
            }
        }

        // funkce volana po odpojeni portu
        private void OnDisconnect(object source, OutPort portFrom, InPort portTo, out bool allowed)
        {
            allowed = true;
            // Disconnecting removes the output port, and the next connection creates it again.
            if (this.GetOutPort("output") != null)
                this.RemoveOutPort("output");
        }        

        // execute metoda modulu, pokud tato trida neni zakazana do ModulesConfig.xml se tento modul pri kazdem aktualizaci site vytvori a spusti
        // -> do metody se vkládá kód, který se vykoná pokaždé, když se střídá framy v animaci (pouze pokud nalezne aktualizaci - na rozdíl od static modulu). 
        public override void Execute()
        {
            // No data is produced. The module only shows ports that change with the input.
            Console.WriteLine("Module " + Name + " do nothing.");
        }
    }
}
