/*
 * Turns a 3D Integer or Scalar volume into a triangle mesh of the surface where the values cross
 * an iso value. ComputeIsoSurface runs Initialize, then DecomposeVolumeIntoCubes, then
 * CreateOutput. Initialize reads the volume into dataI or dataD, sets isoValue and the cell
 * geometry, and resets the working lists. DecomposeVolumeIntoCubes then loads each cell's corners
 * into one shared Cube and calls the subclass's GenerateTriangles. Through pts, indices and
 * vertList, GenerateTriangles adds the surface points and triangles, using the edge and triangle
 * tables, Interpolate, and CalcNormalI or CalcNormalD. CreateOutput packs pts and indices into
 * mesh and drops the volume.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    /// <summary>
    /// Base of the modules that extract an iso-surface from volume data (a RegGridND with an
    /// Integer or Scalar point attribute) as a triangle mesh. The volume is walked cell by cell;
    /// a subclass turns each cell into triangles in GenerateTriangles.
    /// </summary>
    /// <remarks>
    /// The iso value lies at Threshold percent between the smallest and the largest value of the
    /// volume; a value on the InThreshold port overrides the property. The output mesh carries
    /// the points, the "Triangle" cells and a "Normal3D" point attribute.
    /// </remarks>
    public abstract class IsoSurfaceExtractor : Module
    {
        #region tables

        /// <summary>
        /// For each cube index (bit n set when corner n lies below the iso value), the edges the
        /// surface crosses: bit n for edge n. Edges 0-3 join corners 0-1, 1-2, 2-3, 3-0, edges 4-7
        /// corners 4-5, 5-6, 6-7, 7-4, and edges 8-11 corners 0-4, 1-5, 2-6, 3-7.
        /// </summary>
        protected static readonly int[] edgeTable = new int[256] {
            0x000, 0x109, 0x203, 0x30a, 0x406, 0x50f, 0x605, 0x70c,
            0x80c, 0x905, 0xa0f, 0xb06, 0xc0a, 0xd03, 0xe09, 0xf00,
            0x190, 0x099, 0x393, 0x29a, 0x596, 0x49f, 0x795, 0x69c,
            0x99c, 0x895, 0xb9f, 0xa96, 0xd9a, 0xc93, 0xf99, 0xe90,
            0x230, 0x339, 0x033, 0x13a, 0x636, 0x73f, 0x435, 0x53c,
            0xa3c, 0xb35, 0x83f, 0x936, 0xe3a, 0xf33, 0xc39, 0xd30,
            0x3a0, 0x2a9, 0x1a3, 0x0aa, 0x7a6, 0x6af, 0x5a5, 0x4ac,
            0xbac, 0xaa5, 0x9af, 0x8a6, 0xfaa, 0xea3, 0xda9, 0xca0,
            0x460, 0x569, 0x663, 0x76a, 0x066, 0x16f, 0x265, 0x36c,
            0xc6c, 0xd65, 0xe6f, 0xf66, 0x86a, 0x963, 0xa69, 0xb60,
            0x5f0, 0x4f9, 0x7f3, 0x6fa, 0x1f6, 0x0ff, 0x3f5, 0x2fc,
            0xdfc, 0xcf5, 0xfff, 0xef6, 0x9fa, 0x8f3, 0xbf9, 0xaf0,
            0x650, 0x759, 0x453, 0x55a, 0x256, 0x35f, 0x055, 0x15c,
            0xe5c, 0xf55, 0xc5f, 0xd56, 0xa5a, 0xb53, 0x859, 0x950,
            0x7c0, 0x6c9, 0x5c3, 0x4ca, 0x3c6, 0x2cf, 0x1c5, 0x0cc,
            0xfcc, 0xec5, 0xdcf, 0xcc6, 0xbca, 0xac3, 0x9c9, 0x8c0,
            0x8c0, 0x9c9, 0xac3, 0xbca, 0xcc6, 0xdcf, 0xec5, 0xfcc,
            0x0cc, 0x1c5, 0x2cf, 0x3c6, 0x4ca, 0x5c3, 0x6c9, 0x7c0,
            0x950, 0x859, 0xb53, 0xa5a, 0xd56, 0xc5f, 0xf55, 0xe5c,
            0x15c, 0x055, 0x35f, 0x256, 0x55a, 0x453, 0x759, 0x650,
            0xaf0, 0xbf9, 0x8f3, 0x9fa, 0xef6, 0xfff, 0xcf5, 0xdfc,
            0x2fc, 0x3f5, 0x0ff, 0x1f6, 0x6fa, 0x7f3, 0x4f9, 0x5f0,
            0xb60, 0xa69, 0x963, 0x86a, 0xf66, 0xe6f, 0xd65, 0xc6c,
            0x36c, 0x265, 0x16f, 0x066, 0x76a, 0x663, 0x569, 0x460,
            0xca0, 0xda9, 0xea3, 0xfaa, 0x8a6, 0x9af, 0xaa5, 0xbac,
            0x4ac, 0x5a5, 0x6af, 0x7a6, 0x0aa, 0x1a3, 0x2a9, 0x3a0,
            0xd30, 0xc39, 0xf33, 0xe3a, 0x936, 0x83f, 0xb35, 0xa3c,
            0x53c, 0x435, 0x73f, 0x636, 0x13a, 0x033, 0x339, 0x230,
            0xe90, 0xf99, 0xc93, 0xd9a, 0xa96, 0xb9f, 0x895, 0x99c,
            0x69c, 0x795, 0x49f, 0x596, 0x29a, 0x393, 0x099, 0x190,
            0xf00, 0xe09, 0xd03, 0xc0a, 0xb06, 0xa0f, 0x905, 0x80c,
            0x70c, 0x605, 0x50f, 0x406, 0x30a, 0x203, 0x109, 0x000
        };

        /// <summary>
        /// For each cube index, the triangles as triples of edge numbers, ended by -1. A face with
        /// two diagonal corners below the iso value always keeps those corners apart, and no
        /// triangle side lies in a face except where the surface crosses it, so neighbouring cubes
        /// agree on their common face and the surface is closed.
        /// </summary>
        protected static readonly int[,] triTable = new int[256, 16] {
            {-1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 8, 3, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 1, 9, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {1, 8, 3, 1, 9, 8, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {1, 2, 10, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 8, 3, 1, 2, 10, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 10, 9, 0, 2, 10, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {2, 8, 3, 2, 9, 8, 2, 10, 9, -1, -1, -1, -1, -1, -1, -1},
            {2, 3, 11, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 11, 2, 0, 8, 11, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 1, 9, 2, 3, 11, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {1, 11, 2, 1, 8, 11, 1, 9, 8, -1, -1, -1, -1, -1, -1, -1},
            {1, 11, 10, 1, 3, 11, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 10, 1, 0, 11, 10, 0, 8, 11, -1, -1, -1, -1, -1, -1, -1},
            {0, 10, 9, 0, 11, 10, 0, 3, 11, -1, -1, -1, -1, -1, -1, -1},
            {8, 10, 9, 8, 11, 10, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {4, 7, 8, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 7, 3, 0, 4, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 1, 9, 4, 7, 8, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {1, 7, 3, 1, 4, 7, 1, 9, 4, -1, -1, -1, -1, -1, -1, -1},
            {1, 2, 10, 4, 7, 8, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 7, 3, 0, 4, 7, 1, 2, 10, -1, -1, -1, -1, -1, -1, -1},
            {0, 10, 9, 0, 2, 10, 4, 7, 8, -1, -1, -1, -1, -1, -1, -1},
            {2, 7, 3, 2, 4, 7, 2, 9, 4, 2, 10, 9, -1, -1, -1, -1},
            {2, 3, 11, 4, 7, 8, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 11, 2, 0, 7, 11, 0, 4, 7, -1, -1, -1, -1, -1, -1, -1},
            {0, 1, 9, 2, 3, 11, 4, 7, 8, -1, -1, -1, -1, -1, -1, -1},
            {1, 11, 2, 1, 7, 11, 1, 4, 7, 1, 9, 4, -1, -1, -1, -1},
            {1, 11, 10, 1, 3, 11, 4, 7, 8, -1, -1, -1, -1, -1, -1, -1},
            {0, 10, 1, 0, 11, 10, 0, 7, 11, 0, 4, 7, -1, -1, -1, -1},
            {0, 10, 9, 0, 11, 10, 0, 3, 11, 4, 7, 8, -1, -1, -1, -1},
            {4, 10, 9, 4, 11, 10, 4, 7, 11, -1, -1, -1, -1, -1, -1, -1},
            {4, 9, 5, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 8, 3, 4, 9, 5, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 5, 4, 0, 1, 5, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {1, 8, 3, 1, 4, 8, 1, 5, 4, -1, -1, -1, -1, -1, -1, -1},
            {1, 2, 10, 4, 9, 5, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 8, 3, 1, 2, 10, 4, 9, 5, -1, -1, -1, -1, -1, -1, -1},
            {0, 5, 4, 0, 10, 5, 0, 2, 10, -1, -1, -1, -1, -1, -1, -1},
            {2, 8, 3, 2, 4, 8, 2, 5, 4, 2, 10, 5, -1, -1, -1, -1},
            {2, 3, 11, 4, 9, 5, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 11, 2, 0, 8, 11, 4, 9, 5, -1, -1, -1, -1, -1, -1, -1},
            {0, 5, 4, 0, 1, 5, 2, 3, 11, -1, -1, -1, -1, -1, -1, -1},
            {1, 11, 2, 1, 8, 11, 1, 4, 8, 1, 5, 4, -1, -1, -1, -1},
            {1, 11, 10, 1, 3, 11, 4, 9, 5, -1, -1, -1, -1, -1, -1, -1},
            {0, 10, 1, 0, 11, 10, 0, 8, 11, 4, 9, 5, -1, -1, -1, -1},
            {0, 5, 4, 0, 10, 5, 0, 11, 10, 0, 3, 11, -1, -1, -1, -1},
            {4, 10, 5, 4, 11, 10, 4, 8, 11, -1, -1, -1, -1, -1, -1, -1},
            {5, 8, 9, 5, 7, 8, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 7, 3, 0, 5, 7, 0, 9, 5, -1, -1, -1, -1, -1, -1, -1},
            {0, 7, 8, 0, 5, 7, 0, 1, 5, -1, -1, -1, -1, -1, -1, -1},
            {1, 7, 3, 1, 5, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {1, 2, 10, 5, 8, 9, 5, 7, 8, -1, -1, -1, -1, -1, -1, -1},
            {0, 7, 3, 0, 5, 7, 0, 9, 5, 1, 2, 10, -1, -1, -1, -1},
            {0, 7, 8, 0, 5, 7, 0, 10, 5, 0, 2, 10, -1, -1, -1, -1},
            {2, 7, 3, 2, 5, 7, 2, 10, 5, -1, -1, -1, -1, -1, -1, -1},
            {2, 3, 11, 5, 8, 9, 5, 7, 8, -1, -1, -1, -1, -1, -1, -1},
            {0, 11, 2, 0, 7, 11, 0, 5, 7, 0, 9, 5, -1, -1, -1, -1},
            {0, 7, 8, 0, 5, 7, 0, 1, 5, 2, 3, 11, -1, -1, -1, -1},
            {1, 11, 2, 1, 7, 11, 1, 5, 7, -1, -1, -1, -1, -1, -1, -1},
            {1, 11, 10, 1, 3, 11, 5, 8, 9, 5, 7, 8, -1, -1, -1, -1},
            {0, 10, 1, 0, 11, 10, 0, 7, 11, 0, 5, 7, 0, 9, 5, -1},
            {0, 7, 8, 0, 5, 7, 0, 10, 5, 0, 11, 10, 0, 3, 11, -1},
            {5, 11, 10, 5, 7, 11, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {5, 10, 6, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 8, 3, 5, 10, 6, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 1, 9, 5, 10, 6, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {1, 8, 3, 1, 9, 8, 5, 10, 6, -1, -1, -1, -1, -1, -1, -1},
            {1, 6, 5, 1, 2, 6, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 8, 3, 1, 6, 5, 1, 2, 6, -1, -1, -1, -1, -1, -1, -1},
            {0, 5, 9, 0, 6, 5, 0, 2, 6, -1, -1, -1, -1, -1, -1, -1},
            {2, 8, 3, 2, 9, 8, 2, 5, 9, 2, 6, 5, -1, -1, -1, -1},
            {2, 3, 11, 5, 10, 6, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 11, 2, 0, 8, 11, 5, 10, 6, -1, -1, -1, -1, -1, -1, -1},
            {0, 1, 9, 2, 3, 11, 5, 10, 6, -1, -1, -1, -1, -1, -1, -1},
            {1, 11, 2, 1, 8, 11, 1, 9, 8, 5, 10, 6, -1, -1, -1, -1},
            {1, 6, 5, 1, 11, 6, 1, 3, 11, -1, -1, -1, -1, -1, -1, -1},
            {0, 5, 1, 0, 6, 5, 0, 11, 6, 0, 8, 11, -1, -1, -1, -1},
            {0, 5, 9, 0, 6, 5, 0, 11, 6, 0, 3, 11, -1, -1, -1, -1},
            {5, 11, 6, 5, 8, 11, 5, 9, 8, -1, -1, -1, -1, -1, -1, -1},
            {4, 7, 8, 5, 10, 6, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 7, 3, 0, 4, 7, 5, 10, 6, -1, -1, -1, -1, -1, -1, -1},
            {0, 1, 9, 4, 7, 8, 5, 10, 6, -1, -1, -1, -1, -1, -1, -1},
            {1, 7, 3, 1, 4, 7, 1, 9, 4, 5, 10, 6, -1, -1, -1, -1},
            {1, 6, 5, 1, 2, 6, 4, 7, 8, -1, -1, -1, -1, -1, -1, -1},
            {0, 7, 3, 0, 4, 7, 1, 6, 5, 1, 2, 6, -1, -1, -1, -1},
            {0, 5, 9, 0, 6, 5, 0, 2, 6, 4, 7, 8, -1, -1, -1, -1},
            {2, 7, 3, 2, 4, 7, 2, 9, 4, 2, 5, 9, 2, 6, 5, -1},
            {2, 3, 11, 4, 7, 8, 5, 10, 6, -1, -1, -1, -1, -1, -1, -1},
            {0, 11, 2, 0, 7, 11, 0, 4, 7, 5, 10, 6, -1, -1, -1, -1},
            {0, 1, 9, 2, 3, 11, 4, 7, 8, 5, 10, 6, -1, -1, -1, -1},
            {1, 11, 2, 1, 7, 11, 1, 4, 7, 1, 9, 4, 5, 10, 6, -1},
            {1, 6, 5, 1, 11, 6, 1, 3, 11, 4, 7, 8, -1, -1, -1, -1},
            {0, 5, 1, 0, 6, 5, 0, 11, 6, 0, 7, 11, 0, 4, 7, -1},
            {0, 5, 9, 0, 6, 5, 0, 11, 6, 0, 3, 11, 4, 7, 8, -1},
            {9, 6, 5, 9, 11, 6, 9, 7, 11, 9, 4, 7, -1, -1, -1, -1},
            {4, 10, 6, 4, 9, 10, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 8, 3, 4, 10, 6, 4, 9, 10, -1, -1, -1, -1, -1, -1, -1},
            {0, 6, 4, 0, 10, 6, 0, 1, 10, -1, -1, -1, -1, -1, -1, -1},
            {1, 8, 3, 1, 4, 8, 1, 6, 4, 1, 10, 6, -1, -1, -1, -1},
            {1, 4, 9, 1, 6, 4, 1, 2, 6, -1, -1, -1, -1, -1, -1, -1},
            {0, 8, 3, 1, 4, 9, 1, 6, 4, 1, 2, 6, -1, -1, -1, -1},
            {0, 6, 4, 0, 2, 6, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {2, 8, 3, 2, 4, 8, 2, 6, 4, -1, -1, -1, -1, -1, -1, -1},
            {2, 3, 11, 4, 10, 6, 4, 9, 10, -1, -1, -1, -1, -1, -1, -1},
            {0, 11, 2, 0, 8, 11, 4, 10, 6, 4, 9, 10, -1, -1, -1, -1},
            {0, 6, 4, 0, 10, 6, 0, 1, 10, 2, 3, 11, -1, -1, -1, -1},
            {1, 11, 2, 1, 8, 11, 1, 4, 8, 1, 6, 4, 1, 10, 6, -1},
            {1, 4, 9, 1, 6, 4, 1, 11, 6, 1, 3, 11, -1, -1, -1, -1},
            {1, 4, 9, 1, 6, 4, 1, 11, 6, 1, 8, 11, 1, 0, 8, -1},
            {0, 6, 4, 0, 11, 6, 0, 3, 11, -1, -1, -1, -1, -1, -1, -1},
            {4, 11, 6, 4, 8, 11, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {6, 9, 10, 6, 8, 9, 6, 7, 8, -1, -1, -1, -1, -1, -1, -1},
            {0, 7, 3, 0, 6, 7, 0, 10, 6, 0, 9, 10, -1, -1, -1, -1},
            {0, 7, 8, 0, 6, 7, 0, 10, 6, 0, 1, 10, -1, -1, -1, -1},
            {1, 7, 3, 1, 6, 7, 1, 10, 6, -1, -1, -1, -1, -1, -1, -1},
            {1, 8, 9, 1, 7, 8, 1, 6, 7, 1, 2, 6, -1, -1, -1, -1},
            {7, 2, 6, 7, 1, 2, 7, 9, 1, 7, 0, 9, 7, 3, 0, -1},
            {0, 7, 8, 0, 6, 7, 0, 2, 6, -1, -1, -1, -1, -1, -1, -1},
            {2, 7, 3, 2, 6, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {2, 3, 11, 6, 9, 10, 6, 8, 9, 6, 7, 8, -1, -1, -1, -1},
            {0, 11, 2, 0, 7, 11, 0, 6, 7, 0, 10, 6, 0, 9, 10, -1},
            {0, 7, 8, 0, 6, 7, 0, 10, 6, 0, 1, 10, 2, 3, 11, -1},
            {1, 11, 2, 1, 7, 11, 1, 6, 7, 1, 10, 6, -1, -1, -1, -1},
            {1, 8, 9, 1, 7, 8, 1, 6, 7, 1, 11, 6, 1, 3, 11, -1},
            {0, 9, 1, 6, 7, 11, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 7, 8, 0, 6, 7, 0, 11, 6, 0, 3, 11, -1, -1, -1, -1},
            {6, 7, 11, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {6, 11, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 8, 3, 6, 11, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 1, 9, 6, 11, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {1, 8, 3, 1, 9, 8, 6, 11, 7, -1, -1, -1, -1, -1, -1, -1},
            {1, 2, 10, 6, 11, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 8, 3, 1, 2, 10, 6, 11, 7, -1, -1, -1, -1, -1, -1, -1},
            {0, 10, 9, 0, 2, 10, 6, 11, 7, -1, -1, -1, -1, -1, -1, -1},
            {2, 8, 3, 2, 9, 8, 2, 10, 9, 6, 11, 7, -1, -1, -1, -1},
            {2, 7, 6, 2, 3, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 6, 2, 0, 7, 6, 0, 8, 7, -1, -1, -1, -1, -1, -1, -1},
            {0, 1, 9, 2, 7, 6, 2, 3, 7, -1, -1, -1, -1, -1, -1, -1},
            {1, 6, 2, 1, 7, 6, 1, 8, 7, 1, 9, 8, -1, -1, -1, -1},
            {1, 6, 10, 1, 7, 6, 1, 3, 7, -1, -1, -1, -1, -1, -1, -1},
            {0, 10, 1, 0, 6, 10, 0, 7, 6, 0, 8, 7, -1, -1, -1, -1},
            {0, 10, 9, 0, 6, 10, 0, 7, 6, 0, 3, 7, -1, -1, -1, -1},
            {6, 8, 7, 6, 9, 8, 6, 10, 9, -1, -1, -1, -1, -1, -1, -1},
            {4, 11, 8, 4, 6, 11, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 11, 3, 0, 6, 11, 0, 4, 6, -1, -1, -1, -1, -1, -1, -1},
            {0, 1, 9, 4, 11, 8, 4, 6, 11, -1, -1, -1, -1, -1, -1, -1},
            {1, 11, 3, 1, 6, 11, 1, 4, 6, 1, 9, 4, -1, -1, -1, -1},
            {1, 2, 10, 4, 11, 8, 4, 6, 11, -1, -1, -1, -1, -1, -1, -1},
            {0, 11, 3, 0, 6, 11, 0, 4, 6, 1, 2, 10, -1, -1, -1, -1},
            {0, 10, 9, 0, 2, 10, 4, 11, 8, 4, 6, 11, -1, -1, -1, -1},
            {3, 6, 11, 3, 4, 6, 3, 9, 4, 3, 10, 9, 3, 2, 10, -1},
            {2, 4, 6, 2, 8, 4, 2, 3, 8, -1, -1, -1, -1, -1, -1, -1},
            {0, 6, 2, 0, 4, 6, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 1, 9, 2, 4, 6, 2, 8, 4, 2, 3, 8, -1, -1, -1, -1},
            {1, 6, 2, 1, 4, 6, 1, 9, 4, -1, -1, -1, -1, -1, -1, -1},
            {1, 6, 10, 1, 4, 6, 1, 8, 4, 1, 3, 8, -1, -1, -1, -1},
            {0, 10, 1, 0, 6, 10, 0, 4, 6, -1, -1, -1, -1, -1, -1, -1},
            {10, 4, 6, 10, 8, 4, 10, 3, 8, 10, 0, 3, 10, 9, 0, -1},
            {4, 10, 9, 4, 6, 10, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {4, 9, 5, 6, 11, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 8, 3, 4, 9, 5, 6, 11, 7, -1, -1, -1, -1, -1, -1, -1},
            {0, 5, 4, 0, 1, 5, 6, 11, 7, -1, -1, -1, -1, -1, -1, -1},
            {1, 8, 3, 1, 4, 8, 1, 5, 4, 6, 11, 7, -1, -1, -1, -1},
            {1, 2, 10, 4, 9, 5, 6, 11, 7, -1, -1, -1, -1, -1, -1, -1},
            {0, 8, 3, 1, 2, 10, 4, 9, 5, 6, 11, 7, -1, -1, -1, -1},
            {0, 5, 4, 0, 10, 5, 0, 2, 10, 6, 11, 7, -1, -1, -1, -1},
            {2, 8, 3, 2, 4, 8, 2, 5, 4, 2, 10, 5, 6, 11, 7, -1},
            {2, 7, 6, 2, 3, 7, 4, 9, 5, -1, -1, -1, -1, -1, -1, -1},
            {0, 6, 2, 0, 7, 6, 0, 8, 7, 4, 9, 5, -1, -1, -1, -1},
            {0, 5, 4, 0, 1, 5, 2, 7, 6, 2, 3, 7, -1, -1, -1, -1},
            {1, 6, 2, 1, 7, 6, 1, 8, 7, 1, 4, 8, 1, 5, 4, -1},
            {1, 6, 10, 1, 7, 6, 1, 3, 7, 4, 9, 5, -1, -1, -1, -1},
            {0, 10, 1, 0, 6, 10, 0, 7, 6, 0, 8, 7, 4, 9, 5, -1},
            {0, 5, 4, 0, 10, 5, 0, 6, 10, 0, 7, 6, 0, 3, 7, -1},
            {10, 7, 6, 10, 8, 7, 10, 4, 8, 10, 5, 4, -1, -1, -1, -1},
            {5, 8, 9, 5, 11, 8, 5, 6, 11, -1, -1, -1, -1, -1, -1, -1},
            {0, 11, 3, 0, 6, 11, 0, 5, 6, 0, 9, 5, -1, -1, -1, -1},
            {0, 11, 8, 0, 6, 11, 0, 5, 6, 0, 1, 5, -1, -1, -1, -1},
            {1, 11, 3, 1, 6, 11, 1, 5, 6, -1, -1, -1, -1, -1, -1, -1},
            {1, 2, 10, 5, 8, 9, 5, 11, 8, 5, 6, 11, -1, -1, -1, -1},
            {0, 11, 3, 0, 6, 11, 0, 5, 6, 0, 9, 5, 1, 2, 10, -1},
            {0, 11, 8, 0, 6, 11, 0, 5, 6, 0, 10, 5, 0, 2, 10, -1},
            {3, 6, 11, 3, 5, 6, 3, 10, 5, 3, 2, 10, -1, -1, -1, -1},
            {2, 5, 6, 2, 9, 5, 2, 8, 9, 2, 3, 8, -1, -1, -1, -1},
            {0, 6, 2, 0, 5, 6, 0, 9, 5, -1, -1, -1, -1, -1, -1, -1},
            {8, 2, 3, 8, 6, 2, 8, 5, 6, 8, 1, 5, 8, 0, 1, -1},
            {1, 6, 2, 1, 5, 6, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {6, 9, 5, 6, 8, 9, 6, 3, 8, 6, 1, 3, 6, 10, 1, -1},
            {0, 10, 1, 0, 6, 10, 0, 5, 6, 0, 9, 5, -1, -1, -1, -1},
            {0, 3, 8, 5, 6, 10, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {5, 6, 10, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {5, 11, 7, 5, 10, 11, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 8, 3, 5, 11, 7, 5, 10, 11, -1, -1, -1, -1, -1, -1, -1},
            {0, 1, 9, 5, 11, 7, 5, 10, 11, -1, -1, -1, -1, -1, -1, -1},
            {1, 8, 3, 1, 9, 8, 5, 11, 7, 5, 10, 11, -1, -1, -1, -1},
            {1, 7, 5, 1, 11, 7, 1, 2, 11, -1, -1, -1, -1, -1, -1, -1},
            {0, 8, 3, 1, 7, 5, 1, 11, 7, 1, 2, 11, -1, -1, -1, -1},
            {0, 5, 9, 0, 7, 5, 0, 11, 7, 0, 2, 11, -1, -1, -1, -1},
            {2, 8, 3, 2, 9, 8, 2, 5, 9, 2, 7, 5, 2, 11, 7, -1},
            {2, 5, 10, 2, 7, 5, 2, 3, 7, -1, -1, -1, -1, -1, -1, -1},
            {0, 10, 2, 0, 5, 10, 0, 7, 5, 0, 8, 7, -1, -1, -1, -1},
            {0, 1, 9, 2, 5, 10, 2, 7, 5, 2, 3, 7, -1, -1, -1, -1},
            {2, 5, 10, 2, 7, 5, 2, 8, 7, 2, 9, 8, 2, 1, 9, -1},
            {1, 7, 5, 1, 3, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 5, 1, 0, 7, 5, 0, 8, 7, -1, -1, -1, -1, -1, -1, -1},
            {0, 5, 9, 0, 7, 5, 0, 3, 7, -1, -1, -1, -1, -1, -1, -1},
            {5, 8, 7, 5, 9, 8, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {4, 11, 8, 4, 10, 11, 4, 5, 10, -1, -1, -1, -1, -1, -1, -1},
            {0, 11, 3, 0, 10, 11, 0, 5, 10, 0, 4, 5, -1, -1, -1, -1},
            {0, 1, 9, 4, 11, 8, 4, 10, 11, 4, 5, 10, -1, -1, -1, -1},
            {3, 10, 11, 3, 5, 10, 3, 4, 5, 3, 9, 4, 3, 1, 9, -1},
            {1, 4, 5, 1, 8, 4, 1, 11, 8, 1, 2, 11, -1, -1, -1, -1},
            {11, 1, 2, 11, 5, 1, 11, 4, 5, 11, 0, 4, 11, 3, 0, -1},
            {5, 8, 4, 5, 11, 8, 5, 2, 11, 5, 0, 2, 5, 9, 0, -1},
            {2, 11, 3, 4, 5, 9, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {2, 5, 10, 2, 4, 5, 2, 8, 4, 2, 3, 8, -1, -1, -1, -1},
            {0, 10, 2, 0, 5, 10, 0, 4, 5, -1, -1, -1, -1, -1, -1, -1},
            {0, 1, 9, 2, 5, 10, 2, 4, 5, 2, 8, 4, 2, 3, 8, -1},
            {2, 5, 10, 2, 4, 5, 2, 9, 4, 2, 1, 9, -1, -1, -1, -1},
            {1, 4, 5, 1, 8, 4, 1, 3, 8, -1, -1, -1, -1, -1, -1, -1},
            {0, 5, 1, 0, 4, 5, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {5, 8, 4, 5, 3, 8, 5, 0, 3, 5, 9, 0, -1, -1, -1, -1},
            {4, 5, 9, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {4, 11, 7, 4, 10, 11, 4, 9, 10, -1, -1, -1, -1, -1, -1, -1},
            {0, 8, 3, 4, 11, 7, 4, 10, 11, 4, 9, 10, -1, -1, -1, -1},
            {0, 7, 4, 0, 11, 7, 0, 10, 11, 0, 1, 10, -1, -1, -1, -1},
            {1, 8, 3, 1, 4, 8, 1, 7, 4, 1, 11, 7, 1, 10, 11, -1},
            {1, 4, 9, 1, 7, 4, 1, 11, 7, 1, 2, 11, -1, -1, -1, -1},
            {0, 8, 3, 1, 4, 9, 1, 7, 4, 1, 11, 7, 1, 2, 11, -1},
            {0, 7, 4, 0, 11, 7, 0, 2, 11, -1, -1, -1, -1, -1, -1, -1},
            {2, 8, 3, 2, 4, 8, 2, 7, 4, 2, 11, 7, -1, -1, -1, -1},
            {2, 9, 10, 2, 4, 9, 2, 7, 4, 2, 3, 7, -1, -1, -1, -1},
            {2, 9, 10, 2, 4, 9, 2, 7, 4, 2, 8, 7, 2, 0, 8, -1},
            {4, 3, 7, 4, 2, 3, 4, 10, 2, 4, 1, 10, 4, 0, 1, -1},
            {1, 10, 2, 4, 8, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {1, 4, 9, 1, 7, 4, 1, 3, 7, -1, -1, -1, -1, -1, -1, -1},
            {1, 4, 9, 1, 7, 4, 1, 8, 7, 1, 0, 8, -1, -1, -1, -1},
            {0, 7, 4, 0, 3, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {4, 8, 7, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {8, 10, 11, 8, 9, 10, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 11, 3, 0, 10, 11, 0, 9, 10, -1, -1, -1, -1, -1, -1, -1},
            {0, 11, 8, 0, 10, 11, 0, 1, 10, -1, -1, -1, -1, -1, -1, -1},
            {1, 11, 3, 1, 10, 11, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {1, 8, 9, 1, 11, 8, 1, 2, 11, -1, -1, -1, -1, -1, -1, -1},
            {11, 1, 2, 11, 9, 1, 11, 0, 9, 11, 3, 0, -1, -1, -1, -1},
            {0, 11, 8, 0, 2, 11, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {2, 11, 3, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {2, 9, 10, 2, 8, 9, 2, 3, 8, -1, -1, -1, -1, -1, -1, -1},
            {0, 10, 2, 0, 9, 10, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {8, 2, 3, 8, 10, 2, 8, 1, 10, 8, 0, 1, -1, -1, -1, -1},
            {1, 10, 2, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {1, 8, 9, 1, 3, 8, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 9, 1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {0, 3, 8, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1},
            {-1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1}
        };

        #endregion

        #region fields

        /// <summary>
        /// Set when a property changed, so the next Execute recomputes the surface.
        /// </summary>
        protected bool paramsChanged = true;
        /// <summary>
        /// The last computed surface, sent on "Out".
        /// </summary>
        protected TriangleMesh mesh;
        /// <summary>
        /// Triangles of the surface, as indices into pts.
        /// </summary>
        protected List<Triangle> indices;
        /// <summary>
        /// Point indices of the edges of the current cell.
        /// </summary>
        protected int[] indexList;
        /// <summary>
        /// Set by Initialize to min + (max − min) × percent / 100, in the volume's own units.
        /// </summary>
        protected double isoValue;
        /// <summary>
        /// Tells which of dataI and dataD holds the volume; DecomposeVolumeIntoCubes reads values
        /// through it.
        /// </summary>
        protected ValueDataType valueDataType;
        /// <summary>
        /// Volume values, indexed [x, y, z]; the one that matches valueDataType is set.
        /// </summary>
        protected Integer[, ,] dataI;
        /// <summary>
        /// Set for Scalar volumes; null when the volume is Integer or after CreateOutput.
        /// </summary>
        protected Scalar[, ,] dataD;
        /// <summary>
        /// Number of points along each axis of the volume.
        /// </summary>
        protected int[] size;
        /// <summary>
        /// Reset to null by both Initialize and CreateOutput.
        /// </summary>
        protected Cube previousCube;
        /// <summary>
        /// Interpolated vertices of the edges of the current cell.
        /// </summary>
        protected Vertex[] vertList;
        /// <summary>
        /// Points of the surface.
        /// </summary>
        protected List<Vertex> pts;
        /// <summary>
        /// Per axis, the number of cells per unit of length (cell count / extent), which turns a
        /// difference between neighbouring points into a derivative along the grid's axis.
        /// </summary>
        protected double[] inverseDistortion;
        /// <summary>
        /// When true, a surface point is placed on its edge by the values of the ends; otherwise it
        /// lies in the middle of the edge.
        /// </summary>
        protected bool linearInterpolation = true;

        /// <summary>
        /// Percent of the value range; the default of 50 puts the iso value halfway between the
        /// smallest and largest volume values.
        /// </summary>
        private double threshold = 50;
        private string pointAttributeName = "Values";
        /// <summary>
        /// The grid's lower corner; each surface point's position is measured from here.
        /// </summary>
        private double[] mins;
        /// <summary>
        /// The distance between neighbouring grid points along each axis, in the grid's
        /// coordinates.
        /// </summary>
        private double[] cellSize;

        /// <summary>
        /// Offsets of the eight corners of a cell from its lowest corner.
        /// </summary>
        private static readonly int[,] cornerOffsets = new int[8, 3] {
            {0, 0, 0}, {1, 0, 0}, {1, 1, 0}, {0, 1, 0},
            {0, 0, 1}, {1, 0, 1}, {1, 1, 1}, {0, 1, 1}
        };

        #endregion

        #region constructors

        /// <summary>
        /// The volume port is required. The threshold port is added with false, and Initialize
        /// checks its link before reading it, so leaving it unconnected falls back to the Threshold
        /// property. The mesh goes out on "Out".
        /// </summary>
        protected IsoSurfaceExtractor()
        {
            AddInPort("InRegGridND", typeof(RegGridND));
            AddInPort("InThreshold", typeof(Scalar), false);
            AddOutPort("Out", typeof(TriangleMesh));
        }

        #endregion

        #region methods

        /// <summary>
        /// Collects the garbage at once, so that the arrays of a volume no longer used are freed
        /// before the next large one is allocated.
        /// </summary>
        public static void GCClean()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The second collection frees objects whose finalizers ran during
            // WaitForPendingFinalizers.
            GC.Collect();
        }

        /// <summary>
        /// Computes the surface of the input volume into mesh.
        /// </summary>
        protected virtual void ComputeIsoSurface()
        {
            // The order matters: Decompose reads the state Initialize sets, and CreateOutput
            // clears that state.
            Initialize();
            DecomposeVolumeIntoCubes();
            CreateOutput();
            // Cleared only after all three steps succeed, so an exception leaves paramsChanged set
            // and the next run recomputes.
            paramsChanged = false;
        }

        /// <summary>
        /// Reads the volume and the threshold and sets up the working state.
        /// </summary>
        protected virtual void Initialize()
        {
            RegGridND grid = (RegGridND)GetInput("InRegGridND");
            // The attribute must be a rank-3 array indexed [x, y, z]; anything else stops the run
            // with a FennoniaException before any state changes.
            FennoniaArray values = grid.GetPointAttrs(pointAttributeName);
            if (values == null || values.Rank != 3)
                throw new FennoniaException(this, "The input grid needs a 3D point attribute \"" + pointAttributeName + "\".");
            // size holds the number of grid points per axis and drives both the cell loops and the
            // index decoding in Neighbours.
            size = values.Lengths;

            // Starting from the extreme doubles lets the first value set both bounds.
            double min = double.MaxValue;
            double max = double.MinValue;
            // Exactly one of dataI and dataD is kept and the other is set to null, so a previous
            // run's array cannot be read by mistake.
            if (values.ElemType == typeof(Integer))
            {
                valueDataType = ValueDataType.Integer;
                dataI = (Integer[, ,])values.Array;
                dataD = null;
                // A foreach over a multidimensional array visits every element, so min and max
                // cover the whole volume.
                foreach (Integer v in dataI)
                {
                    if (v.Value < min) min = v.Value;
                    if (v.Value > max) max = v.Value;
                }
            }
            else if (values.ElemType == typeof(Scalar))
            {
                valueDataType = ValueDataType.Scalar;
                dataD = (Scalar[, ,])values.Array;
                dataI = null;
                foreach (Scalar v in dataD)
                {
                    if (v.Value < min) min = v.Value;
                    if (v.Value > max) max = v.Value;
                }
            }
            else
                throw new FennoniaException(this, "Point attribute \"" + pointAttributeName + "\" must hold Integer or Scalar values.");

            double percent = threshold;
            // A connected threshold port overrides the property for this run only; the Threshold
            // property itself is not changed.
            if (GetInPort("InThreshold").Link != null)
                percent = ((Scalar)GetInput("InThreshold")).Value;
            // With min 10, max 30 and 25 percent, isoValue = 10 + 20 × 0.25 = 15. When every value
            // is equal the result is min, whatever the percent. Percents outside 0..100 put the
            // iso value outside the data, so each cell's corners all fall on one side and get cube
            // index 0 or 255, whose table rows hold no triangles.
            isoValue = min + (max - min) * percent / 100.0;

            // The grid's Dimensions, not the attribute lengths, set the cell spacing.
            int[] dimensions = grid.Dimensions;
            mins = grid.Mins;
            cellSize = new double[3];
            inverseDistortion = new double[3];
            for (int a = 0; a < 3; a++)
            {
                // With Mins 0, Maxs 10 and 5 along an axis, the spacing is 2 and inverseDistortion
                // is 0.5.
                cellSize[a] = (grid.Maxs[a] - mins[a]) / dimensions[a];
                inverseDistortion[a] = 1.0 / cellSize[a];
            }

            // The working collections are fresh each run, so points and triangles from an earlier
            // volume never carry over.
            pts = new List<Vertex>();
            indices = new List<Triangle>();
            // One slot per cell edge, 0-11 as numbered in edgeTable.
            vertList = new Vertex[12];
            previousCube = null;
        }

        /// <summary>
        /// Walks the cells of the volume and hands each one to GenerateTriangles.
        /// </summary>
        protected virtual void DecomposeVolumeIntoCubes()
        {
            // The same Cube object is refilled for every cell, so after GenerateTriangles returns
            // its corners describe only the cell just passed; anything needed later has to be
            // copied out.
            Cube cube = new Cube();
            // A volume of n points per axis has n − 1 cells along it; a 3×3×3 volume gives 8
            // cells, and an axis with a single point gives none.
            for (int k = 0; k < size[2] - 1; k++)
            {
                // Progress is reported once per z slice, before the slice is done: for 5 points in
                // z it reports 0, 0.25, 0.5 and 0.75.
                ProgressInfo((double)k / (size[2] - 1));
                for (int j = 0; j < size[1] - 1; j++)
                    for (int i = 0; i < size[0] - 1; i++)
                    {
                        // The corners follow cornerOffsets, which is the corner order that Cube
                        // and the edge and triangle tables assume.
                        for (int c = 0; c < 8; c++)
                        {
                            int x = i + cornerOffsets[c, 0];
                            int y = j + cornerOffsets[c, 1];
                            int z = k + cornerOffsets[c, 2];
                            Vertex v = cube.p[c];
                            // The linear index is x-fastest; with size {4, 5, 6}, the point (2, 3,
                            // 1) gets 2 + 4 × (3 + 5 × 1) = 34, which Neighbours decodes back to
                            // (2, 3, 1).
                            v.index = x + size[0] * (y + size[1] * z);
                            // Reads from whichever array Initialize kept for the volume's element
                            // type.
                            v.value = valueDataType == ValueDataType.Integer ? dataI[x, y, z].Value : dataD[x, y, z].Value;
                            // Grid index becomes position: with mins 0 and spacing 2, index 3 lies
                            // at 6.
                            v.point = new Point3D(mins[0] + cellSize[0] * x, mins[1] + cellSize[1] * y, mins[2] + cellSize[2] * z);
                        }
                        // i, j and k are the cell's lowest corner, which the subclass needs to
                        // locate neighbouring points in the volume.
                        GenerateTriangles(cube, i, j, k);
                    }
            }
        }

        /// <summary>
        /// Adds the triangles of one cell, whose lowest corner is the grid point (i, j, k).
        /// </summary>
        protected abstract void GenerateTriangles(Cube cube, int i, int j, int k);

        /// <summary>
        /// Builds mesh from pts and indices and lets go of the volume.
        /// </summary>
        protected virtual void CreateOutput()
        {
            mesh = new TriangleMesh();
            // The point and normal arrays share an index, so normal i belongs to point i, and the
            // triangle indices from GenerateTriangles refer to the same positions.
            UniformDataArray points = new UniformDataArray(typeof(Point3D), pts.Count);
            UniformDataArray normals = new UniformDataArray(typeof(Normal3D), pts.Count);
            for (int i = 0; i < pts.Count; i++)
            {
                points[i] = pts[i].point;
                normals[i] = pts[i].normal;
            }
            mesh.Points = points;
            // The cells are stored under the type name "Triangle" and the normals under
            // "Normal3D".
            mesh.AddCells(typeof(Triangle).Name, UniformDataArray.FromList(indices));
            mesh.AddPointAttrs(typeof(Normal3D).Name, normals);

            // Dropping these references lets the volume and working lists be collected, as GCClean
            // does. The mesh stays, but no cell can be processed again until Initialize runs.
            pts = null;
            indices = null;
            vertList = null;
            previousCube = null;
            dataI = null;
            dataD = null;
        }

        /// <summary>
        /// Normal at a grid point of an Integer volume: the negative gradient, by central
        /// differences inside the volume and one-sided ones on its border, in steps of one point.
        /// </summary>
        protected Normal3D CalcNormalI(Vertex v, Integer[, ,] data, int[] size)
        {
            int x, y, z, x0, x1, y0, y1, z0, z1;
            // Works from v.index alone, so only the vertex's index has to be set.
            Neighbours(v, size, out x, out y, out z, out x0, out x1, out y0, out y1, out z0, out z1);
            // Casting the difference to double before dividing keeps the division in floating
            // point. Values 4 at x−1 and 10 at x+1 give (4 − 10) / 2 = −3, pointing towards lower
            // values. On a border, the divisor is 1 and the point itself stands in for the missing
            // neighbour.
            return new Normal3D((double)(data[x0, y, z].Value - data[x1, y, z].Value) / (x1 - x0),
                                (double)(data[x, y0, z].Value - data[x, y1, z].Value) / (y1 - y0),
                                (double)(data[x, y, z0].Value - data[x, y, z1].Value) / (z1 - z0));
        }

        /// <summary>
        /// Normal at a grid point of a Scalar volume, computed as in CalcNormalI.
        /// </summary>
        protected Normal3D CalcNormalD(Vertex v, Scalar[, ,] data, int[] size)
        {
            int x, y, z, x0, x1, y0, y1, z0, z1;
            Neighbours(v, size, out x, out y, out z, out x0, out x1, out y0, out y1, out z0, out z1);
            // The same central and one-sided differences as CalcNormalI, on Scalar values, so no
            // cast is needed.
            return new Normal3D((data[x0, y, z].Value - data[x1, y, z].Value) / (x1 - x0),
                                (data[x, y0, z].Value - data[x, y1, z].Value) / (y1 - y0),
                                (data[x, y, z0].Value - data[x, y, z1].Value) / (z1 - z0));
        }

        private static void Neighbours(Vertex v, int[] size, out int x, out int y, out int z,
            out int x0, out int x1, out int y0, out int y1, out int z0, out int z1)
        {
            // Reverses the x-fastest index from DecomposeVolumeIntoCubes: with size {4, 5, 6},
            // index 34 gives x = 34 % 4 = 2, y = (34 / 4) % 5 = 3 and z = 34 / 20 = 1.
            x = v.index % size[0];
            y = (v.index / size[0]) % size[1];
            z = v.index / (size[0] * size[1]);
            // Each neighbour is clamped to the grid, so a point at x = 0 uses itself and x + 1,
            // and the last point uses x − 1 and itself.
            x0 = x > 0 ? x - 1 : x;
            x1 = x < size[0] - 1 ? x + 1 : x;
            y0 = y > 0 ? y - 1 : y;
            y1 = y < size[1] - 1 ? y + 1 : y;
            z0 = z > 0 ? z - 1 : z;
            z1 = z < size[2] - 1 ? z + 1 : z;
        }

        /// <summary>
        /// The surface point on the edge from a to b. Its normal is interpolated the same way,
        /// turned from steps of points into the grid's axes by inverseDistortion and normalized.
        /// </summary>
        protected Vertex Interpolate(Vertex a, Vertex b, double isoValue, double[] inverseDistortion, bool linearInterpolation)
        {
            // The edge is crossed, so one end lies below the iso value and the other does not:
            // the two values differ.
            double t = linearInterpolation ? (isoValue - a.value) / (b.value - a.value) : 0.5;
            // A new Vertex is created for every call, so surface points never share the cube's
            // corner objects.
            Vertex v = new Vertex();
            v.value = isoValue;
            // With values 10 and 30, an iso value of 15 and points at x = 0 and x = 2, t = 0.25
            // and the point lands at x = 0.5; with linearInterpolation off it lands at x = 1.
            v.point = a.point + t * (b.point - a.point);
            // a.normal and b.normal are read as they are; this method does not compute them. The
            // interpolated normal holds differences per grid step, and multiplying by
            // inverseDistortion turns them into per-unit derivatives: with spacing (1, 2, 1), (1,
            // 1, 0) becomes (1, 0.5, 0) before normalizing.
            Normal3D n = new Normal3D((a.normal.Nx + t * (b.normal.Nx - a.normal.Nx)) * inverseDistortion[0],
                                      (a.normal.Ny + t * (b.normal.Ny - a.normal.Ny)) * inverseDistortion[1],
                                      (a.normal.Nz + t * (b.normal.Nz - a.normal.Nz)) * inverseDistortion[2]);
            n.Normalize();
            v.normal = n;
            return v;
        }

        #endregion

        #region properties

        /// <summary>
        /// Iso value, in percent of the range of the volume's values.
        /// </summary>
        [Description("Iso-surface threshold in percent of the range of the volume's values (0 = smallest, 100 = largest). A value on the InThreshold port overrides it.")]
        public double Threshold
        {
            get { return threshold; }
            set
            {
                // Setting paramsChanged makes the next Execute recompute, even when the same value
                // is assigned again.
                threshold = value;
                paramsChanged = true;
            }
        }

        [Description("When true, surface points are placed on the cell edges by linear interpolation of the values; otherwise in the middle of the edges.")]
        public bool LinearInterpolation
        {
            get { return linearInterpolation; }
            set
            {
                // Only the placement of surface points along their edges changes; the triangles
                // chosen for each cell stay the same.
                linearInterpolation = value;
                paramsChanged = true;
            }
        }

        [Description("Name of the RegGridND point attribute holding the volume values. Default set to \"Values\"")]
        public string PointAttributeName
        {
            get { return pointAttributeName; }
            set
            {
                // The name is looked up again in Initialize on the next run; a missing or non-3D
                // attribute only fails there.
                pointAttributeName = value;
                paramsChanged = true;
            }
        }

        #endregion
    }
}
