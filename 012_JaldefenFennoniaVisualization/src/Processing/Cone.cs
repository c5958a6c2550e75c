using System;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    internal class Cone : Glyph3D
    {
        /// <summary>
        /// Private properties
        /// </summary>
        private static double defRadius = 0.01;
        private static bool defCapping = true;
        private static double defHeigth = 0.1;
        private static int defResolution = 6;
        private static Center defCenter = new Center(0.0, 0.0, 0.0);

        /// <summary>
        /// Public properies of the generator
        /// </summary>
        public static double DefRadius => defRadius;
        public static bool DefCapping => defCapping;
        public static double DefHeigth => defHeigth;
        public static int DefResolution => defResolution;
        public static Center DefCenter => defCenter;

        /// <summary>
        /// Glyph points generating
        /// </summary>
        /// <param name="resolution">Number of cells from which the cone is composed</param>
        /// <param name="height">Height of the cone</param>
        /// <param name="radius">Radius of the cone's base disc</param>
        /// <param name="capping">Should the cone's base be capped (closed)?</param>
        /// <param name="center">Center of the cone, half way between its base disc and its tip</param>
        public Cone(int resolution, double height, double radius, bool capping, Center center)
        {
            /* Glyph points */
            // Central point
            glyphPoints.Add(new Point3D(center.x, center.y, center.z + height / 2));
            double alpha = 0.0;
            // Angle step between ring points; with resolution 6 it is 2π/6, i.e. 60 degrees.
            double difAlpha = Math.PI * 2 / resolution;
            // The ring lies in the plane z = center.z - height / 2: the cone spans height/2 above and
            // below center.z, as Cylinder does.
            double z = -height / 2;

            // Ring of points - creating base
            for (int i = 0; i < resolution; i++)
            {
                // Sin drives x and Cos drives y, so the first ring point sits at (center.x,
                // center.y + radius).
                glyphPoints.Add(new Point3D(radius * Math.Sin(alpha) + center.x, 
                    radius * Math.Cos(alpha) + center.y, z + center.z));
                alpha += difAlpha;
            }

            /* Glyph cells */
            // Cells from the central point to the base
            for (int i = 1; i < resolution; i++)
            {
                glyphCells.Add(new Triangle(0, i, i + 1));
            }
            // Closing triangle wraps from the last ring point back to the first, so the side has
            // exactly resolution triangles.
            glyphCells.Add(new Triangle(0, resolution, 1));

            // Closing up the polygon's base
            if (capping)
            {
                glyphPoints.Add(new Point3D(center.x, center.y, z + center.z));
                // The tip is index 0 and the ring is 1..resolution, so the base center lands at
                // index resolution + 1.
                int center_base = glyphPoints.Count - 1;

                for (int i = 1; i < resolution; i++)
                {
                    // Winding is reversed from the side triangles (i + 1 before i), so the cap
                    // faces the opposite way from the sides.
                    glyphCells.Add(new Triangle(center_base, i + 1, i));
                }
                glyphCells.Add(new Triangle(center_base, 1, resolution));
            }
        }

    }
}
