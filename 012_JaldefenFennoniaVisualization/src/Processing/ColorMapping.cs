/*
 * Internal set of named color-map schemes; Classic is the zero default.
 */
namespace Jaldefen.Fennonia.Visualization.Processing
{
    internal enum ColorMapping
    {
        Classic,
        Burn,
        Gray,
        Xray,
        Copper,
        Sepia
    }
}
