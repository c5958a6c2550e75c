namespace Jaldefen.Fennonia.Visualization.Processing
{
    /// <summary>
    /// One cell of a volume, given by its eight corners. Corners 0-3 go round the lower face
    /// ((x,y), (x+1,y), (x+1,y+1), (x,y+1)) and 4-7 lie above them in the same order, as the edge
    /// and triangle tables of IsoSurfaceExtractor expect.
    /// </summary>
    public class Cube
    {
        /// <summary>
        /// The eight corners.
        /// </summary>
        public Vertex[] p;

        public Cube()
        {
            p = new Vertex[8];
            for (int i = 0; i < 8; i++)
                p[i] = new Vertex();
        }
    }
}
