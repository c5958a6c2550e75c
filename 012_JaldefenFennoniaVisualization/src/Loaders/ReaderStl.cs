/*
 * Reads an ASCII STL text file into a DataSet. For each facet it parses the normal line and the
 * three vertex lines that follow its outer-loop line. Corners that compare equal as hash keys are
 * merged into one vertex index, and each facet becomes a Triangle of those indices. ReadFile
 * drives the scan, ReadNormal3D and ReadTriangleVertex parse lines, StoreVertexAndGetTriangle
 * assigns indices through verticesHash, and writeDataToDataSet copies everything into a DataSet
 * sized from the final counts. All collected data live in instance fields that ReadFile fills and
 * does not clear.
 */
using System;
using System.Collections;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Visualization.Loaders
{
    public class ReaderStl{
        #region Private parameters

        /// <summary>
        /// Set from the number of normal lines once the whole file has been scanned; it must match
        /// the number of outer loops.
        /// </summary>
        private int numberOfCells;
        /// <summary>
        /// Next free vertex index. It grows only when a corner not yet in verticesHash is stored,
        /// so after reading it equals the number of distinct vertices.
        /// </summary>
        private int numberOfVertices;
        private DataSet dataSet;
        private ArrayList cellNormalsArray = new ArrayList();
        private ArrayList cellArray = new ArrayList();
        /// <summary>
        /// Maps each distinct Point3D to its vertex index; the values run 0..numberOfVertices-1 in
        /// order of first appearance.
        /// </summary>
        private Hashtable verticesHash = new Hashtable();
        /// <summary>
        /// Running line number, advanced both here and in ReadTriangleVertex, so error messages
        /// point at the line where parsing failed.
        /// </summary>
        private int actualLine;

        #endregion

        public DataSet ReadFile(string fileName){
            System.IO.StreamReader streamReader = new System.IO.StreamReader(fileName);
            string line = null;

            int numberTriaCounter = 0;

            try{
                // Lines are trimmed and uppercased before matching. Other lines, such as ENDLOOP,
                // ENDFACET or SOLID, match neither test and are skipped.
                while ((line = streamReader.ReadLine()) != null){
                    actualLine++;
                    line = line.Trim();
                    line = line.ToUpper();
                    if (line.StartsWith("FACET NORMAL")) {
                        this.cellNormalsArray.Add(this.ReadNormal3D(line));
                    }
                    else if (line.StartsWith("OUTER LOOP")) {
                        numberTriaCounter++;
                        // Consumes the next three lines itself, so this loop resumes after the
                        // last vertex line.
                        this.ReadTriangleVertex(ref streamReader);
                    }
                }
            }
            catch{
                streamReader.Close();
				throw new FennoniaException(typeof(MeshLoader), "Error in input file on line " + actualLine + ".");
            }
            streamReader.Close();

            // After TrimToSize, Capacity equals Count, so numberOfCells is the number of facet
            // normal lines.
            this.cellNormalsArray.TrimToSize();
            this.numberOfCells = this.cellNormalsArray.Capacity;
            // Each facet needs exactly one normal and one outer loop; e.g. 12 normals but 11 loops
            // fails here, before anything is written.
            if (this.numberOfCells != numberTriaCounter){
                streamReader.Close();
				throw new FennoniaException(typeof(MeshLoader), "Error in input file - different number of triangles and triangles normals.");
            } 
            this.dataSet = new DataSet(this.numberOfVertices, this.numberOfCells, 0);
            try{
                // Errors while filling the DataSet are reported without a line number, since
                // reading is already complete.
                this.writeDataToDataSet();
            }
            catch{
                streamReader.Close();
				throw new FennoniaException(typeof(MeshLoader), "Unexpected error in input file. Check input file structure.");
            }
            return this.dataSet;
        }

        #region Read data from input file
        #region Data readers
        /// <summary>
        /// Splits on space, colon and tab, packs the non-empty tokens to the front and parses the
        /// last three. E.g. 'vertex 1.5 0 -2' gives tokens vertex, 1.5, 0, -2, so i is 4 and the
        /// point is (1.5, 0, -2); leading words are ignored.
        /// </summary>
        private Point3D ReadPoint3D(string line){
            string[] numbers;
            int i = 0;
            // A fresh NumberFormatInfo uses '.' as its decimal separator, so parsing does not
            // depend on the current culture.
            System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
            nfi.CurrencyDecimalSeparator = ".";            
            numbers = line.Split(" :\t".ToCharArray());
            for (int j = 0; j < numbers.Length; j++)
                if (numbers[j].Trim() != "") numbers[i++] = numbers[j];
            return new Point3D(Double.Parse(numbers[i - 3], nfi),
                                Double.Parse(numbers[i - 2], nfi), 
                                Double.Parse(numbers[i - 1], nfi));
        }
        /// <summary>
        /// Same token handling as ReadPoint3D; for 'FACET NORMAL 0 0 1' the last three tokens give
        /// the normal (0, 0, 1).
        /// </summary>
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
        #endregion
        #region Data processing
        /// <summary>
        /// Expects the three vertex lines directly after the outer-loop line, with no blank lines
        /// between. If the file ends early, ReadLine returns null and Trim throws, which ReadFile
        /// reports with the line number.
        /// </summary>
        private void ReadTriangleVertex(ref System.IO.StreamReader streamReader){
            Point3D vertex1, vertex2, vertex3;
            Triangle triangle;
            string line = streamReader.ReadLine().Trim();
            actualLine++;
            vertex1 = this.ReadPoint3D(line);
            line = streamReader.ReadLine().Trim();
            actualLine++;
            vertex2 = this.ReadPoint3D(line);
            line = streamReader.ReadLine().Trim();
            actualLine++;
            vertex3 = this.ReadPoint3D(line);
            triangle = this.StoreVertexAndGetTriangle(vertex1, vertex2, vertex3);
            this.cellArray.Add(triangle);
        }
        /// <summary>
        /// Reuses the index of any corner already in verticesHash and gives each new corner the
        /// next index. E.g. after (A, B, C) got 0, 1, 2, a triangle (B, C, D) becomes 1, 2, 3 and
        /// numberOfVertices becomes 4.
        /// </summary>
        private Triangle StoreVertexAndGetTriangle(Point3D vertex1, Point3D vertex2, Point3D vertex3){
            Triangle triangle = new Triangle(0, 0, 0);
            // The first triangle takes indices 0,1,2 directly when its corners are distinct;
            // otherwise it goes through the general path below, which merges equal corners.
            if (this.numberOfVertices == 0 && !vertex1.Equals(vertex2) && !vertex1.Equals(vertex3) && !vertex2.Equals(vertex3)){
                this.verticesHash.Add(vertex1, 0);
                this.verticesHash.Add(vertex2, 1);
                this.verticesHash.Add(vertex3, 2);
                this.numberOfVertices = 3;
                triangle.V1 = 0; triangle.V2 = 1; triangle.V3 = 2;
                return triangle;
            }
            // Corners are looked up one at a time, so a triangle with two equal corners stores
            // that point once and both of its slots get the same index.
            if (this.verticesHash.ContainsKey(vertex1))
                triangle.V1 = (int)this.verticesHash[vertex1];
            else{
                this.verticesHash.Add(vertex1, this.numberOfVertices);
                triangle.V1 = this.numberOfVertices;
                this.numberOfVertices++;
            }
            if (this.verticesHash.ContainsKey(vertex2))
                triangle.V2 = (int)this.verticesHash[vertex2];
            else{
                this.verticesHash.Add(vertex2, this.numberOfVertices);
                triangle.V2 = this.numberOfVertices;
                this.numberOfVertices++;
            }
            if (this.verticesHash.ContainsKey(vertex3))
                triangle.V3 = (int)this.verticesHash[vertex3];
            else{
                this.verticesHash.Add(vertex3, this.numberOfVertices);
                triangle.V3 = this.numberOfVertices;
                this.numberOfVertices++;
            }
            return triangle;
        }
        #endregion
        /// <summary>
        /// Hashtable key order is arbitrary, but each vertex is written with its stored index, so
        /// the order does not matter. Normals and triangles are written in file order, so normal k
        /// belongs to triangle k.
        /// </summary>
        private void writeDataToDataSet(){
            int triaCounter = 0;
            foreach (Point3D vertex in this.verticesHash.Keys)            
                this.dataSet.AddVertex((int)this.verticesHash[vertex], vertex);
            triaCounter = 0;
            foreach (Normal3D normal in this.cellNormalsArray){
                this.dataSet.AddCellNormal(triaCounter, normal);
                triaCounter++;
            }
            triaCounter = 0;
            foreach (Triangle triangle in this.cellArray){
                this.dataSet.AddTriangle(triaCounter, triangle);
                triaCounter++;
            }
        }

        #endregion
    }
}
