/*
 * Parses a PLY file into a DataSet of vertices, per-vertex attributes and triangle or polygon
 * cells. ReadFile scans the header line by line. It records the vertex and face counts, the file
 * format, the byte sizes of vertex properties and face lists, and a list of vertex property names
 * and types, and allocates the DataSet once both counts are known. It then allocates one attribute
 * array per property beyond the first three and reads the body as text (ReadVertices, then
 * ReadFaces) or as binary (ReadVerticesBinary, then ReadFacesBinary). The fields for counts,
 * dataSet, currentLine and exception are shared by all these methods, so ReadFile must run first.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization.Loaders;

namespace Jaldefen.Fennonia.Visualization.Loaders
{
    public class ReaderPly
    {
        /// <summary>
        /// Face count from the "element face" header line; ReadFaces and ReadFacesBinary read
        /// exactly this many cells.
        /// </summary>
        int numberOfCells;
        int numberOfVertices;
        /// <summary>
        /// Incremented for each header line and for each line read in ASCII mode; the binary
        /// readers do not advance it.
        /// </summary>
        int currentLine; // for exception messages

        DataSet dataSet;

        /// <summary>
        /// Message for the next FennoniaException; when set, the catch in ReadFile reuses it
        /// instead of the line-number message.
        /// </summary>
        String exception;

        /// <summary>
        /// Uses "." as the decimal separator, so ASCII coordinates parse the same under any current
        /// culture.
        /// </summary>
        System.Globalization.NumberFormatInfo nfi;

        /// <summary>
        /// Set from the second token of the "format" header line; anything other than the two
        /// binary names counts as ASCII.
        /// </summary>
        private enum Format
        {
            ascii = 0,
            binary_big_endian,
            binary_little_endian
        }
        /// <summary>
        /// Says which element the following "property" lines belong to; other elements set it to
        /// none so their properties are ignored.
        /// </summary>
        private enum ReadingStage
        {
            none = 0,
            vertex,
            face
        }

        /// <summary>
        /// Get size of type based on it's ply name
        /// </summary>
        /// <param name="typeName">Type name in ply format (e.g. float, uint, etc.)</param>
        /// <returns></returns>
        private int TypeSize(string typeName)
        {
            // Used only for face-element properties; a name not listed here yields 0 and so adds
            // nothing to the byte counts.
            switch (typeName)
            {
                case "char":
                case "uchar":
                case "int8":
                case "uint8":
                    return 1;
                case "short":
                case "ushort":
                case "int16":
                case "uint16":
                    return 2;
                case "int":
                case "uint":
                case "int32":
                case "uint32":
                case "float":
                    return 4;
                case "double":
                    return 8;
            }
            return 0;
        }

        public DataSet ReadFile(string fileName)
        {
            nfi = new System.Globalization.NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";

            // The reader stays open for the whole parse; the binary readers reuse its BaseStream.
            StreamReader streamReader = new StreamReader(fileName);
            String currentReadLine = null;
            // Counts down from 2, once for the vertex element and once for the face element; the
            // DataSet is allocated only when it reaches 0.
            byte neededInformation = 2;
            Format format = Format.ascii;

            ReadingStage readingStage = ReadingStage.none;
            
            int vertexDataLength = 0; // size of binary vertex data - in binary mode
            int vertexCoordinateLength = 0; // tells size of float/double values
            int faceListLengthLength = 0; // tells size of  number of indices of one face
            int faceListItemLength = 0; // tells size of index type

            int discardBytesB = 0; // bytes to skip before face indices count in binary mode
            int discardBytesA = 0; // bytes to skip after face indices in binary mode
            
            int headerLegth = 0; // number of bytes read in header (for seeking in stream)

            try
            {
                var propertyInfoList = new List<PropertyInfo>();

                // Stops at end_header or at end of file; the end_header line itself is handled
                // after the loop.
                while ((currentReadLine = streamReader.ReadLine()) != null && !currentReadLine.StartsWith("end_header"))
                {   // read header

                    currentLine++;
                    // Adds the line's characters plus one byte for the line feed; the line "ply"
                    // adds 4.
                    headerLegth += currentReadLine.Length + 1;

                    // Matched on prefixes, so "element vertex 8" qualifies and IntNumber takes its
                    // last token, 8.
                    if (currentReadLine.StartsWith("element ver"))
                    {   // found vertex section of header - read count of vertices
                        numberOfVertices = IntNumber(currentReadLine);
                        readingStage = ReadingStage.vertex;
                        neededInformation--;
                    }
                    else if (currentReadLine.StartsWith("element fac"))
                    { // found face section of header - read count of faces
                        numberOfCells = IntNumber(currentReadLine);
                        readingStage = ReadingStage.face;
                        neededInformation--;
                    }
                    else if (currentReadLine.StartsWith("format"))
                    { // read format of file
                        // Splits on single spaces; "format binary_little_endian 1.0" gives token
                        // [1] = "binary_little_endian".
                        string[] format_s = currentReadLine.Split(' ');

                        if (format_s[1] == "binary_big_endian")
                        {
                            format = Format.binary_big_endian;
                        }
                        else if (format_s[1] == "binary_little_endian")
                        {
                            format = Format.binary_little_endian;
                        }
                        else
                        {
                            format = Format.ascii;
                        }
                    }
                    else if (currentReadLine.StartsWith("element"))
                    {   // new data element - stop processing of vertices/faces
                        // Any other element, for example an edge element, ends the vertex or face
                        // stage so its property lines are skipped.
                        readingStage = ReadingStage.none;
                    }
                    else if (currentReadLine.StartsWith("property"))
                    {
                        switch (readingStage)
                        {   // read property of vertices
                            case ReadingStage.vertex:
                                {
                                    string[] propertyLine = currentReadLine.Split(' ');

                                    // vertexDataLength is still 0 only at the first vertex
                                    // property, so that property's type alone sets the coordinate
                                    // width used for x, y and z in binary mode.
                                    if (vertexDataLength == 0)
                                    {   // determine size of float data
                                        switch (propertyLine[1])
                                        {   
                                            case "float":
                                            case "float32":
                                                vertexCoordinateLength = 4;
                                                break;

                                            case "double":
                                            case "float64":
                                                vertexCoordinateLength = 8;
                                                break;
                                        }
                                    }

                                    // Each property adds its byte size to the per-vertex record
                                    // and is listed with its name and type. Example: float x,
                                    // float y, float z, uchar red, uchar green, uchar blue give
                                    // vertexDataLength 15, vertexCoordinateLength 4 and six list
                                    // entries.
                                    switch (propertyLine[1])
                                    {   // determine size of data
                                        case "float":
                                        case "float32":
                                            vertexDataLength += 4;
                                            propertyInfoList.Add(new PropertyInfo(propertyLine[2], typeof(float)));
                                            break;
                                        case "double":
                                        case "float64":
                                            vertexDataLength += 8;
                                            propertyInfoList.Add(new PropertyInfo(propertyLine[2], typeof(double)));
                                            break;

                                        case "uint":
                                        case "uint32":
                                            vertexDataLength += 4;
                                            propertyInfoList.Add(new PropertyInfo(propertyLine[2], typeof(uint)));
                                            break;
                                        case "int":
                                        case "int32":
                                            vertexDataLength += 4;
                                            propertyInfoList.Add(new PropertyInfo(propertyLine[2], typeof(int)));
                                            break;

                                        case "ushort":
                                        case "uint16":
                                            vertexDataLength += 2;
                                            propertyInfoList.Add(new PropertyInfo(propertyLine[2], typeof(ushort)));
                                            break;
                                        case "short":
                                        case "int16":
                                            vertexDataLength += 2;
                                            propertyInfoList.Add(new PropertyInfo(propertyLine[2], typeof(short)));

                                            break;

                                        case "uchar":
                                        case "uint8":
                                            vertexDataLength += 1;
                                            propertyInfoList.Add(new PropertyInfo(propertyLine[2], typeof(byte)));
                                            break;
                                        case "char":
                                        case "int8":
                                            vertexDataLength += 1;
                                            propertyInfoList.Add(new PropertyInfo(propertyLine[2], typeof(sbyte)));
                                            break;

                                        // Unrecognised types add neither bytes nor a list entry.
                                        default:
                                            break;
                                    }

                                    break;
                                }
                            case ReadingStage.face:
                                {   // determine size of list item length and list length
                                    string[] propertyLine = currentReadLine.Split(' ');

                                    // A line such as "property list uchar int vertex_indices"
                                    // gives 1 byte for the count and 4 bytes per index.
                                    if (propertyLine[1].Equals("list"))
                                    {
                                        faceListLengthLength += TypeSize(propertyLine[2]);
                                        faceListItemLength += TypeSize(propertyLine[3]);
                                    }
                                    else // value defined in header, but not using for face construction
                                        if (faceListItemLength == 0)
                                    { // before vertex indexes
                                        // Scalar face properties are sorted by position: while
                                        // faceListItemLength is still 0 the list has not been
                                        // seen, so their bytes are skipped before each count;
                                        // later ones go to discardBytesA and are skipped after the
                                        // indices.
                                        discardBytesB += TypeSize(propertyLine[1]);
                                    }
                                    else
                                    { // after vertex indexes
                                        discardBytesA += TypeSize(propertyLine[1]);
                                    }
                                    break;
                                }
                        }
                    }

                    if (neededInformation == 0)
                    {   // all needed info read from header

                        // Treats counts whose sum exceeds the file's byte length as impossible;
                        // the long cast keeps the sum of two large ints from overflowing.
                        if (numberOfVertices < 0 || numberOfCells < 0 ||
                            (long)numberOfVertices + numberOfCells > streamReader.BaseStream.Length)
                        {
                            exception = ("Invalid file format - number of vertices and/or cells doesn't match file size.");
                            throw new FennoniaException(typeof(MeshLoader), exception);
                        }

                        dataSet = new DataSet(numberOfVertices, numberOfCells, 0);//memory allocation for mesh dataSet
                        // The list is stored by reference, so vertex properties read on later
                        // header lines still reach the DataSet.
                        dataSet.vertexPropertyInfoList = propertyInfoList;

                    }


                }

                // Counts the end_header line too, so headerLegth is the offset of the first body
                // byte for files with single line-feed line ends.
                headerLegth += currentReadLine.Length + 1;

                // Reached when the header ended before both the vertex and the face element were
                // found.
                if (neededInformation != 0)
                {
                     exception = ("Invalid file format - can't find number of triangles and/or number of vertices.");
                     throw new FennoniaException(typeof(MeshLoader), "Invalid file format - can't find number of triangles and/or number of vertices.");
                }



                //
                // allocate memory for attribs
                //
                dataSet.vertexAttrs = new UniformDataArray[dataSet.vertexPropertyInfoList.Count - 3];

                // The first three listed properties are taken as the coordinates; each later one
                // gets an array of numberOfVertices entries, Integer for integral types and Scalar
                // for float or double. With x, y, z, red, green, blue that is three Integer
                // arrays.
                for (int i = 0; i < dataSet.vertexPropertyInfoList.Count - 3; i++)
			    {
                    Type propType = dataSet.vertexPropertyInfoList[i + 3].type;

                    if (propType == typeof(byte) || propType == typeof(sbyte) ||
                        propType == typeof(int) || propType == typeof(uint) ||
                        propType == typeof(short) || propType == typeof(ushort) )
                    {
			            dataSet.vertexAttrs[i] = new UniformDataArray( typeof(Integer), numberOfVertices);
		            }
                    else if (propType == typeof(float) || propType == typeof(double))
                    {
                        dataSet.vertexAttrs[i] = new UniformDataArray(typeof(Scalar), numberOfVertices);
                    }

			    }
                
                

                // ASCII body: vertex lines come first, then face lines, both read through the same
                // StreamReader.
                if (format == Format.ascii)
                {   // ascii format - read vertices
                    ReadVertices(ref streamReader);
                    ReadFaces(ref streamReader);

                }
                else
                {   // binary format - read vertices
                    // Binary body: sizes and offsets gathered from the header are passed in;
                    // vertices must be read first because the face reader continues from the
                    // stream position they leave.
                    ReadVerticesBinary(ref streamReader, format, vertexDataLength, vertexCoordinateLength, numberOfVertices, headerLegth, dataSet.vertexPropertyInfoList);
                    ReadFacesBinary(ref streamReader, format, numberOfCells, faceListLengthLength, faceListItemLength, discardBytesB, discardBytesA);
                }
            }
            catch (Exception)
            {
                // Every exception, including a FennoniaException thrown above, is thrown again as
                // a new FennoniaException; the stored message wins, otherwise the current line
                // number is reported.
                streamReader.Close();
                if (exception == null)
                    throw new FennoniaException(typeof(MeshLoader), ("Error in input file on line " + currentLine + "."));
                else
                    throw new FennoniaException(typeof(MeshLoader), exception);
            }
            streamReader.Close();
            return dataSet;
        }
        /// <summary>
        /// Reads number of vertices or number of triangles from header.
        /// </summary>     
        private int IntNumber(string line)
        {   // read integer from in line after : (space and tabelator are ignoring)
            // Splits on space, colon and tab and parses the last token; a trailing separator
            // leaves an empty last token, which int.Parse rejects.
            string[] verticesLine = line.Split(" :\t".ToCharArray());
            return int.Parse(verticesLine[verticesLine.Length - 1]);
        }

        private Point3D ReadPoint3D(string line)
        {   // read three double from line
            string[] pointCoordinates;
            int index = 0;
            pointCoordinates = line.Split(" :\t".ToCharArray()); // spliting on space, : and tab

            // Moves the non-empty tokens to the front in place, so "1.5  2\t3 255" parses as 1.5,
            // 2, 3; tokens after the third are ignored.
            for (int i = 0; i < pointCoordinates.Length; i++) // eliminating all empty strings
            {
                if (pointCoordinates[i].Trim() != "")
                    pointCoordinates[index++] = pointCoordinates[i];
            }
            return new Point3D( double.Parse(pointCoordinates[0],nfi),
                                double.Parse(pointCoordinates[1],nfi),
                                double.Parse(pointCoordinates[2],nfi));
        }

        /// <summary>
        /// Reads vertices informations.
        /// </summary>
        private void ReadVertices( ref StreamReader streamReader )
        {
            Point3D point;
            String actLine;
            int i = 0;
            // Takes the next numberOfVertices non-blank lines as vertices; if the file ends first
            // the loop just stops without an error.
            while ((actLine = streamReader.ReadLine()) != null)   // reading all vertices
            {
                currentLine++;
                actLine = actLine.Trim();
                if (actLine == "") continue; //skip blank line
                point = ReadPoint3D(actLine);
                dataSet.AddVertex(i,point);            
                // Returns right after the last vertex, so the next line is left for ReadFaces.
                if ((++i) == numberOfVertices) return;
            }
        }

        private ICell ReadFace(string line)
        {   // read one triangle
            string[] cellLine;
            int[] vertices;
            int index = 0;
            cellLine = line.Split(" :\t".ToCharArray());

            for (int i = 0; i < cellLine.Length; i++) // eliminating all empty strings
            {
                if (cellLine[i].Trim() != "")
                    cellLine[index++] = cellLine[i];
            }

            // The first token is the index count: "4 0 1 2 3" gives four indices and a Polygon, "3
            // 0 1 2" gives a Triangle.
            int numOfIndexes = int.Parse(cellLine[0]);
            vertices = new int[numOfIndexes];
            for (int i = 0; i < numOfIndexes; i++)
            {
                vertices[i] = int.Parse(cellLine[i + 1]);

                // Each index must lie in 0 to numberOfVertices - 1.
                if (vertices[i] < 0 || vertices[i]>= numberOfVertices)
                {
                    exception = ("Error in input file on line " + currentLine + " - index is greater then number of vertices.");
                    throw new FennoniaException(typeof(MeshLoader), ("Error in input file on line " + currentLine + " - index is greater then number of vertices."));
                }
            }

            if (numOfIndexes == 3)
                return new Triangle(vertices[0], vertices[1], vertices[2]);

            return new Polygon(vertices);
        }



        /// <summary>
        /// Read triangles informations.
        /// </summary>
        private void ReadFaces( ref StreamReader streamReader )
        {            
            ICell cell;
            
            string actLine;
            int i = 0;

            while ((actLine = streamReader.ReadLine()) != null)   // reading all triangles
            {
                currentLine++;
                actLine = actLine.Trim();
                if (actLine == "") continue; //skip blank line
                cell = ReadFace(actLine);
                if (cell is Triangle)
                    dataSet.AddTriangle(i, (Triangle)cell);
                else
                    dataSet.AddPolygon(i, (Polygon)cell);

                if ((++i) == numberOfCells) break;
            }
            // Unlike the vertex reader, running out of lines before numberOfCells faces is an
            // error.
            if (i != numberOfCells)
            {
                exception = ("Error in input file - number of cells and/or vertices doesn't match.");
                throw new FennoniaException(typeof(MeshLoader), ("Error in input file - number of cells and/or vertices doesn't match."));
            }
        }


        /// <summary>
        /// Reverses original buffer to byte[4] in reversed order
        /// </summary>
        /// <param name="original">Buffer from file.</param>
        /// <param name="pos">First position of bytes (4) to reverse.</param>
        /// <returns>Reversed bytes.</returns>
        byte[] reverse4(byte[] original, int pos)
        {
            // Copies four bytes starting at pos in reverse order, so 01 02 03 04 becomes 04 03 02
            // 01; this turns big-endian file data into the order BitConverter reads on a
            // little-endian machine.
            byte[] reversed = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                reversed[i] = original[pos + 3 - i];
            }
            return reversed;
        }

        /// <summary>
        /// Two-byte form of reverse4, used for ushort list counts and indices.
        /// </summary>
        byte[] reverse2(byte[] original, int pos)
        {
            byte[] reversed = new byte[2];
            for (int i = 0; i < 2; i++)
            {
                reversed[i] = original[pos + 1 - i];
            }
            return reversed;
        }
        /// <summary>
        /// Eight-byte form of reverse4, used for double coordinates.
        /// </summary>
        byte[] reverse8(byte[] original, int pos)
        {
            byte[] reversed = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                reversed[i] = original[pos + 7 - i];
            }
            return reversed;
        }



        /// <summary>
        /// Reads vertices informations in binary format.
        /// </summary>
        private void ReadVerticesBinary(ref StreamReader streamReader, Format format, int vertexDataLength, int vertexCoordinateLength, int vertexCount, int headerLength, List<PropertyInfo> piList)
        {
            // Wraps the StreamReader's underlying stream. The StreamReader has buffered ahead of
            // the text it returned, so the position is set back to the header length before binary
            // reading.
            var br = new BinaryReader(streamReader.BaseStream);

            br.BaseStream.Seek(headerLength, SeekOrigin.Begin);

            if (format == Format.binary_big_endian)
            {
                for (int i = 0; i < vertexCount; i++)
                { // big endian means that bytes are ordered in reverse
                    // One whole vertex record is read, and only the three coordinates are decoded
                    // from it on this path.
                    byte[] vertexData = br.ReadBytes(vertexDataLength);
                    
                    double[] points = new double[3];

                    // The coordinate width comes from the first vertex property: 4 means floats at
                    // offsets 0, 4 and 8, and 8 means doubles at 0, 8 and 16.
                    if (vertexCoordinateLength == 4)
                    {   // floats
                        points[0] = BitConverter.ToSingle(reverse4(vertexData, 0), 0);
                        points[1] = BitConverter.ToSingle(reverse4(vertexData, 4), 0);
                        points[2] = BitConverter.ToSingle(reverse4(vertexData, 8), 0);
                    }
                    else if (vertexCoordinateLength == 8)
                    {   // doubles
                        points[0] = BitConverter.ToDouble(reverse8(vertexData, 0), 0);
                        points[1] = BitConverter.ToDouble(reverse8(vertexData, 8), 0);
                        points[2] = BitConverter.ToDouble(reverse8(vertexData, 16), 0);
                    }

                    
                    dataSet.AddVertex(i, new Point3D(points[0], points[1], points[2]));
                }
            }
            else
            {   // little endian means that bytes are in natural order

                for (int i = 0; i < vertexCount; i++)
                {
                    // Little-endian bytes go to BitConverter as they are.
                    byte[] vertexData = br.ReadBytes(vertexDataLength);

                    double[] points = new double[3];

                    if (vertexCoordinateLength == 4)
                    {   // floats

                        points[0] = BitConverter.ToSingle(vertexData, 0);
                        points[1] = BitConverter.ToSingle(vertexData, 4);
                        points[2] = BitConverter.ToSingle(vertexData, 8);

                        int pos = 12; // == 3 * 4B = point coordinates
                        // Attributes start right after the coordinates; with float coordinates the
                        // first colour byte is at offset 12.
                        ReadProps(i, vertexData, pos);
                    }
                    else if (vertexCoordinateLength == 8)
                    {   // doubles
                        points[0] = BitConverter.ToDouble(vertexData, 0);
                        points[1] = BitConverter.ToDouble(vertexData, 8);
                        points[2] = BitConverter.ToDouble(vertexData, 16);

                        int pos = 24; // == 3 * 8B = point coordinates
                        ReadProps(i, vertexData, pos);
                    }


                    dataSet.AddVertex(i, new Point3D( points[0], points[1], points[2] ));
                }
            }
        }

        /// <summary>
        /// Only attributes whose ply property type is byte are filled, one byte each. Other arrays are
        /// passed over without moving pos, so a wider property placed before a byte one would shift
        /// the offsets. The returned offset is not used by the callers.
        /// </summary>
        private int ReadProps(int i, byte[] buffer, int pos)
        {
            // Attribute j belongs to property j + 3, matching how ReadFile allocated vertexAttrs.
            for (int j = 0; j < dataSet.vertexAttrs.Length; j++)
            {
                UniformDataArray current = dataSet.vertexAttrs[j];

                if (dataSet.vertexPropertyInfoList[j + 3].type == typeof(byte))
                {
                    current[i] = new Integer(buffer[pos]);
                    pos++;
                }
            }
            return pos;
        }

        /// <summary>
        /// Range check for binary face indices, the same rule ReadFace applies in ASCII mode.
        /// </summary>
        private void CheckVertexIndex(int index)
        {
            if (index < 0 || index >= numberOfVertices)
            {
                exception = ("Error in input file - face index is out of range of vertices.");
                throw new FennoniaException(typeof(MeshLoader), exception);
            }
        }

        /// <summary>
        /// Reads triangles informations in binary format.
        /// </summary>
        private void ReadFacesBinary(ref StreamReader streamReader, Format format, int faceCount, int listLengthLength, int ListItemLength, int discardBytesBefore, int discardBytesAfter)
        {
            // A new BinaryReader on the same stream continues where ReadVerticesBinary stopped; no
            // seek is done here.
            var br = new BinaryReader(streamReader.BaseStream);

            if (format == Format.binary_big_endian)
            {
                for (int i = 0; i < faceCount; i++)
                {
                    // Per face: skip leading scalar properties, read the count, read count *
                    // item-size index bytes, then skip trailing properties. A uchar count of 3
                    // with int indices uses 1 + 12 bytes.
                    if (discardBytesBefore > 0)
                    {
                        br.ReadBytes(discardBytesBefore);
                    }
                    byte[] listLengthData = br.ReadBytes(listLengthLength);
                    int listLength = 0;

                    // Count widths of 1 and 2 bytes are decoded; the 2-byte count is byte-reversed
                    // first.
                    if (listLengthLength == 1)
                    {
                        listLength = listLengthData[0];
                    }
                    if (listLengthLength == 2)
                    {
                        listLength = BitConverter.ToUInt16(reverse2(listLengthData, 0), 0);
                    }
                    int[] indices = new int[listLength];

                    byte[] vertexIndices = br.ReadBytes(listLength * ListItemLength);

                    if (discardBytesAfter > 0)
                    {
                        br.ReadBytes(discardBytesAfter);
                    }

                    for (int j = 0; j < listLength; j++)
                    {   // process premutations
                        // Index j starts at j * ListItemLength. A 4-byte value above int.MaxValue
                        // turns negative when cast to int, and CheckVertexIndex then rejects it.
                        if (ListItemLength == 2)
                        {
                            indices[j] = BitConverter.ToUInt16(reverse2(vertexIndices, j * ListItemLength), 0);
                        }
                        else if (ListItemLength == 4)
                        {
                            indices[j] = (int)BitConverter.ToUInt32(reverse4(vertexIndices, j * ListItemLength), 0);
                        }
                        CheckVertexIndex(indices[j]);
                    }

                    // Three indices make a Triangle and any other count makes a Polygon; i is the
                    // cell slot in both cases.
                    if (listLength == 3)
                        dataSet.AddTriangle(i, new Triangle(indices[0], indices[1], indices[2]));
                    else
                        dataSet.AddPolygon(i, new Polygon(indices));
                }
            }
            else
            {
                // Same record layout as the big-endian branch, decoded without reversing bytes.
                for (int i = 0; i < faceCount; i++)
                {
                    if (discardBytesBefore > 0)
                    {
                        br.ReadBytes(discardBytesBefore);
                    }

                    byte[] listLengthData = br.ReadBytes(listLengthLength);
                    int listLength = 0;

                    if (listLengthLength == 1)
                    {
                        listLength = listLengthData[0];
                    }
                    if (listLengthLength == 2)
                    {
                        listLength = BitConverter.ToUInt16(listLengthData, 0);
                    }

                    int[] indices = new int[listLength];

                    byte[] vertexIndices = br.ReadBytes(listLength * ListItemLength);

                    if (discardBytesAfter > 0)
                    {
                        br.ReadBytes(discardBytesAfter);
                    }


                    for (int j = 0; j < listLength; j++)
                    {   // process premutations

                        if (ListItemLength == 2)
                        {
                            indices[j] = BitConverter.ToUInt16(vertexIndices, j * ListItemLength);
                        }
                        else if (ListItemLength == 4)
                        {
                            indices[j] = (int)BitConverter.ToUInt32(vertexIndices, j * ListItemLength);
                        }
                        CheckVertexIndex(indices[j]);
                    }

                    if (listLength == 3)
                        dataSet.AddTriangle(i, new Triangle(indices[0], indices[1], indices[2]));
                    else
                        dataSet.AddPolygon( i, new Polygon( indices ));
                }
            }
        }
    }
}
