/*
 * Collects vertices, cells, normals and neighbour data into fixed-size arrays filled by index,
 * then assembles them into a Mesh on demand. The constructor sizes every array from the vertex and
 * cell counts. The Add methods write single entries and raise flags for optional data, and GetMesh
 * reads those flags to decide which arrays to attach. Cells start as triangles or polygons
 * depending on the constructor argument, and the first AddPolygon switches the whole cell array to
 * polygons. GetMesh should come after all Add calls, because it builds the mesh once and then
 * keeps returning it.
 */
using System;
using System.Collections.Generic;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Loaders
{
    /// <summary>
    /// This helper struct stores name and type of property of Vertex.
    /// </summary>
    internal struct PropertyInfo
    {
        /// <summary>
        /// Name of property
        /// </summary>
        public String name;
        /// <summary>
        /// Type of property
        /// </summary>
        public Type type;

        /// <summary>
        /// Construct of PropertiInfo.
        /// </summary>
        /// <param name="name">name of property</param>
        public PropertyInfo(String name, Type type)
        {
            this.name = name;
            this.type = type;
        }
    }

    public class DataSet
    {
        #region variables - data
        /// <summary>
        /// Counts fixed at construction; every array below is sized from one of them, and indices
        /// passed to the Add methods must stay below it.
        /// </summary>
        private Int32 numberOfCells;
        private Int32 numberOfVertices;
        private Mesh mesh;
        private UniformDataArray verticesArray;
        private UniformDataArray cellArray;
        private UniformDataArray verticesNormalsArray;
        private UniformDataArray cellNormalsArray;
        private UniformDataArray cellNeighboursArray;
        /// <summary>
        /// Set by the first AddPolygon; GetMesh then registers the cells as polygons, and
        /// AddTriangle wraps new triangles as three-vertex polygons.
        /// </summary>
        private Boolean containsPolygons;
        /// <summary>
        /// Each of these three flags is raised by the first matching Add call; the arrays exist
        /// regardless, and only flagged ones are attached to the mesh.
        /// </summary>
        private Boolean containsVerticesNormals;
        private Boolean containsCellsNormals;
        private Boolean containsCellsNeighbours;
        #endregion

        #region variables - ply vertex attributes
        /// <summary>
        /// Array of attributes of vertices.
        /// </summary>
        internal UniformDataArray[] vertexAttrs;

        /// <summary>
        /// Info about property type and name of vertex attributes.
        /// </summary>
        internal List<PropertyInfo> vertexPropertyInfoList;
        #endregion

        #region constructor

        public DataSet(Int32 numberOfVertices, Int32 numberOfCells, Int32 typeOfCell)
        {
            this.numberOfVertices = numberOfVertices;
            this.numberOfCells = numberOfCells;
            // 0 selects a triangle cell array and 1 a polygon cell array; any other value leaves
            // cellArray unassigned.
            if (typeOfCell == 0)//triangle
            {
                cellArray = new UniformDataArray(typeof(Triangle), numberOfCells);
            }
            else if(typeOfCell == 1)//polygone
            {
                cellArray = new UniformDataArray(typeof(Polygon), numberOfCells);
            }

            verticesArray = new UniformDataArray(typeof(Point3D), numberOfVertices);
            verticesNormalsArray = new UniformDataArray(typeof(Normal3D), numberOfVertices);
            cellNormalsArray = new UniformDataArray(typeof(Normal3D), numberOfCells);
            cellNeighboursArray = new UniformDataArray(typeof(TriangleNeighbor), numberOfCells);
        }

        #endregion

        /// <summary>
        /// Return mesh of loaded data.
        /// </summary>
        /// <returns>Mesh of loaded data.</returns>
        public Mesh GetMesh()
        {
            // The mesh is built only on the first call; flags raised by later Add calls are not
            // looked at again.
            if (mesh == null)
            {            
                mesh = new Mesh();
                mesh.Points = verticesArray;

                if (!containsPolygons)
                {
                    mesh.AddCells(typeof(Triangle).Name, cellArray);
                }
                else
                {
                    mesh.AddCells(typeof(Polygon).Name, cellArray);
                }

                if (containsVerticesNormals)
                {
                    mesh.AddPointAttrs(typeof(Normal3D).Name, verticesNormalsArray);
                }
                if (containsCellsNormals)
                {
                    // Cell normals and neighbours are attached under the Triangle cell name
                    // whether or not the cells are polygons.
                    mesh.AddCellAttrs(typeof(Triangle).Name, typeof(Normal3D).Name, cellNormalsArray);
                }
                if (containsCellsNeighbours)
                {
                    mesh.AddCellAttrs(typeof(Triangle).Name, typeof(TriangleNeighbor).Name, cellNeighboursArray);
                }
            }

            return mesh;
        }

        #region adding data
        public void AddVertex(Int32 index, Point3D vertex)
        {
            verticesArray[index] = vertex;
        }

        public void AddTriangle(Int32 index, Triangle triangle)
        {
            if (containsPolygons)
                cellArray[index] = new Polygon(triangle.V1, triangle.V2, triangle.V3);
            else
                cellArray[index] = triangle;
        }

        public void AddPolygon(Int32 index, Polygon polygon)
        {
            // The first polygon turns the triangles added before it into polygons, so that one
            // Polygon array holds all cells.
            if (!containsPolygons && cellArray.ElemType == typeof(Triangle))
            {
                UniformDataArray polygons = new UniformDataArray(typeof(Polygon), numberOfCells);
                // Only indices below the new polygon's are copied, so this relies on earlier cells
                // being triangles at lower indices; e.g. triangles at 0 to 4 and a polygon at 5
                // give polygons 0 to 4 with three vertices each, then the polygon at 5.
                for (int i = 0; i < index; i++)
                {
                    Triangle t = (Triangle)cellArray[i];
                    polygons[i] = new Polygon(t.V1, t.V2, t.V3);
                }
                cellArray = polygons;
            }
            containsPolygons = true;
            cellArray[index] = polygon;
        }

        public void AddCellNormal(Int32 index, Normal3D normal)
        {
            containsCellsNormals = true;
            cellNormalsArray[index] = normal;
        }

        public void AddVertexNormal(Int32 index, Normal3D normal)
        {
            containsVerticesNormals = true;
            verticesNormalsArray[index] = normal;
        }

        public void AddTriangleNeighbours(Int32 index, TriangleNeighbor neighbor)
        {
            containsCellsNeighbours = true;
            cellNeighboursArray[index] = neighbor;
        }
        #endregion
    }
}
