using System.Collections.Generic;
using System.Xml.Serialization;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    /// <summary>
    /// Třída reprezentující 3D glyph
    /// </summary>
    public class Glyph3D
    {
        protected bool[] usedIndexes;

        /// <summary>
        /// Odkaz na glyphPoints
        /// </summary>
        public List<Point3D> GlyphPoints
        {
            get { return glyphPoints; }
            // Replacing the point list without replacing GlyphCells leaves the triangles pointing
            // at the new list's positions.
            set { glyphPoints = value; }
        }

        /// <summary>
        /// Odkaz na glyphCells
        /// </summary>
        public List<Triangle> GlyphCells
        {
            get { return glyphCells; }
            set { glyphCells = value; }
        }

        /// <summary>
        /// Pole užitých indexů
        /// </summary>
        public bool[] UsedIndexes
        {
            get { return usedIndexes; }
            set { usedIndexes = value; }
        }

        /// <summary>
        /// Jedinečné vrcholy glyphu
        /// </summary>
        protected List<Point3D> glyphPoints = new List<Point3D>();

        /// <summary>
        /// Buňky glyphu
        /// </summary>
        protected List<Triangle> glyphCells = new List<Triangle>();


        /// <summary>
        /// Starts with empty point and cell lists. Each triangle in GlyphCells refers to points by
        /// their position in GlyphPoints, so the two lists must stay consistent.
        /// </summary>
        public Glyph3D() { }
    }
}
