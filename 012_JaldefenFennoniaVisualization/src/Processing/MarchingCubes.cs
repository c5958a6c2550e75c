/*
 * Extracts a triangle mesh at an iso value from volume data with the marching cubes scheme,
 * building on the cube walk of its base extractor. For each cube handed to GenerateTriangles it
 * forms an 8-bit corner mask, looks up which of the 12 edges the surface crosses, places or reuses
 * one vertex per crossed edge, and appends triangles from the triangle table. A dictionary keyed
 * by the grid indices of an edge's two ends lets neighbouring cubes share vertices; Initialize
 * creates it before a run and CreateOutput drops it and resets the vertex counter afterwards.
 */
using System.Collections.Generic;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;


namespace Jaldefen.Fennonia.Visualization.Processing
{
    /// <summary>
    /// Module Marching Cubes implement create triangle mesh (UnstrGrid) from volume data 
    /// represented as RegGridND.
    /// </summary>
    /// <remarks>
	/// This module implemets marching cube function created from this <seealso href="http://www2.imm.dtu.dk/image/mrimpl/cube2.html"/>. 
    /// </remarks> 
    [PortInfo("InThreshold", "This value defines iso-surface threshold (in percents).\nNon-required input port.")]
    [PortInfo("InRegGridND",
              "Input volume data.")]
    [PortInfo("Out", "Output data - triangle mesh.")]
    public class MarchingCubes : IsoSurfaceExtractor
    {
        #region private attributes

        /// <summary>
        /// Bit n is set when corner n lies below the iso value; the mask indexes both lookup
        /// tables.
        /// </summary>
        private int cubeIndex;
        /// <summary>
        /// Index the next newly created vertex receives; incremented once per new entry in dict.
        /// </summary>
        private int hashIndex;
        /// <summary>
        /// Reused key for the edge currently being looked up.
        /// </summary>
        private Line edge;
        
        /// <summary>
        /// Maps a cube edge, given by its two grid vertex indices, to the index of the vertex
        /// already placed on it.
        /// </summary>
        private Dictionary<Line, int> dict;

        #endregion

        #region contructors

        /// <summary>
        /// Constructor of MarchingCubes
        /// </summary>
        public MarchingCubes()
            : base()
        {
            
        }

        #endregion

        /// <summary>
        /// Execute of MarchingCubes module
        /// </summary>
        public override void Execute()
        {
            // Progress starts at 0 on every call; CreateOutput reports 1.0 when a computation
            // finishes.
            ProgressInfo(0.0);
            if (!IsAllDataSame() || paramsChanged)
            {
                ComputeIsoSurface();
                //SetPorts
                SetOutput("Out",mesh);

            }
            else
            { 
                //Already have current results
                SetOutput("Out", mesh, true);
                GCClean();
            }
        }

        protected override void ComputeIsoSurface()
        {
            base.ComputeIsoSurface();
        }

        /// <summary>
        /// indexList has one slot per cube edge and holds, for the current cube, the output index
        /// of the vertex on that edge.
        /// </summary>
        protected override void Initialize()
        {
            dict = null;
            base.Initialize();
            indexList = new int[12];
            dict = new Dictionary<Line, int>();
        }

        protected override void DecomposeVolumeIntoCubes()
        {
            base.DecomposeVolumeIntoCubes();
        }

        /// <summary>
        /// Only Integer and Scalar volumes produce triangles; other value types leave the cube
        /// untouched, and the grid position i, j, k is not used here.
        /// </summary>
        protected override void GenerateTriangles(Cube cube, int i, int j, int k)
        {
            if (valueDataType == ValueDataType.Integer)
                GenerateTrianglesI(cube);
            else
                if (valueDataType == ValueDataType.Scalar)
                    GenerateTrianglesD(cube);
        }

