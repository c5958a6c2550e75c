using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    /// <summary>
    /// Třída 3D glyphu reprezentujícího sféru
    /// </summary>
    public class Sphere : Glyph3D
    {
        /// <summary>
        /// Výchozí rozlišení sféry ve směru osy Z
        /// </summary>
        private static int defPhiRes = 5;

        /// <summary>
        /// Výchozí rozlišení sféry ve směru roviny X-Y
        /// </summary>
        private static int defThetaRes = 3;

        /// <summary>
        /// Výchozí poloměr sféry
        /// </summary>
        private static double defRadius = 0.01;

        /// <summary>
        /// Výchozí pozice středu sféry
        /// </summary>
        private static Center defCenter = new Center(0, 0, 0);

        /// <summary>
        /// Výchozí rozlišení sféry ve směru osy Z
        /// </summary>
        public static int DefPhiRes
        {
            get { return defPhiRes; }
        }

        /// <summary>
        /// Výchozí rozlišení sféry ve směru roviny X-Y
        /// </summary>
        public static int DefThetaRes
        {
            get { return defThetaRes; }
        }

        /// <summary>
        /// Výchozí poloměr sféry
        /// </summary>
        public static double DefRadius
        {
            get { return defRadius; }
        }

        /// <summary>
        /// Výchozí pozice středu sféry
        /// </summary>
        public static Center DefCenter
        {
            get { return defCenter; }
        }

        /// <summary>
        /// Konstruktor sféry
        /// </summary>
        /// <param name="phiRes">Rozlišení sféry ve směru osy Z</param>
        /// <param name="thetaRes">Rozlišení sféry ve směru roviny X-Y</param>
        /// <param name="radius">Poloměr sféry</param>
        /// <param name="center">Souřadnice středu sféry</param>
        public Sphere(int phiRes, int thetaRes, double radius, Center center)
        {
            // Points are stored meridian by meridian, each meridian holding thetaRes + 1 points.
            // The point at meridian i and step j is at index i * (thetaRes + 1) + j. With the
            // defaults 5 and 3 this gives 20 points, 4 per meridian.
            int tmp = phiRes * (thetaRes + 1);
            double dPhi = (2.0 * Math.PI) / phiRes;
            double dTheta = Math.PI / thetaRes;
            double phi = 0;
            double theta;
            
            glyphPoints = new List<Point3D>(tmp);
            for (int i = 0; i < phiRes; i++)
            {
                // Each meridian starts at theta = -PI/2. Because z uses -sin(theta), this first
                // point sits at center.z + radius. The last point reaches center.z - radius. The
                // poles are therefore repeated once for every meridian rather than shared.
                theta = -Math.PI / 2;;
                for (int j = 0; j < thetaRes + 1; j++)
                {
                    glyphPoints.Add(new Point3D(radius * Math.Cos(phi) * Math.Cos(theta) + center.x,
                        radius * Math.Sin(phi) * Math.Cos(theta) + center.y,
                        -radius * Math.Sin(theta) + center.z));
                    theta += dTheta;
                }
                phi += dPhi;
            }

            // Vytvoří horní a dolní plášť sféry
            for (int i = 0; i < phiRes-1; i++)
            {
                for (int j = 0; j < thetaRes; j++)
                {
                    int iTmp = i * (thetaRes + 1) + j;
                    // Each pair of triangles fills the quad between meridian i and meridian i + 1
                    // at steps j and j + 1. Both triangles use the same winding order.
                    glyphCells.Add(new Triangle(iTmp, iTmp + (thetaRes + 1), iTmp + (thetaRes + 1) + 1));
                    glyphCells.Add(new Triangle(iTmp, iTmp + (thetaRes + 1) + 1, iTmp + 1));
                }
                
            }

            // Vytvoří plášť sféry ve směru poledníků
            for (int i = 0; i < thetaRes; i++)
            {
                // Closes the seam between the last meridian and meridian 0, whose indexes are
                // simply i and i + 1. The sphere ends up with 2 * phiRes * thetaRes triangles, 30
                // with the defaults.
                int iTmp = (phiRes - 1) * (thetaRes + 1) + i;
                glyphCells.Add(new Triangle(iTmp, i, i + 1));
                glyphCells.Add(new Triangle(iTmp, i + 1, iTmp + 1));
            }
            
        }
    }
}
