/*
 * Reads a sectioned text mesh file into a DataSet in two passes over one stream. The first loop
 * looks for the triangle-count and vertex-count lines and, once both are seen, creates the DataSet
 * with those sizes. The second loop dispatches on bracketed section headers to readers that parse
 * one record per non-blank line and store it by position until that section's count is reached.
 * The parsing helpers take the last numbers on each line, so leading labels are ignored. The
 * exception field carries specific error texts through ReadFile's catch-all, which otherwise
 * reports only the current line number.
 */
using System;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Loaders{
    /// <summary>
    /// Class loads .tri file.
    /// </summary>
	public class ReaderTri{        
        #region Private parameters

        //Number of triangles, from input file.
        private int numberOfCells;
        //Number of vertices used in data set, from input file.
        private int numberOfVertices;
        //Actual reading line, is used in exceptions.
        private int actualLine;
        //String controling some specific situations during reading.
        private string exception;
        //Readed data set.
        private DataSet dataSet;

        #endregion

        /// <summary>
		/// Reads file and stores data to data set.
		/// </summary>
		/// <param name="fileName">
		/// A string containing directory and name of file to read.
		/// </param>
		/// <returns>
		/// Returns readed data set, or throws an exception.
		/// </returns>
        public DataSet ReadFile(string fileName){           
            System.IO.StreamReader streamReader = new System.IO.StreamReader(fileName);
                                   
            string line = null;            
                        
            // Counts down the two header lines still needed. It counts matches, not distinct
            // headers, so two triangle-count lines also bring it to zero.
            byte finished = 2;
            try{
                while ((line = streamReader.ReadLine()) != null){
                    actualLine++;
                    line = line.Trim();
                    line = line.ToUpper();
                    // Index >= 0 accepts the key text anywhere in the trimmed line, including at
                    // column 0.
                    if (line.IndexOf("NUMBER OF TRI") >= 0){
                        this.numberOfCells = this.IntNumber(line);                       
                        finished--;
                    }
                    else if (line.IndexOf("NUMBER OF VER") >= 0){
                        this.numberOfVertices = this.IntNumber(line);                        
                        finished--;
                    }
                    // The DataSet is created only here, before any section is read, because every
                    // section reader writes into it.
                    if (finished == 0){
                        this.dataSet = new DataSet(this.numberOfVertices, this.numberOfCells, 0);
                        break;
                    }                   
                }
                //if while-loop was skiped becasause of end of file
                if (finished != 0){
                    // Stored before throwing because the catch block below also catches this
                    // exception; it then rethrows this message instead of the generic line-number
                    // text.
                    this.exception = "Invalid file format - can't find number of triangles and/or number of vertices.";
					throw new FennoniaException(typeof(MeshLoader), "Invalid file format - can't find number of triangles and/or number of vertices.");
                }
                // Sections may come in any order and any may be absent. Lines that are not an
                // exact section header after trimming and uppercasing are skipped.
                while ((line = streamReader.ReadLine()) != null){
                    actualLine++;                                     
                    line = line.Trim();
                    line = line.ToUpper();
                    if (line == "[VERTICES]")
                        this.ReadVertices(ref streamReader);
                    else if (line == "[TRIANGLES]")
                        this.ReadTriangles(ref streamReader);
                    else if (line == "[TRIANGLES' NORMALS]")
                        this.ReadTrianglesNormals(ref streamReader);
                    else if (line == "[VERTICES' NORMALS]")
                        this.ReadVerticesNormals(ref streamReader);
                    else if (line == "[TRIANGLES' NEIGHBOURS]")
                        this.ReadTrianglesNeighbours(ref streamReader);

                }
            }
            catch (Exception){
                streamReader.Close();
                if (this.exception == null)
					throw new FennoniaException(typeof(MeshLoader), "Error in input file on line " + actualLine + ".");
                else
					throw new FennoniaException(typeof(MeshLoader), this.exception);
            }
            streamReader.Close();


            return dataSet;
        }

        #region Read data from input file

        #region Data readers

        //Converts number 
        private int IntNumber(string line){
            // Takes the token after the last space, colon or tab; e.g. 'NUMBER OF TRIANGLES: 12'
            // yields 12. A line ending in a separator yields an empty token, and Int32.Parse
            // throws.
            string[] numbers = line.Split(" :\t".ToCharArray());          
            return Int32.Parse(numbers[numbers.Length - 1]);
        }      
        //Reads 3d point from part of the line.
        private Point3D ReadPoint3D(string line)
		{
            // Packs the non-empty tokens to the front and parses the last three with '.' as the
            // decimal separator; e.g. '5: 1.0 2.0 3.0' gives (1.0, 2.0, 3.0) and the leading label
            // is ignored.
            string[] numbers;
            int i = 0;
            System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
            nfi.CurrencyDecimalSeparator = ".";            
            numbers = line.Split(" :\t".ToCharArray());
            for (int j = 0; j < numbers.Length; j++)
                if (numbers[j].Trim() != "") numbers[i++] = numbers[j];
            return new Point3D(Double.Parse(numbers[i - 3], nfi), Double.Parse(numbers[i - 2], nfi), Double.Parse(numbers[i - 1], nfi));
        }
        private Normal3D ReadNormal3D(string line){
            string[] numbers;
            int i = 0;
            System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
            nfi.CurrencyDecimalSeparator = ".";
            numbers = line.Split(" :\t".ToCharArray());
            for (int j = 0; j < numbers.Length; j++)
                if (numbers[j].Trim() != "") numbers[i++] = numbers[j];
            return new Normal3D(Double.Parse(numbers[i - 3], nfi), 
                                Double.Parse(numbers[i - 2], nfi), 
                                Double.Parse(numbers[i - 1], nfi));
        }
        /// <summary>
        /// Same token handling with integers; the three values are the neighbour indices of one
        /// triangle.
        /// </summary>
        private TriangleNeighbor ReadTriangleNeighbor(string line){
            string[] numbers;
            int i = 0;
            numbers = line.Split(" :\t".ToCharArray());
            for (int j = 0; j < numbers.Length; j++)
                if (numbers[j].Trim() != "") numbers[i++] = numbers[j];
            return new TriangleNeighbor(Int32.Parse(numbers[i - 3]), 
                                        Int32.Parse(numbers[i - 2]), 
                                        Int32.Parse(numbers[i - 1]));
        }
        /// <summary>
        /// Parses the last three integers as vertex indices. E.g. '0: 4 7 9' splits into 0, '', 4,
        /// 7, 9, packs to 0, 4, 7, 9 with i at 4, and gives Triangle(4, 7, 9).
        /// </summary>
        private Triangle ReadTriangle(string line){
            string[] numbers;
            int i = 0;
            numbers = line.Split(" :\t".ToCharArray());
            for (int j = 0; j < numbers.Length; j++)
                if(numbers[j].Trim()!="") numbers[i++] =numbers[j];
            return new Triangle(Int32.Parse(numbers[i-3]),
                                        Int32.Parse(numbers[i - 2]),
                                        Int32.Parse(numbers[i - 1]));
        }
        #endregion
        #region Line readers
            /// <summary>
            /// Assigns vertex IDs 0, 1, 2... in line order and stops after numberOfVertices
            /// records. If the section is shorter, it keeps reading into the following lines, so
            /// the next section header is parsed as a point and the error is reported on that line.
            /// With a count of zero the stop test never holds, and every later line is read as a
            /// vertex.
            /// </summary>
            private void ReadVertices(ref System.IO.StreamReader streamReader){
            Point3D vertex;            
            string line;
            int vertexID = 0;
            while((line = streamReader.ReadLine())!= null){
                actualLine++; 
                line = line.Trim(); 
                // Blank lines are skipped without using up a record slot.
                if (line == "") continue;                
                vertex = this.ReadPoint3D(line);
                this.dataSet.AddVertex(vertexID, vertex);
                if (++vertexID == this.numberOfVertices) return;
            }
        }
        /// <summary>
        /// Triangles are numbered by their order in the section, and reading stops after
        /// numberOfCells records. Each index is checked against the vertex count before the
        /// triangle is stored.
        /// </summary>
        private void ReadTriangles(ref System.IO.StreamReader streamReader){
            Triangle triangle;
            string line;
            int triaN = 0;
            while((line = streamReader.ReadLine()) != null){
                actualLine++;
                line = line.Trim();
                if (line == "") continue;
                triangle = this.ReadTriangle(line);
                if (triangle.V1 > numberOfVertices || 
                    triangle.V2 > numberOfVertices || 
                    triangle.V3 > numberOfVertices)
                {
                    // Saved for ReadFile's catch block, which would otherwise replace this message
                    // with the generic line-number text.
                    exception = "Error in input file on line " + actualLine + 
                                " - index is greater then number of vertices.";
                    throw new FennoniaException(typeof(MeshLoader), "Error in input file on line " + actualLine +
                                " - index is greater then number of vertices.");
                }
                this.dataSet.AddTriangle(triaN, triangle);
                if (++triaN == this.numberOfCells) return;
            }
        }
        /// <summary>
        /// Normal k is stored as the normal of triangle k, counting only non-blank lines.
        /// </summary>
        private void ReadTrianglesNormals(ref System.IO.StreamReader streamReader){
            Normal3D cellNormal;
            string line;
            int triaN = 0;
            while((line = streamReader.ReadLine()) != null){
                actualLine++;
                line = line.Trim();
                if (line == "") continue;
                cellNormal = this.ReadNormal3D(line);
                this.dataSet.AddCellNormal(triaN, cellNormal);
                if (++triaN == this.numberOfCells) return;
            }
        }
        /// <summary>
        /// Vertex normals are matched to vertices by position, the same way ReadVertices numbers
        /// the vertices.
        /// </summary>
        private void ReadVerticesNormals(ref System.IO.StreamReader streamReader){
            Normal3D vertexNormal;
            string line;
            int vertexID = 0;
            while ((line = streamReader.ReadLine()) != null){
                actualLine++;
                line = line.Trim();
                if (line == "") continue;
                vertexNormal = this.ReadNormal3D(line);
                this.dataSet.AddVertexNormal(vertexID, vertexNormal);
                if (++vertexID == this.numberOfVertices) return;
            }
        }
        /// <summary>
        /// Each line gives the three neighbour indices of triangle k, which are checked against
        /// numberOfCells before storing.
        /// </summary>
        private void ReadTrianglesNeighbours(ref System.IO.StreamReader streamReader){
            TriangleNeighbor neighbor;
            string line;
            int triaN = 0;
            while ((line = streamReader.ReadLine()) != null){
                actualLine++;
                line = line.Trim();
                if (line == "") continue;
                neighbor = this.ReadTriangleNeighbor(line);
                if (neighbor.Neighbors[0] > numberOfCells ||
                    neighbor.Neighbors[1] > numberOfCells ||
                    neighbor.Neighbors[2] > numberOfCells)
                {
                    // Set for the same reason as in ReadTriangles, so ReadFile passes this text
                    // on.
                    exception = "Error in input file on line " + actualLine +
                                " - index is greater then number of vertices.";
                    throw new FennoniaException(typeof(MeshLoader), "Error in input file on line " + actualLine +
                                " - index is greater then number of vertices.");
                }
                this.dataSet.AddTriangleNeighbours(triaN, neighbor);
                if (++triaN == this.numberOfCells) return;
            }
        }           

        #endregion      

        #endregion
    }
}