        protected void GenerateTrianglesI(Cube cube)
        {
            cubeIndex = 0;
            // Example: if only corners 0 and 3 are below the iso value, cubeIndex is 1 | 8 = 9.
            if (cube.p[0].value < isoValue) cubeIndex |= 1;
            if (cube.p[1].value < isoValue) cubeIndex |= 2;
            if (cube.p[2].value < isoValue) cubeIndex |= 4;
            if (cube.p[3].value < isoValue) cubeIndex |= 8;
            if (cube.p[4].value < isoValue) cubeIndex |= 16;
            if (cube.p[5].value < isoValue) cubeIndex |= 32;
            if (cube.p[6].value < isoValue) cubeIndex |= 64;
            if (cube.p[7].value < isoValue) cubeIndex |= 128;

            // Cube is entirely in or out of the surface 
            if (edgeTable[cubeIndex] == 0)
                return;

            //Calc normal
            for (int i = 0; i < 8; i++)
                cube.p[i].normal = CalcNormalI(cube.p[i], dataI, this.size);


            //Swap cubes..
            previousCube = cube;

            // Find the vertices where the surface intersects the cube
            if ((edgeTable[cubeIndex] & 1) != 0)
                GetIndex(0, cube.p[0], cube.p[1]);
            // Edges 0-3 run round corners 0-3, edges 4-7 round corners 4-7, and edges 8-11 link
            // corner n to corner n + 4; bit n of the edge mask enables edge n.
            if ((edgeTable[cubeIndex] & 2) != 0)
                GetIndex(1, cube.p[1], cube.p[2]);
            if ((edgeTable[cubeIndex] & 4) != 0)
                GetIndex(2, cube.p[2], cube.p[3]);
            if ((edgeTable[cubeIndex] & 8) != 0)
                GetIndex(3, cube.p[3], cube.p[0]);
            if ((edgeTable[cubeIndex] & 16) != 0)
                GetIndex(4, cube.p[4], cube.p[5]);
            if ((edgeTable[cubeIndex] & 32) != 0)
                GetIndex(5, cube.p[5], cube.p[6]);
            if ((edgeTable[cubeIndex] & 64) != 0)
                GetIndex(6, cube.p[6], cube.p[7]);
            if ((edgeTable[cubeIndex] & 128) != 0)
                GetIndex(7, cube.p[7], cube.p[4]);
            if ((edgeTable[cubeIndex] & 256) != 0)
                GetIndex(8, cube.p[0], cube.p[4]);
            if ((edgeTable[cubeIndex] & 512) != 0)
                GetIndex(9, cube.p[1], cube.p[5]);
            if ((edgeTable[cubeIndex] & 1024) != 0)
                GetIndex(10, cube.p[2], cube.p[6]);
            if ((edgeTable[cubeIndex] & 2048) != 0)
                GetIndex(11, cube.p[3], cube.p[7]);

            // Create the triangle 
            for (int i = 0; triTable[cubeIndex, i] != -1 ; i += 3)
            {
                // Each triangle table row lists edge numbers in groups of three and ends with -1;
                // indexList turns them into the output vertex indices filled in just above.
                indices.Add(new Triangle(indexList[triTable[cubeIndex, i]], indexList[triTable[cubeIndex, i + 1]],
                                         indexList[triTable[cubeIndex, i + 2]]));
            }

        }

