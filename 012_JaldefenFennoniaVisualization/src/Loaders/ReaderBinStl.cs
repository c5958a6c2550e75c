using System.IO;
using System.Collections;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Loaders 
{
   public class ReaderBinStl
   {
      #region Fields

      private int numberOfCells;  
      private int numberOfVertices;
      private DataSet dataSet = null;
      
      private ArrayList cellNormalsArray = new ArrayList();
      private ArrayList cellArray = new ArrayList();
      private Hashtable verticesHash = new Hashtable();
      #endregion

      #region Public interface
      
      /// <summary>
      /// Main function for reading/converting STL file
      /// </summary>
      /// <param name="fileName"></param>
      /// <returns></returns>
      public DataSet ReadFile(string fileName)
      {
         // The binary STL layout is an 80-byte header, a 4-byte little-endian triangle count, then
         // 50 bytes per triangle: a 12-byte normal, three 12-byte vertices and a 2-byte attribute
         // word.
         FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
         BinaryReader binReader = new BinaryReader(fileStream);
        
         // go to 80-th byte
         binReader.BaseStream.Position = 80;
         
         // read 81-st to 84-th byte of binary file -> number of STL cells
         this.numberOfCells = (int)binReader.ReadUInt32();
         try
         {
            // Each pass consumes exactly 50 bytes, so triangle i starts at byte 84 + 50 * i. If
            // any read order below changes, every later triangle is misaligned.
            for (int i = 0; i < this.numberOfCells; i++)
            {
               // The normal must be read before the vertices because it comes first in each
               // record. Triangle i's normal and cell both land at position i of their lists,
               // which keeps them paired.
               this.ReadTriangleNormal(binReader);
               this.ReadTriangleVertex(binReader);
               // This skips the 2-byte attribute word, whose contents are not used.
               binReader.BaseStream.Position += 2; // skip to the next triangle
            }
         }
         catch 
         { 
            // The reported position is where the failing read stopped, which is usually inside the
            // truncated or malformed triangle.
            long errorPosition = binReader.BaseStream.Position;
            fileStream.Close();
            throw new Jaldefen.Fennonia.Core.FennoniaException(
               typeof(MeshLoader),
               "Error in input file on byte "+ errorPosition + ".");
         }
         fileStream.Close();
         
         // create output dataSet
         this.dataSet = new DataSet(this.numberOfVertices, this.numberOfCells, 0);
         try 
         { 
            this.writeDataToDataSet();
         }
         catch 
         {
            binReader.Close();
            throw new Jaldefen.Fennonia.Core.FennoniaException(
               typeof(MeshLoader),
               "Unexpected error in input file. Check input file structure.");
         }

         return dataSet;
      }
      #endregion

      #region Private auxiliary functions

      /// <summary>
      /// Auxiliary function for reading STL cell normal.
      /// </summary>
      /// <param name="binReader"></param>
      private void ReadTriangleNormal(BinaryReader binReader)
      {
         // The normal is taken as stored in the file and is not recomputed from the vertices.
         Normal3D cellNormal = new Normal3D(
            binReader.ReadSingle(),
            binReader.ReadSingle(),
            binReader.ReadSingle());
         this.cellNormalsArray.Add(cellNormal);
      }

      /// <summary>
      /// Auxiliary function for reading STL cell vertices.
      /// </summary>
      /// <param name="binReader"></param>
      /// <returns></returns>
      private void ReadTriangleVertex(BinaryReader binReader)
      {                  
         Point3D vertex1 =  new Point3D(
            binReader.ReadSingle(),
            binReader.ReadSingle(),
            binReader.ReadSingle());
         
         Point3D vertex2 = new Point3D(
            binReader.ReadSingle(),
            binReader.ReadSingle(),
            binReader.ReadSingle());
         
         Point3D vertex3 = new Point3D(
            binReader.ReadSingle(),
            binReader.ReadSingle(),
            binReader.ReadSingle());
         
         // Vertices are read in file order, so V1, V2, V3 keep the file's winding.
         Triangle triangle = StoreVertexAndGetTriangle(vertex1, vertex2, vertex3);
         this.cellArray.Add(triangle);
      }

      /// <summary>
      /// Auxiliary function for constructing cell-vertices indices
      /// </summary>
      /// <param name="vertex1"></param>
      /// <param name="vertex2"></param>
      /// <param name="vertex3"></param>
      /// <returns></returns>
      private Triangle StoreVertexAndGetTriangle(
         Point3D vertex1, 
         Point3D vertex2,
         Point3D vertex3)
      {
         // Zeros are placeholders; every branch below overwrites all three indices.
         Triangle triangle = new Triangle(0, 0, 0);

         // create hashtable of vertices (for property reason)
         if (this.numberOfVertices == 0 && !vertex1.Equals(vertex2) &&
             !vertex1.Equals(vertex3) && !vertex2.Equals(vertex3))
         {
            this.verticesHash.Add(vertex1, 0);
            this.verticesHash.Add(vertex2, 1);
            this.verticesHash.Add(vertex3, 2);
            this.numberOfVertices = 3;
            triangle.V1 = 0;
            triangle.V2 = 1;
            triangle.V3 = 2;
            return triangle;
         }

         // cell-vertex1
         if (this.verticesHash.ContainsKey(vertex1)) // already stored
            triangle.V1 = (int)this.verticesHash[vertex1];
         else // store new vertex
         {
            this.verticesHash.Add(vertex1, this.numberOfVertices);
            triangle.V1 = this.numberOfVertices;
            this.numberOfVertices += 1;
         }
         
         // cell-vertex2
         if (this.verticesHash.ContainsKey(vertex2)) // already stored
            triangle.V2 = (int)this.verticesHash[vertex2];
         else // store new vertex
         {
            this.verticesHash.Add(vertex2, this.numberOfVertices);
            triangle.V2 = this.numberOfVertices;
            this.numberOfVertices += 1;
         }
         
         // cell-vertex3
         if (this.verticesHash.ContainsKey(vertex3)) // already stored
            triangle.V3 = (int)this.verticesHash[vertex3];
         else //store new vertex
         {
            this.verticesHash.Add(vertex3, this.numberOfVertices);
            triangle.V3 = this.numberOfVertices;
            this.numberOfVertices += 1;
         }

         return triangle;
      }
      
      /// <summary>
      /// Auxiliary function for writing read STL data.
      /// Function will store all read STL data into FENNONIA DataSet object.
      /// </summary>
      private void writeDataToDataSet()
      {
         // Hashtable enumeration order is arbitrary. Correctness comes from writing each vertex
         // under its stored index, not its enumeration position.
         int cellIndex = 0;
         // Vertices
         foreach (Point3D vertex in this.verticesHash.Keys)
         {
            this.dataSet.AddVertex((int)this.verticesHash[vertex], vertex);
         }
         // Cell normals
         cellIndex = 0;
         // Normal i and triangle i come from the same STL record because both lists were filled in
         // the same loop pass.
         foreach (Normal3D cellNormal in this.cellNormalsArray)
         {
            this.dataSet.AddCellNormal(cellIndex, cellNormal);
            cellIndex++;
         } 
         // Cells
         cellIndex = 0;
         foreach (Triangle cell in this.cellArray)
         {
            this.dataSet.AddTriangle(cellIndex, cell);
            cellIndex++;
         }
      }
      #endregion
   }
}
