using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Separate type lets callers catch visualization failures apart from core FennoniaException.
    /// </summary>
    public class FennoniaVisualizationException : FennoniaException
    {
        public FennoniaVisualizationException(string message) : base(message)
        {
        }
    }
}
