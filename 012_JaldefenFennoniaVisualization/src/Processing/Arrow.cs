/*
 * Builds an arrow glyph along the Z axis by merging a cone tip and a cylinder shaft into the
 * inherited glyphPoints and glyphCells lists. The static defaults are exposed through read-only
 * properties for callers that want standard dimensions.
 */
using System.Collections.Generic;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Visualization.Processing;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    class Arrow : Glyph3D
    {
        private static int defTipResolution = 5;
        public static int DefTipResolution { get { return defTipResolution; } }

        private static double defTipRadius = 0.005;
        public static double DefTipRadius { get { return defTipRadius; } }

        private static double defArrowLength = 0.1;
        public static double DefArrowLength { get { return defArrowLength; } }

        private static double defTipLength = 0.3;
        public static double DefTipLength { get { return defTipLength; } }

        private static int defShaftResolution = 5;
        public static int DefShaftResoluion { get { return defShaftResolution; } }

        private static double defShaftRadius = 0.01;
        public static double DefShaftRadius { get { return defShaftRadius; } }

        public Arrow(int tipResoulution, double tipRadius, double tipLength, int shaftReslution,
            double shaftRadius, double arrowLength)
        {
            // tipLength is a fraction of the whole arrow, not an absolute length; 0 and 1 are both
            // accepted.
            if (tipLength > 1 || tipLength < 0)
                throw new FennoniaException(this, " Incorect tip length:" + tipLength
                    + " , tiplength must be float number between 0 and 1");

            // With the defaults, arrowLength 0.1 and tipLength 0.3 give tipL 0.03 and shaftL 0.07,
            // so the cone sits at Z 0.07 and the shaft is centred at Z 0.035.
            double tipL = arrowLength * tipLength;
            double shaftL = arrowLength - tipL;
            Cone tip = new Cone(tipResoulution, tipL, tipRadius, true,
                new Center(0, 0, shaftL));

            Cylinder shaft = new Cylinder(shaftReslution, shaftL, shaftRadius, true,
                new Center(0, 0, shaftL / 2));

            glyphPoints.AddRange(tip.GlyphPoints);
            // Read before the shaft points are appended, so it is the index the first shaft point
            // receives in the merged list.
            int startVertIndex = tip.GlyphPoints.Count;
            for (int i = 0; i < tip.GlyphCells.Count; i++)
                glyphCells.Add(tip.GlyphCells[i]);

            glyphPoints.AddRange(shaft.GlyphPoints);
            for (int i = 0; i < shaft.GlyphCells.Count; i++)
            {
                Triangle cell = shaft.GlyphCells[i];
                // Shaft cells index the shaft's own point list from zero; shifting them by the
                // tip's point count makes them refer to the shaft points in the merged list.
                glyphCells.Add(new Triangle(cell.V1 + startVertIndex,
                    cell.V2 + startVertIndex, cell.V3 + startVertIndex));
            }
        }
    }
}
