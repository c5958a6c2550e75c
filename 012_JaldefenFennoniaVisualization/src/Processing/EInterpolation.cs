/*
 * Chooses between linear and cubic interpolation; Linear is the zero default.
 */
namespace Jaldefen.Fennonia.Visualization.Processing
{
    public enum EInterpolation
    {
        Linear,
        Cubic
    }
}
