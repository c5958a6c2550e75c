/*
 * Two option enums: the integrator scheme, and whether seeds are points or lines.
 */
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    public enum EIntegratorType
    {
        Euler,
        RungeKutta4,
        RungeKutta4Adaptive
    }

    public enum ESeedType
    {
        Point,
        Line
    }
}
