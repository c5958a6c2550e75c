/*
 * Builds a closed triangle mesh that approximates a cylinder standing along the z axis, and
 * exposes fixed default parameters through read-only static properties. The constructor first
 * fills glyphPoints with a ring of top/bottom vertex pairs and then two axis centres. It then adds
 * glyphCells as index triangles into that point list, so every cell depends on the exact point
 * order laid down before it.
 */
using System;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Visualization.Processing {
  class Cylinder: Glyph3D {
    public static double DefRadius {
      get {
        return defRadius;
      }
    }
    public static bool DefCapping {
      get {
        return defCapping;
      }
    }
    public static double DefHeigth {
      get {
        return defHeigth;
      }
    }
    public static int DefResolution {
      get {
        return defResolution;
      }
    }
    public static Center DefCenter {
      get {
        return defCenter;
      }
    }

    public Cylinder(int resolution, double heigth, double radius, bool capping, Center center) {
      double coordZ1 = heigth / 2;
      double coordZ2 = heigth / -2;
      double helpAngle = 0.0;
      // The angle step splits a full turn evenly, e.g. resolution 6 gives pi/3, so six vertex
      // pairs go around the ring.
      double arcAngle = (2 * Math.PI) / resolution;
      // enumeration of the vertex points around 0.0 coordination point
      for (int idx = 0; idx < resolution; idx++) {
        glyphPoints.Add(new Point3D((radius * Math.Sin(helpAngle) + center.x), (radius * Math.Cos(helpAngle) + center.y), (coordZ1 + center.z)));
        glyphPoints.Add(new Point3D((radius * Math.Sin(helpAngle) + center.x), (radius * Math.Cos(helpAngle) + center.y), (coordZ2 + center.z)));
        helpAngle += arcAngle;
      }
      // central points
      glyphPoints.Add(new Point3D((0.0 + center.x), (0.0 + center.y), (coordZ1 + center.z)));
      glyphPoints.Add(new Point3D((0.0 + center.x), (0.0 + center.y), (coordZ2 + center.z)));
      // capping of the cylinder's top and bottom
      if (capping) {
        int tmpK;
        // Each pass fans one top triangle from even ring indices to the top centre and one bottom
        // triangle from odd indices to the bottom centre; the loop stops one pair short because
        // the closing pair wraps back to indices 0 and 1.
        for (int i = 0; i < (resolution - 1); i++) {
          tmpK = i * 2;
          glyphCells.Add(new Triangle((tmpK + 2), (resolution * 2), tmpK));
          glyphCells.Add(new Triangle((tmpK + 1), ((resolution * 2) + 1), (tmpK + 3)));
        }
        // caping last two triangles
        glyphCells.Add(new Triangle(0, (resolution * 2), ((resolution - 1) * 2)));
        glyphCells.Add(new Triangle(((resolution - 1) * 2 + 1), (resolution * 2 + 1), 1));
      }
      // cylinder body walling
      for (int i = 0; i < (resolution - 1) * 2; i += 2) {
        glyphCells.Add(new Triangle(i, (i + 1), (i + 2)));
        glyphCells.Add(new Triangle((i + 2), (i + 1), (i + 3)));
      }
      // The closing quad joins the last pair (indices 10 and 11 when resolution is 6) back to the
      // first pair 0 and 1.
      glyphCells.Add(new Triangle(((resolution - 1) * 2), ((resolution - 1) * 2 + 1), 0));
      glyphCells.Add(new Triangle(0, ((resolution - 1) * 2 + 1), 1));
    }

    private static double defRadius = 0.01;
    private static bool defCapping = true;
    private static double defHeigth = 0.1;
    private static int defResolution = 6;
    private static Center defCenter = new Center(0.0, 0.0, 0.0);
  }
}