        /// <summary>
        /// Same steps as GenerateTrianglesI, but normals come from the scalar volume through
        /// CalcNormalD.
        /// </summary>
        protected void GenerateTrianglesD(Cube cube)
        {
            cubeIndex = 0;
            if (cube.p[0].value < isoValue) cubeIndex |= 1;
            if (cube.p[1].value < isoValue) cubeIndex |= 2;
            if (cube.p[2].value < isoValue) cubeIndex |= 4;
            if (cube.p[3].value < isoValue) cubeIndex |= 8;
            if (cube.p[4].value < isoValue) cubeIndex |= 16;
            if (cube.p[5].value < isoValue) cubeIndex |= 32;
            if (cube.p[6].value < isoValue) cubeIndex |= 64;
            if (cube.p[7].value < isoValue) cubeIndex |= 128;

            // Cube is entirely in or out of the surface 
            if (edgeTable[cubeIndex] == 0)
                return;

            //Calc normal
            for (int i = 0; i < 8; i++)
                cube.p[i].normal = CalcNormalD(cube.p[i], dataD, this.size);

            //Swap cubes..
            previousCube = cube;

            // Find the vertices where the surface intersects the cube
            if ((edgeTable[cubeIndex] & 1) != 0)
                GetIndex(0, cube.p[0], cube.p[1]);
            if ((edgeTable[cubeIndex] & 2) != 0)
                GetIndex(1, cube.p[1], cube.p[2]);
            if ((edgeTable[cubeIndex] & 4) != 0)
                GetIndex(2, cube.p[2], cube.p[3]);
            if ((edgeTable[cubeIndex] & 8) != 0)
                GetIndex(3, cube.p[3], cube.p[0]);
            if ((edgeTable[cubeIndex] & 16) != 0)
                GetIndex(4, cube.p[4], cube.p[5]);
            if ((edgeTable[cubeIndex] & 32) != 0)
                GetIndex(5, cube.p[5], cube.p[6]);
            if ((edgeTable[cubeIndex] & 64) != 0)
                GetIndex(6, cube.p[6], cube.p[7]);
            if ((edgeTable[cubeIndex] & 128) != 0)
                GetIndex(7, cube.p[7], cube.p[4]);
            if ((edgeTable[cubeIndex] & 256) != 0)
                GetIndex(8, cube.p[0], cube.p[4]);
            if ((edgeTable[cubeIndex] & 512) != 0)
                GetIndex(9, cube.p[1], cube.p[5]);
            if ((edgeTable[cubeIndex] & 1024) != 0)
                GetIndex(10, cube.p[2], cube.p[6]);
            if ((edgeTable[cubeIndex] & 2048) != 0)
                GetIndex(11, cube.p[3], cube.p[7]);

            // Create the triangle 
            for (int i = 0; triTable[cubeIndex, i] != -1; i += 3)
            {
                indices.Add(new Triangle(indexList[triTable[cubeIndex, i]], indexList[triTable[cubeIndex, i + 1]],indexList[triTable[cubeIndex, i + 2]]));
            }

        }


        private void GetIndex(int index, Vertex a, Vertex b)
        {
            
            // A crossed edge always has one end below and one at or above the iso value, so the
            // two values differ and ordering by value yields the same key whichever cube or
            // argument order reaches the edge.
            if (a.value < b.value)
            {
                edge.V1 = a.index;
                edge.V2 = b.index;
            }
            else
            {
                edge.V1 = b.index;
                edge.V2 = a.index;
            }

            // -1 means no neighbouring cube has placed a vertex on this edge yet.
            indexList[index] = FindPointIndex(edge);
            if (indexList[index] == -1)
            {
                // Interpolate the vertex where the surface intersects the line between the two points
                vertList[index] = Interpolate(a, b, isoValue,inverseDistortion,linearInterpolation);
                // The dictionary entry, the point list and hashIndex advance together, so the
                // stored index equals the new point's position in pts when pts was empty at the
                // last counter reset.
                dict.Add(edge, hashIndex);
                pts.Add(vertList[index]);
                indexList[index] = hashIndex;
                hashIndex++;
            }
        }

        private int FindPointIndex(Line edge)
        {
            int result;
            if (dict.TryGetValue(edge , out result))
                return result;
            return -1;
        }

        /// <summary>
        /// Create output mesh (UnstrGrid) from verts and indicies
        /// </summary>
        protected override void CreateOutput()
        {
            base.CreateOutput();
            // Resetting the counter and dropping dict here pairs with Initialize, which creates a
            // fresh dictionary for the next run.
            hashIndex = 0;
            dict = null;
            GCClean();
            ProgressInfo(1.0);
        }

    }
}
