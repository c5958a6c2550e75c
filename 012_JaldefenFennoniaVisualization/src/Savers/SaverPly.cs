/*
 * Writes the points and the triangle and polygon cells of a Mesh to an ASCII PLY file. SaveFile
 * copies the mesh data into fields and counts the cells, refusing meshes with no cells or fewer
 * than three vertices. It then calls WriteDataToFile, which reads those same fields, so the fields
 * must be set first. The file holds a header and one line per vertex, then one face line per
 * polygon followed by one per triangle.
 */
using System;
using Jaldefen.Fennonia.Core;
using System.IO;
using System.Globalization;

namespace Jaldefen.Fennonia.Visualization.Savers
{   
    public class SaverPly
    {
        private Int32 numberOfCells;
        private Int32 numberOfVertices;
        private UniformDataArray verticesArray;
        private UniformDataArray[] polygonsArrays;
        private UniformDataArray[] trianglesArrays;

        public void SaveFile(Mesh mesh, string nameOfFile)
        {
            verticesArray = mesh.Points;
            numberOfVertices = mesh.Points.Count;

            polygonsArrays = mesh.GetCells(typeof(Polygon));
            trianglesArrays = mesh.GetCells(typeof(Triangle));
            // The count covers both cell kinds because the header declares a single face element
            // for all of them; e.g. two polygon cells and five triangles give 7.
            numberOfCells = SumNumberOfCells();
            // A mesh with one triangle and three vertices passes; zero cells or two vertices throw
            // before any file is opened.
            if (numberOfCells < 1 || numberOfVertices < 3)
            {
                throw new FennoniaException(this, "No polygons/triangles or not enough vertices to store.");
            }
   
            // Any I/O or cast failure is rethrown as FennoniaException, and the original exception
            // message is not kept.
            try
            {
                WriteDataToFile(nameOfFile);
            }
            catch (Exception)
            {
                throw new FennoniaException(this, "Error writing output file.");
            }
        }

        private Int32 SumNumberOfCells()
        {
            Int32 sumOfCells = 0;
            for (Int32 i = 0; i < polygonsArrays.Length; i++)
            {
                sumOfCells += polygonsArrays[i].Count;
            }
            for (Int32 i = 0; i < trianglesArrays.Length; i++)
            {
                sumOfCells += trianglesArrays[i].Count;
            }
            return sumOfCells;
        }

        private void WriteDataToFile(string nameOfFile)
        {
            Point3D point;
            Triangle triangle;
            Polygon polygon;
            StreamWriter sw = new StreamWriter(nameOfFile);
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.CurrencyDecimalSeparator = ".";
            
            //header of file
            sw.WriteLine("ply");
            sw.WriteLine("format ascii 1.0");
            // Face lines use the stored vertex indices directly, which stay valid because vertices
            // are written in the order of mesh.Points.
            sw.WriteLine("element vertex {0}", numberOfVertices);
            sw.WriteLine("property float32 x");
            sw.WriteLine("property float32 y");
            sw.WriteLine("property float32 z");
            sw.WriteLine("element face {0}", numberOfCells);
            sw.WriteLine("property list uint8 int32 vertex_indices");
            sw.WriteLine("end_header");

            //body of file

            for (Int32 i = 0; i < numberOfVertices; i++)
            {
                point = (Point3D)verticesArray[i];
                sw.WriteLine("{0} {1} {2}", point[0].ToString("0.######0.0", nfi), point[1].ToString("0.######0.0", nfi), point[2].ToString("0.######0.0", nfi));
            }

            if (polygonsArrays != null && polygonsArrays.Length > 0)
            {
                for (Int32 i = 0; i < polygonsArrays.Length; i++)
                {
                    for (Int32 j = 0; j < polygonsArrays[i].Count; j++)
                    {
                        polygon = (Polygon)polygonsArrays[i][j];
                        // Each polygon line is its vertex count followed by that many indices,
                        // matching the list property in the header, e.g. "4 0 1 2 3".
                        sw.Write(polygon.PointCount);
                        for (Int32 k = 0; k < polygon.PointCount; k++)
                        {
                            sw.Write(" {0}", polygon.GetPoint(k));
                        }
                        sw.WriteLine();
                    }
                }
            }

            if (trianglesArrays != null && trianglesArrays.Length > 0)
            {
                for (Int32 i = 0; i < trianglesArrays.Length; i++)
                {
                    for (Int32 j = 0; j < trianglesArrays[i].Count; j++)
                    {
                        triangle = (Triangle)trianglesArrays[i][j];
                        
                        // Triangles are written as lists of length 3 after all polygons, so
                        // polygons come first in the file's face order.
                        sw.WriteLine("3 {0} {1} {2}", triangle.V1, triangle.V2, triangle.V3);
                    }
                }
            }

            sw.Close();
        }
    }
}
