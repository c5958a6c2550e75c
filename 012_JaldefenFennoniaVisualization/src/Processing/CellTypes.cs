/*
 * Names the cell kinds, from lines and polygons up to tetrahedra.
 */
namespace Jaldefen.Fennonia.Visualization.Processing
{
    public enum CellTypes
    {
        Line,
        PolyLine,
        Polygon,
        Slice,
        Triangle,
        TriangleFan,
        TriangleStrip,
        Tetrahedron
    }
}
