/*
 * Shows a pendulum window while a simulation runs. The start handler shows the panel, creating a
 * new one if the old one was disposed. Each Execute stores the incoming position and repaints, and
 * the end handler disposes the window.
 */
using System;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Testing
{
    public class Pendulum : Module
    {
        private PendulumPanel panel;
        internal double pendulumPosition;

        public Pendulum()
        {
            SimulationStarted += new SimulationStartedEventHandler(SimStart);
            SimulationEnding += new SimulationEndingEventHandler(SimEnd);
            AddInPort("pendulumPosition", typeof(Scalar));
            panel = new PendulumPanel(this);
        }

        public override void Execute()
        {
            pendulumPosition = ((Scalar)GetInput("pendulumPosition")).Value;
            if (!panel.IsDisposed)
            {
                panel.Refresh();
            }
            // Every step blocks for 25 ms, which caps this module at about 40 runs a second.
            System.Threading.Thread.Sleep(25);
        }

        public void SimStart(object source)
        {
            if (panel.IsDisposed)
            {
                panel = new PendulumPanel(this);
            }
            panel.Show();
        }

        public void SimEnd(object source)
        {
            panel.Dispose();
            Console.WriteLine("Pendulum: simulation finished.");
        }
    }
}
