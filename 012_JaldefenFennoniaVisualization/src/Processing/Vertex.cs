namespace Jaldefen.Fennonia.Visualization.Processing
{
    /// <summary>
    /// A point the iso-surface extractors work with: a corner of a volume cell, or a point of the
    /// surface interpolated on a cell edge.
    /// </summary>
    public class Vertex
    {
        /// <summary>
        /// Index of the grid point, x + sizeX * (y + sizeY * z). Two corner indices name the edge
        /// that an interpolated point lies on.
        /// </summary>
        public int index;

        /// <summary>
        /// Volume value at the point; compared with the iso value.
        /// </summary>
        public double value;

        /// <summary>
        /// Position of the point in the coordinates of the grid.
        /// </summary>
        public Point3D point;

        /// <summary>
        /// Normal of the surface at the point.
        /// </summary>
        public Normal3D normal;
    }
}
