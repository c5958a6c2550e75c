using System;
using System.Threading;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    /// <summary>
    /// Base of the iso-surface extractors. It holds the memory clean-up that the extractors and
    /// the volume loaders call between large allocations.
    /// </summary>
    public abstract class IsoSurfaceExtractor
    {
        /// <summary>
        /// Collects garbage, waits for pending finalizers and collects again, then waits a moment
        /// so the collector can finish its job.
        /// </summary>
        public static void GCClean()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            Thread.Sleep(10);
        }
    }
}
