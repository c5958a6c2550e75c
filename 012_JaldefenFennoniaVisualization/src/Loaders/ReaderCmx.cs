using System;
using System.IO;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Loaders
{
    /// <summary>
    /// Loader that merges every object of a .cmx car model into one DataSet, offsetting triangle
    /// indices per object; counters are fields, so each instance reads one file only.
    /// </summary>
    public class ReaderCmx
    {
        private int numberOfCells;
        private int numberOfVertices;

        private DataSet dataSet;
        private int indexOfVertex;
        private int indexOfTriangle;

        /// <summary>
        /// Reads the Live for Speed .cmx model file.
        /// </summary>
        /// <param name="fileName">Input file name</param>
        public DataSet ReadFile(string fileName)
        {
            // The stream is closed on every path below, but an exception from the header checks or
            // the first Read skips the catch block.
            FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            BinaryReader binReader = new BinaryReader(fileStream);
            byte[] strBuff = new byte[6];
            int numberOfObjects = 0;
            int numberOfAnimations = 0;
            int numberOfAnimationsNodeNames = 0;
            int startReadingPos = 0;

            binReader.Read(strBuff, 0, 6);
            if (parseString(strBuff, 0, 6) != "LFSCMX")
            {
                fileStream.Close();
                throw new FennoniaException(this, "Input file isn't original Live for Speed .cmx file.");
            }
            // Byte 9 is the file-type flag; only value 1 is accepted as a car model.
            binReader.BaseStream.Position = 9;
            if (binReader.ReadByte() != 1)
            {
                fileStream.Close();
                throw new FennoniaException(this, "Input file isn't car model.");
            }

            try
            {
                // set position and read first info
                binReader.BaseStream.Position = 68; // number of animations
                numberOfAnimations = (int)binReader.ReadInt32();
                binReader.BaseStream.Position = 76; // number of animations nodes names
                numberOfAnimationsNodeNames = (int)binReader.ReadInt32();
                binReader.BaseStream.Position = 80; // number of objects
                numberOfObjects = (int)binReader.ReadInt32();
                // skip animation data
                binReader.BaseStream.Position += (numberOfAnimations * 72 +
                    numberOfAnimationsNodeNames * 20);

                startReadingPos = (int)binReader.BaseStream.Position;

                // read number of vertices and cells from all frames
                ReadNumberOfVerticesAndCells(binReader, numberOfObjects);

                binReader.BaseStream.Position = startReadingPos;

                dataSet = new DataSet(numberOfVertices, numberOfCells, 0);
                
                // adding all objects to dataSet class
                for (int i = 0; i < numberOfObjects; i++)
                {
                    AddObjectToDataSet(binReader);
                }
            }
            catch(Exception)
            {
                // The reported position is where reading stopped, which locates the corrupt
                // section.
                long errorBytePos = binReader.BaseStream.Position;
                fileStream.Close();
                throw new FennoniaException(this, "Error in input file on byte " + errorBytePos + ".");
            }

            fileStream.Close();
            return dataSet;
        }

        /// <summary>
        /// Returns byte string parsed into characters until the
        /// termination (zero) byte is reached or maxLength is reached.
        /// </summary>
        private string parseString(byte[] buff, int start, int maxLength)
        {
            string parsedString = "";
            for (int i = start; i < start + maxLength; ++i)
            {
                // A zero byte ends the string early, so a shorter name stops at its terminator.
                if (buff[i] == 0) break;
                parsedString += (char)buff[i];
            }
            return parsedString;
        }

        // Read number of vertices and cells from single frame to global variable.
        // Position of binary reader must be set to starting position of any object.
        private void ReadNumberOfVerticesAndCells(BinaryReader binReader, int numberOfObjects)
        {
            int sizeOfAnimationArray, sizeOfVertexArray, sizeOfTriangleArray;

            for (int i = 0; i < numberOfObjects; i++)
            {
                binReader.BaseStream.Position += 20; // skip name

                sizeOfAnimationArray = (int)binReader.ReadInt16();
                sizeOfVertexArray = (int)binReader.ReadInt16();
                sizeOfTriangleArray = (int)binReader.ReadInt16();

                // skip unknown word, animation array, vertices and triangles
                binReader.BaseStream.Position += 2 + (sizeOfAnimationArray * 8) +
                    (sizeOfVertexArray * 36) + (sizeOfTriangleArray * 8);

                numberOfVertices += sizeOfVertexArray;
                numberOfCells += sizeOfTriangleArray;
            }
        }

        // adds vertices, normals and triangles of a single object into dataSet class
        private void AddObjectToDataSet(BinaryReader binReader)
        {
            int sizeOfAnimationNodesArray, sizeOfVertexArray, sizeOfTriangleArray;
            Point3D vertex = new Point3D(0, 0, 0);
            Normal3D normal = new Normal3D(0, 0, 0);            
            Triangle triangle = new Triangle(0, 0, 0);
            int verticesOffset = 0;

            // skip name of object
            binReader.BaseStream.Position += 20;

            // read data
            sizeOfAnimationNodesArray = (int)binReader.ReadInt16();
            sizeOfVertexArray = (int)binReader.ReadInt16();
            sizeOfTriangleArray = (int)binReader.ReadInt16();

            binReader.BaseStream.Position += 2; // skip unknown word
            binReader.BaseStream.Position += sizeOfAnimationNodesArray * 8;

            // Triangle indices in the file are local to their object, so the running vertex count
            // is added to each one.
            verticesOffset = indexOfVertex;
            // read all vertices and add them to dataSet
            for (int i = 0; i < sizeOfVertexArray; ++i)
            {
                // Coordinates are stored as 32-bit integers, not floats.
                vertex.X = (int)binReader.ReadInt32();
                vertex.Y = (int)binReader.ReadInt32();
                vertex.Z = (int)binReader.ReadInt32();
                dataSet.AddVertex(indexOfVertex, vertex);

                normal.Nx = binReader.ReadSingle();
                normal.Ny = binReader.ReadSingle();
                normal.Nz = binReader.ReadSingle();
                dataSet.AddVertexNormal(indexOfVertex, normal);

                binReader.BaseStream.Position += 12; // skip unknown 4 bytes + texture coords

                indexOfVertex++;
            }

            for (int i = 0; i < sizeOfTriangleArray; ++i)
            {
                triangle.V1 = verticesOffset + binReader.ReadInt16();
                triangle.V2 = verticesOffset + binReader.ReadInt16();
                triangle.V3 = verticesOffset + binReader.ReadInt16();
                dataSet.AddTriangle(indexOfTriangle, triangle);

                binReader.BaseStream.Position += 2; // skip unknown 2 bytes

                indexOfTriangle++;
            }
        }
    }
}
