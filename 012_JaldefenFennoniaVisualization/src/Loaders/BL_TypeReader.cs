/*
 * Decodes one binary-encoded attribute element at a time from a BinaryReader and assigns it into a
 * FennoniaArray at an index the caller supplies. An instance is built with the attribute's name,
 * type string, component count and destination array. SetTheStreamReader must then be called and
 * IndecesToWriteTo set before one of the Read methods runs. Each Read method consumes its
 * element's bytes from the reader's current position, converts every component to the target value
 * type, and assigns the result through the array's indexer. Methods without the Inv suffix rely on
 * BinaryReader's little-endian decoding, while Inv methods fetch raw bytes, reverse each
 * component's bytes and decode them with BitConverter. Scratch value objects, byte buffers and the
 * loop counter are instance fields reused across calls.
 */
using System;
using System.IO;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Loaders
{
    /// <summary>
    /// Ties one attribute description to the reader and destination it works on. Each Read method
    /// handles one element layout and returns nothing, so its result is visible only through the
    /// FennoniaArray. The loop counter and scratch buffers are instance fields, so one instance
    /// must not run two reads at the same time.
    /// </summary>
    public class BL_TypeReader
    {
        // The name of the attribute.
        private string attrName;
        /// <summary>
        /// Read-only and set once by the constructor; nothing in this class changes it afterwards.
        /// </summary>
        public string AttrName
        {
            get { return attrName; }
        }

        // The type of the attribute.
        private string attrType;
        /// <summary>
        /// Stored exactly as given. No method here parses it or checks it against the Read method
        /// being called, so the caller has to keep the two consistent.
        /// </summary>
        public string AttrType
        {
            get { return attrType; }
        }
        
        // The dimension of the attribute type (number of vector components).
        private int attrTypeDimension;
        /// <summary>
        /// Only the vecN methods use this, as their component count. The scal, vec2 and vec3
        /// methods read a fixed number of components whatever it holds. With a dimension of 4,
        /// ReadFloat32vecN consumes 4 × 4 = 16 bytes, while ReadFloat32vec3 still consumes 12.
        /// </summary>
        public int AttrTypeDimension
        {
            get { return attrTypeDimension; }
        }
        
        /// <summary>
        /// Null until SetTheStreamReader is called. Every Read method dereferences it, so calling
        /// one earlier throws NullReferenceException before any byte is consumed.
        /// </summary>
        private BinaryReader streamReaderToReadFrom;
        /// <summary>
        /// Returns the same BinaryReader instance, so reading through it elsewhere moves the
        /// position the next Read method starts from.
        /// </summary>
        public BinaryReader StreamReaderToReadFrom
        {
            get { return streamReaderToReadFrom; }
        }

        /// <summary>
        /// Destination of every decoded value; set by the constructor and not replaced afterwards.
        /// </summary>
        private FennoniaArray MvearrayToWriteTo;
        public FennoniaArray FennoniaArrayToWriteTo
        {
            get { return MvearrayToWriteTo; }
        }

        /// <summary>
        /// Every Read method uses this as the destination index. No method here advances it, so the
        /// caller must set the next index before each element; otherwise consecutive reads are
        /// assigned to the same index.
        /// </summary>
        private int[] indecesToWriteTo;
        public int[] IndecesToWriteTo
        {
            get { return indecesToWriteTo; }
            // No validation is done here. The array reference is stored as given and used by every
            // following Read call.
            set { indecesToWriteTo = value; }
        }
        
        // Whether the bytes should be inverted before converting them into native C# types.
        private bool invertEndian;
        /// <summary>
        /// Only stored and exposed; no Read method consults it. Byte reversal happens only in the
        /// methods with the Inv suffix.
        /// </summary>
        public bool InvertEndian
        {
            get { return invertEndian; }
        }

        /// The constructor of this BL_TypeReader.
        public BL_TypeReader(string attrName, string attrType, int attrTypeDimension, FennoniaArray arrayToWriteTo, bool invertEndian)
        {
            // The constructor only stores its arguments and preallocates scratch objects; it reads
            // nothing from a stream.
            this.attrName = attrName;
            
            // The array the read values are written to.
            MvearrayToWriteTo = arrayToWriteTo;
            
            this.attrType = attrType;
            this.attrTypeDimension = attrTypeDimension;
            
            this.invertEndian = invertEndian;

            // A negative attrTypeDimension makes this allocation throw OverflowException, so
            // construction fails before any read. A dimension of 0 gives an empty array, and the
            // vecN loops then read nothing.
            vecN = new double[attrTypeDimension];
            // Scratch value objects shared by the scal, vec2 and vec3 methods. Many of those
            // methods set a property on one of these and assign it into the array, rather than
            // building a fresh object for each element.
            scalarValue = new Scalar(0d);
            integerValue = new Integer(0);
            vector2DValue = new Vector2D(0d, 0d);
            vector3DValue = new Vector3D(0d, 0d, 0d);

        } // End of the constructor BL_TypeReader

        /// Method 1:
        /// As the name suggests it, this method is supposed to set the streamReader variable.
        public void SetTheStreamReader(BinaryReader reader)
        {
            // Must be called before any Read method. Each following read continues from the shared
            // stream's current position, and passing a different reader switches all later reads
            // to that stream.
            streamReaderToReadFrom = reader;
        }


        /// <summary>
        /// Shared loop counter for every vecN method. Because it is a field rather than a local,
        /// each loop's initializer resets it, and the methods cannot safely interleave.
        /// </summary>
        private int i;
        /// <summary>
        /// Each vecN method replaces this with a new array of attrTypeDimension elements before
        /// filling it, so no two VectorND values are constructed from the same array.
        /// </summary>
        private double[] vecN = null;
        private Scalar scalarValue;
        private Integer integerValue;
        private Vector2D vector2DValue;
        private Vector3D vector3DValue;
        /// <summary>
        /// In each pair, the A array is replaced by whatever array ReadBytes returns on each call.
        /// The B array is allocated once here and overwritten in place with the reversed bytes, and
        /// B is what BitConverter decodes. Sizes follow element widths, from 2 bytes for one 16-bit
        /// component up to 24 bytes for three 64-bit components.
        /// </summary>
        private byte[] twoBytesA = null, twoBytesB = new byte[2];
        private byte[] fourBytesA = null, fourBytesB = new byte[4];
        private byte[] sixBytesA = null, sixBytesB = new byte[6];
        private byte[] eightBytesA = null, eightBytesB = new byte[8];
        private byte[] twelveBytesA = null, twelveBytesB = new byte[12];
        private byte[] sixteenBytesA = null, sixteenBytesB = new byte[16];
        private byte[] twentyFourBytesA = null, twentyFourBytesB = new byte[24];



        #region Reading 8-bit integer data.

        /// <summary>
        /// Stores a value from 0 to 255 by setting Value on the reused integerValue. A single byte
        /// has no byte order, which is why the 8-bit group has no Inv variants. At end of stream,
        /// ReadByte throws EndOfStreamException and nothing is assigned.
        /// </summary>
        public void ReadUInt8scal()
        {
            integerValue.Value = streamReaderToReadFrom.ReadByte();
            MvearrayToWriteTo[indecesToWriteTo] = integerValue;             /// Writes the value to the FennoNia valorized Array
        }
        /// <summary>
        /// Two bytes are taken in stream order, X then Y, and each is widened to double, so 0xC8
        /// becomes 200.0.
        /// </summary>
        public void ReadUInt8vec2()
        {
            vector2DValue.X = (double)streamReaderToReadFrom.ReadByte();
            vector2DValue.Y = (double)streamReaderToReadFrom.ReadByte();
            MvearrayToWriteTo[indecesToWriteTo] = vector2DValue;
        }
        /// <summary>
        /// Consumes three bytes, assigned to X, Y and Z in that order.
        /// </summary>
        public void ReadUInt8vec3()
        {
            vector3DValue.X = (double)streamReaderToReadFrom.ReadByte();
            vector3DValue.Y = (double)streamReaderToReadFrom.ReadByte();
            vector3DValue.Z = (double)streamReaderToReadFrom.ReadByte();
            MvearrayToWriteTo[indecesToWriteTo] = vector3DValue;
        }
        /// <summary>
        /// Reads attrTypeDimension unsigned bytes into a new array and wraps it in a VectorND. With
        /// a dimension of 0, nothing is read and an empty array is passed.
        /// </summary>
        public void ReadUInt8vecN()
        {
            vecN = new double[attrTypeDimension];
            for (i = 0; i < attrTypeDimension; i++)
                vecN[i] = (double)streamReaderToReadFrom.ReadByte();
            MvearrayToWriteTo[indecesToWriteTo] = new VectorND(vecN);
        }

        /// <summary>
        /// ReadSByte treats the byte as two's complement, so 0xFF gives -1 here, where
        /// ReadUInt8scal would give 255. This method replaces integerValue with the result of the
        /// Integer conversion instead of setting Value on the existing object.
        /// </summary>
        public void ReadInt8scal()
        {
            integerValue = (Integer)(int)streamReaderToReadFrom.ReadSByte();
            MvearrayToWriteTo[indecesToWriteTo] = integerValue;
        }
        /// <summary>
        /// Signed bytes widen to doubles from -128.0 to 127.0.
        /// </summary>
        public void ReadInt8vec2()
        {
            vector2DValue.X = (double)streamReaderToReadFrom.ReadSByte();
            vector2DValue.Y = (double)streamReaderToReadFrom.ReadSByte();
            MvearrayToWriteTo[indecesToWriteTo] = vector2DValue;
        }
        /// <summary>
        /// Three signed bytes, read in X, Y, Z order.
        /// </summary>
        public void ReadInt8vec3()
        {
            vector3DValue.X = (double)streamReaderToReadFrom.ReadSByte();
            vector3DValue.Y = (double)streamReaderToReadFrom.ReadSByte();
            vector3DValue.Z = (double)streamReaderToReadFrom.ReadSByte();
            MvearrayToWriteTo[indecesToWriteTo] = vector3DValue;
        }
        /// <summary>
        /// Same layout as ReadUInt8vecN but signed, so 0x80 in any position becomes -128.0.
        /// </summary>
        public void readInt8vecN()
        {
            vecN = new double[attrTypeDimension];
            for (i = 0; i < attrTypeDimension; i++)
                vecN[i] = (double)streamReaderToReadFrom.ReadSByte();
            MvearrayToWriteTo[indecesToWriteTo] = new VectorND(vecN);
        }
        #endregion


        #region Reading 16-bit integer data.

        /// <summary>
        /// BinaryReader decodes little-endian, so bytes 01 02 give 0x0201 = 513. Any value up to
        /// 65535 fits an int before the Integer conversion.
        /// </summary>
        public void ReadUInt16scal()
        {
            integerValue = (Integer)(int)streamReaderToReadFrom.ReadUInt16();
            MvearrayToWriteTo[indecesToWriteTo] = integerValue;
        }
        /// <summary>
        /// Consumes four bytes: the first two form X and the next two form Y, each decoded
        /// little-endian.
        /// </summary>
        public void ReadUInt16vec2()
        {
            vector2DValue.X = (double)streamReaderToReadFrom.ReadUInt16();
            vector2DValue.Y = (double)streamReaderToReadFrom.ReadUInt16();
            MvearrayToWriteTo[indecesToWriteTo] = vector2DValue;
        }
        /// <summary>
        /// Consumes six bytes; each consecutive pair is one little-endian component.
        /// </summary>
        public void ReadUInt16vec3()
        {
            vector3DValue.X = (double)streamReaderToReadFrom.ReadUInt16();
            vector3DValue.Y = (double)streamReaderToReadFrom.ReadUInt16();
            vector3DValue.Z = (double)streamReaderToReadFrom.ReadUInt16();
            MvearrayToWriteTo[indecesToWriteTo] = vector3DValue;
        }
        /// <summary>
        /// Consumes 2 × attrTypeDimension bytes; the components stay non-negative.
        /// </summary>
        public void ReadUInt16vecN()
        {
            vecN = new double[attrTypeDimension];
            for (i = 0; i < attrTypeDimension; i++)
                vecN[i] = (double)streamReaderToReadFrom.ReadUInt16();
            MvearrayToWriteTo[indecesToWriteTo] = new VectorND(vecN);
        }

        /// <summary>
        /// Swaps the two bytes, then BitConverter decodes them in the host's byte order, so on a
        /// little-endian host the pair is read as big-endian. For example, bytes 01 02 become 02 01
        /// and give 0x0102 = 258. If fewer than two bytes remain, ReadBytes returns a shorter array
        /// and the index access throws IndexOutOfRangeException rather than EndOfStreamException.
        /// </summary>
        public void ReadUInt16scalInv()
        {
            twoBytesA = streamReaderToReadFrom.ReadBytes(2);
            twoBytesB[0] = twoBytesA[1];
            twoBytesB[1] = twoBytesA[0];
            integerValue.Value = BitConverter.ToUInt16(twoBytesB, 0);
            MvearrayToWriteTo[indecesToWriteTo] = integerValue;
        }
        /// <summary>
        /// Each component's pair is swapped into the matching slot of the reused 4-byte buffer.
        /// BitConverter reads X at offset 0 and Y at offset 2, so each offset must match the slots
        /// written just before it. On a little-endian host, bytes 00 0A 01 00 decode to X = 10 and
        /// Y = 256.
        /// </summary>
        public void ReadUInt16vec2Inv()
        {
            fourBytesA = streamReaderToReadFrom.ReadBytes(4);
            fourBytesB[1] = fourBytesA[0];
            fourBytesB[0] = fourBytesA[1];
            vector2DValue.X = (double)BitConverter.ToUInt16(fourBytesB, 0);
            fourBytesB[3] = fourBytesA[2];
            fourBytesB[2] = fourBytesA[3];
            vector2DValue.Y = (double)BitConverter.ToUInt16(fourBytesB, 2);
            MvearrayToWriteTo[indecesToWriteTo] = vector2DValue;
        }
        /// <summary>
        /// All six bytes come from one ReadBytes call. Pairs (0,1), (2,3) and (4,5) are then
        /// swapped and decoded at offsets 0, 2 and 4.
        /// </summary>
        public void ReadUInt16vec3Inv()
        {
            sixBytesA = streamReaderToReadFrom.ReadBytes(6);
            sixBytesB[1] = sixBytesA[0];
            sixBytesB[0] = sixBytesA[1];
            vector3DValue.X = (double)BitConverter.ToUInt16(sixBytesB, 0);
            sixBytesB[3] = sixBytesA[2];
            sixBytesB[2] = sixBytesA[3];
            vector3DValue.Y = (double)BitConverter.ToUInt16(sixBytesB, 2);
            sixBytesB[5] = sixBytesA[4];
            sixBytesB[4] = sixBytesA[5];
            vector3DValue.Z = (double)BitConverter.ToUInt16(sixBytesB, 4);
            MvearrayToWriteTo[indecesToWriteTo] = vector3DValue;
        }
        /// <summary>
        /// Each loop pass reads and swaps one two-byte component into the reused twoBytesB buffer.
        /// The component is decoded before the next pass overwrites that buffer, so the order of
        /// these steps matters.
        /// </summary>
        public void ReadUInt16vecNInv()
        {
            vecN = new double[attrTypeDimension];
            for (i = 0; i < attrTypeDimension; i++)
            {
                twoBytesA = streamReaderToReadFrom.ReadBytes(2);
                twoBytesB[0] = twoBytesA[1];
                twoBytesB[1] = twoBytesA[0];
                vecN[i] = (double)BitConverter.ToUInt16(twoBytesB, 0);
            }
            MvearrayToWriteTo[indecesToWriteTo] = new VectorND(vecN);
        }

        /// <summary>
        /// Signed little-endian: bytes FE FF give 0xFFFE = -2.
        /// </summary>
        public void ReadInt16scal()
        {
            integerValue.Value = streamReaderToReadFrom.ReadInt16();
            MvearrayToWriteTo[indecesToWriteTo] = integerValue;
        }
        /// <summary>
        /// Two signed 16-bit components, X first; each widens exactly to double.
        /// </summary>
        public void ReadInt16vec2()
        {
            vector2DValue.X = (double)streamReaderToReadFrom.ReadInt16();
            vector2DValue.Y = (double)streamReaderToReadFrom.ReadInt16();
            MvearrayToWriteTo[indecesToWriteTo] = vector2DValue;
        }
        /// <summary>
        /// Six bytes in X, Y, Z order, each pair decoded as signed little-endian.
        /// </summary>
        public void ReadInt16vec3()
        {
            vector3DValue.X = (double)streamReaderToReadFrom.ReadInt16();
            vector3DValue.Y = (double)streamReaderToReadFrom.ReadInt16();
            vector3DValue.Z = (double)streamReaderToReadFrom.ReadInt16();
            MvearrayToWriteTo[indecesToWriteTo] = vector3DValue;
        }
        /// <summary>
        /// Consumes 2 × attrTypeDimension bytes; components range from -32768.0 to 32767.0.
        /// </summary>
        public void ReadInt16vecN()
        {
            vecN = new double[attrTypeDimension];
            for (i = 0; i < attrTypeDimension; i++)
                vecN[i] = (double)streamReaderToReadFrom.ReadInt16();
            MvearrayToWriteTo[indecesToWriteTo] = new VectorND(vecN);
        }

        /// <summary>
        /// On a little-endian host this reads big-endian. Bytes FF FE are swapped to FE FF and
        /// ToInt16 yields -2, whereas ReadInt16scal on the same bytes yields 0xFEFF = -257.
        /// </summary>
        public void ReadInt16scalInv()
        {
            twoBytesA = streamReaderToReadFrom.ReadBytes(2);
            twoBytesB[0] = twoBytesA[1];
            twoBytesB[1] = twoBytesA[0];
            integerValue.Value = BitConverter.ToInt16(twoBytesB, 0);
            MvearrayToWriteTo[indecesToWriteTo] = integerValue;
        }
        /// <summary>
        /// Same slot layout as ReadUInt16vec2Inv; the only difference is that ToInt16 keeps the
        /// sign bit, so a swapped pair FF FF gives -1 instead of 65535.
        /// </summary>
        public void ReadInt16vec2Inv()
        {
            fourBytesA = streamReaderToReadFrom.ReadBytes(4);
            fourBytesB[1] = fourBytesA[0];
            fourBytesB[0] = fourBytesA[1];
            vector2DValue.X = (double)BitConverter.ToInt16(fourBytesB, 0);
            fourBytesB[3] = fourBytesA[2];
            fourBytesB[2] = fourBytesA[3];
            vector2DValue.Y = (double)BitConverter.ToInt16(fourBytesB, 2);
            MvearrayToWriteTo[indecesToWriteTo] = vector2DValue;
        }
        /// <summary>
        /// Pairs (0,1), (2,3) and (4,5) are swapped and decoded as signed values at offsets 0, 2
        /// and 4.
        /// </summary>
        public void ReadInt16vec3Inv()
        {
            sixBytesA = streamReaderToReadFrom.ReadBytes(6);
            sixBytesB[1] = sixBytesA[0];
            sixBytesB[0] = sixBytesA[1];
            vector3DValue.X = (double)BitConverter.ToInt16(sixBytesB, 0);
            sixBytesB[3] = sixBytesA[2];
            sixBytesB[2] = sixBytesA[3];
            vector3DValue.Y = (double)BitConverter.ToInt16(sixBytesB, 2);
            sixBytesB[5] = sixBytesA[4];
            sixBytesB[4] = sixBytesA[5];
            vector3DValue.Z = (double)BitConverter.ToInt16(sixBytesB, 4);
            MvearrayToWriteTo[indecesToWriteTo] = vector3DValue;
        }
        /// <summary>
        /// Each pass swaps one pair into twoBytesB and decodes it before the next pass reuses the
        /// buffer.
        /// </summary>
        public void ReadInt16vecNInv()
        {
            vecN = new double[attrTypeDimension];
            for (i = 0; i < attrTypeDimension; i++)
            {
                twoBytesA = streamReaderToReadFrom.ReadBytes(2);
                twoBytesB[0] = twoBytesA[1];
                twoBytesB[1] = twoBytesA[0];
                vecN[i] = (double)BitConverter.ToInt16(twoBytesB, 0);
            }
            MvearrayToWriteTo[indecesToWriteTo] = new VectorND(vecN);
        }

        #endregion


        #region Reading 32-bit integer data.

        /// <summary>
        /// ReadUInt32 can return up to 4294967295. In the default unchecked context, the (int) cast
        /// wraps values above 2147483647 to negative numbers, so 4294967295 is stored as -1 and
        /// 2147483648 as -2147483648.
        /// </summary>
        public void readUInt32scal()
        {
            integerValue = new Integer((int)streamReaderToReadFrom.ReadUInt32());
            MvearrayToWriteTo[indecesToWriteTo] = integerValue;
        }
        /// <summary>
        /// Unsigned 32-bit values convert to double exactly, so the vector components keep the full
        /// range that the scalar variant wraps.
        /// </summary>
        public void readUInt32vec2()
        {
            vector2DValue.X = (double)streamReaderToReadFrom.ReadUInt32();
            vector2DValue.Y = (double)streamReaderToReadFrom.ReadUInt32();
            MvearrayToWriteTo[indecesToWriteTo] = vector2DValue;
        }
        /// <summary>
        /// Twelve bytes, X, Y, Z, each decoded little-endian and converted exactly to double.
        /// </summary>
        public void readUInt32vec3()
        {
            vector3DValue.X = (double)streamReaderToReadFrom.ReadUInt32();
            vector3DValue.Y = (double)streamReaderToReadFrom.ReadUInt32();
            vector3DValue.Z = (double)streamReaderToReadFrom.ReadUInt32();
            MvearrayToWriteTo[indecesToWriteTo] = vector3DValue;
        }
        /// <summary>
        /// Consumes 4 × attrTypeDimension bytes.
        /// </summary>
        public void readUInt32vecN()
        {
            vecN = new double[attrTypeDimension];
            for (i = 0; i < attrTypeDimension; i++)
                vecN[i] = (double)streamReaderToReadFrom.ReadUInt32();
            MvearrayToWriteTo[indecesToWriteTo] = new VectorND(vecN);
        }
        /// <summary>
        /// Reverses all four bytes, index 3 to 0, so a big-endian value decodes correctly on a
        /// little-endian host. For example, 00 00 01 00 becomes 00 01 00 00 and gives 256. The int
        /// cast then wraps values above 2147483647, as in readUInt32scal.
        /// </summary>
        public void ReadUInt32scalInv()
        {
            fourBytesA = streamReaderToReadFrom.ReadBytes(4);
            fourBytesB[0] = fourBytesA[3];
            fourBytesB[1] = fourBytesA[2];
            fourBytesB[2] = fourBytesA[1];
            fourBytesB[3] = fourBytesA[0];
            // Stored as an Integer, as the plain readUInt32scal stores it.
            integerValue = new Integer((int)BitConverter.ToUInt32(fourBytesB, 0));
            MvearrayToWriteTo[indecesToWriteTo] = integerValue;
        }
        /// <summary>
        /// The first four bytes are reversed into slots 0 to 3 and decoded as X. The last four go
        /// into slots 4 to 7 and are decoded as Y at offset 4.
        /// </summary>
        public void ReadUInt32vec2Inv()
        {
            eightBytesA = streamReaderToReadFrom.ReadBytes(8);
            eightBytesB[0] = eightBytesA[3];
            eightBytesB[1] = eightBytesA[2];
            eightBytesB[2] = eightBytesA[1];
            eightBytesB[3] = eightBytesA[0];
            vector2DValue.X = (double)BitConverter.ToUInt32(eightBytesB, 0);
            eightBytesB[4] = eightBytesA[7];
            eightBytesB[5] = eightBytesA[6];
            eightBytesB[6] = eightBytesA[5];
            eightBytesB[7] = eightBytesA[4];
            vector2DValue.Y = (double)BitConverter.ToUInt32(eightBytesB, 4);
            MvearrayToWriteTo[indecesToWriteTo] = vector2DValue;
        }
        /// <summary>
        /// Three four-byte groups, each reversed within itself. Group k fills slots 4k to 4k+3 and
        /// is decoded at offset 4k, so X, Y and Z use offsets 0, 4 and 8.
        /// </summary>
        public void ReadUInt32vec3Inv()
        {
            twelveBytesA = streamReaderToReadFrom.ReadBytes(12);
            twelveBytesB[0] = twelveBytesA[3];
            twelveBytesB[1] = twelveBytesA[2];
            twelveBytesB[2] = twelveBytesA[1];
            twelveBytesB[3] = twelveBytesA[0];
            vector3DValue.X = (double)BitConverter.ToUInt32(twelveBytesB, 0);
            twelveBytesB[4] = twelveBytesA[7];
            twelveBytesB[5] = twelveBytesA[6];
            twelveBytesB[6] = twelveBytesA[5];
            twelveBytesB[7] = twelveBytesA[4];
            vector3DValue.Y = (double)BitConverter.ToUInt32(twelveBytesB, 4);
            twelveBytesB[8] = twelveBytesA[11];
            twelveBytesB[9] = twelveBytesA[10];
            twelveBytesB[10] = twelveBytesA[9];
            twelveBytesB[11] = twelveBytesA[8];
            vector3DValue.Z = (double)BitConverter.ToUInt32(twelveBytesB, 8);
            MvearrayToWriteTo[indecesToWriteTo] = vector3DValue;
        }
        /// <summary>
        /// Each pass reverses one four-byte component into fourBytesB and decodes it before the
        /// next pass overwrites it.
        /// </summary>
        public void ReadUInt32vecNInv()
        {
            vecN = new double[attrTypeDimension];
            for (i = 0; i < attrTypeDimension; i++)
            {
                fourBytesA = streamReaderToReadFrom.ReadBytes(4);
                fourBytesB[0] = fourBytesA[3];
                fourBytesB[1] = fourBytesA[2];
                fourBytesB[2] = fourBytesA[1];
                fourBytesB[3] = fourBytesA[0];
                vecN[i] = (double)BitConverter.ToUInt32(fourBytesB, 0);
            }
            MvearrayToWriteTo[indecesToWriteTo] = new VectorND(vecN);
        }

        /// <summary>
        /// ReadInt32 already returns an int, so it converts straight to Integer without the
        /// intermediate cast the unsigned variant needs.
        /// </summary>
        public void ReadInt32scal()
        {
            integerValue = (Integer)streamReaderToReadFrom.ReadInt32();
            MvearrayToWriteTo[indecesToWriteTo] = integerValue;
        }
        /// <summary>
        /// Two signed 32-bit components; every int value is exact as a double.
        /// </summary>
        public void ReadInt32vec2()
        {
            vector2DValue.X = (double)streamReaderToReadFrom.ReadInt32();
            vector2DValue.Y = (double)streamReaderToReadFrom.ReadInt32();
            MvearrayToWriteTo[indecesToWriteTo] = vector2DValue;
        }
        /// <summary>
        /// Twelve bytes, read as three signed little-endian components.
        /// </summary>
        public void ReadInt32vec3()
        {
            vector3DValue.X = (double)streamReaderToReadFrom.ReadInt32();
            vector3DValue.Y = (double)streamReaderToReadFrom.ReadInt32();
            vector3DValue.Z = (double)streamReaderToReadFrom.ReadInt32();
            MvearrayToWriteTo[indecesToWriteTo] = vector3DValue;
        }
        /// <summary>
        /// Consumes 4 × attrTypeDimension bytes as signed components.
        /// </summary>
        public void ReadInt32vecN()
        {
            vecN = new double[attrTypeDimension];
            for (i = 0; i < attrTypeDimension; i++)
                vecN[i] = (double)streamReaderToReadFrom.ReadInt32();
            MvearrayToWriteTo[indecesToWriteTo] = new VectorND(vecN);
        }
        /// <summary>
        /// Reversed bytes FF FF FF FE become FE FF FF FF, and ToInt32 yields -2 on a little-endian
        /// host.
        /// </summary>
        public void ReadInt32scalInv()
        {
            fourBytesA = streamReaderToReadFrom.ReadBytes(4);
            fourBytesB[0] = fourBytesA[3];
            fourBytesB[1] = fourBytesA[2];
            fourBytesB[2] = fourBytesA[1];
            fourBytesB[3] = fourBytesA[0];
            // Stored as an Integer, as the plain ReadInt32scal stores it.
            integerValue = (Integer)BitConverter.ToInt32(fourBytesB, 0);
            MvearrayToWriteTo[indecesToWriteTo] = integerValue;
        }
        /// <summary>
        /// Same slot layout as ReadUInt32vec2Inv, with signed decoding.
        /// </summary>
        public void ReadInt32vec2Inv()
        {
            eightBytesA = streamReaderToReadFrom.ReadBytes(8);
            eightBytesB[0] = eightBytesA[3];
            eightBytesB[1] = eightBytesA[2];
            eightBytesB[2] = eightBytesA[1];
            eightBytesB[3] = eightBytesA[0];
            vector2DValue.X = (double)BitConverter.ToInt32(eightBytesB, 0);
            eightBytesB[4] = eightBytesA[7];
            eightBytesB[5] = eightBytesA[6];
            eightBytesB[6] = eightBytesA[5];
            eightBytesB[7] = eightBytesA[4];
            vector2DValue.Y = (double)BitConverter.ToInt32(eightBytesB, 4);
            MvearrayToWriteTo[indecesToWriteTo] = vector2DValue;
        }
        /// <summary>
        /// Groups at slots 0–3, 4–7 and 8–11 are each reversed and decoded as signed values.
        /// </summary>
        public void ReadInt32vec3Inv()
        {
            twelveBytesA = streamReaderToReadFrom.ReadBytes(12);
            twelveBytesB[0] = twelveBytesA[3];
            twelveBytesB[1] = twelveBytesA[2];
            twelveBytesB[2] = twelveBytesA[1];
            twelveBytesB[3] = twelveBytesA[0];
            vector3DValue.X = (double)BitConverter.ToInt32(twelveBytesB, 0);
            twelveBytesB[4] = twelveBytesA[7];
            twelveBytesB[5] = twelveBytesA[6];
            twelveBytesB[6] = twelveBytesA[5];
            twelveBytesB[7] = twelveBytesA[4];
            vector3DValue.Y = (double)BitConverter.ToInt32(twelveBytesB, 4);
            twelveBytesB[8] = twelveBytesA[11];
            twelveBytesB[9] = twelveBytesA[10];
            twelveBytesB[10] = twelveBytesA[9];
            twelveBytesB[11] = twelveBytesA[8];
            vector3DValue.Z = (double)BitConverter.ToInt32(twelveBytesB, 8);
            MvearrayToWriteTo[indecesToWriteTo] = vector3DValue;
        }
        /// <summary>
        /// Reverses and decodes one four-byte signed component per pass.
        /// </summary>
        public void ReadInt32vecNInv()
        {
            vecN = new double[attrTypeDimension];
            for (i = 0; i < attrTypeDimension; i++)
            {
                fourBytesA = streamReaderToReadFrom.ReadBytes(4);
                fourBytesB[0] = fourBytesA[3];
                fourBytesB[1] = fourBytesA[2];
                fourBytesB[2] = fourBytesA[1];
                fourBytesB[3] = fourBytesA[0];
                vecN[i] = (double)BitConverter.ToInt32(fourBytesB, 0);
            }
            MvearrayToWriteTo[indecesToWriteTo] = new VectorND(vecN);
        }

        /// <summary>
        /// ReadSingle decodes a little-endian IEEE 754 single, and the result goes into
        /// scalarValue, not an Integer. Widening to double is exact, so 0.1f is stored as
        /// 0.10000000149011612 rather than 0.1.
        /// </summary>
        public void ReadFloat32scal()
        {
            scalarValue.Value = (double)streamReaderToReadFrom.ReadSingle();
            MvearrayToWriteTo[indecesToWriteTo] = scalarValue;
        }
        /// <summary>
        /// Two floats, X then Y, each widened exactly to double.
        /// </summary>
        public void ReadFloat32vec2()
        {
            vector2DValue.X = (double)streamReaderToReadFrom.ReadSingle();
            vector2DValue.Y = (double)streamReaderToReadFrom.ReadSingle();
            MvearrayToWriteTo[indecesToWriteTo] = vector2DValue;
        }
        /// <summary>
        /// Twelve bytes, read as three little-endian floats in X, Y, Z order.
        /// </summary>
        public void ReadFloat32vec3()
        {
            vector3DValue.X = (double)streamReaderToReadFrom.ReadSingle();
            vector3DValue.Y = (double)streamReaderToReadFrom.ReadSingle();
            vector3DValue.Z = (double)streamReaderToReadFrom.ReadSingle();
            MvearrayToWriteTo[indecesToWriteTo] = vector3DValue;
        }
        /// <summary>
        /// Consumes 4 × attrTypeDimension bytes as floats.
        /// </summary>
        public void readFloat32vecN()
        {
            vecN = new double[attrTypeDimension];
            for (i = 0; i < attrTypeDimension; i++)
                vecN[i] = (double)streamReaderToReadFrom.ReadSingle();
            MvearrayToWriteTo[indecesToWriteTo] = new VectorND(vecN);
        }

        /// <summary>
        /// The reversed bytes are reinterpreted as a float, so reversal must finish before
        /// conversion. For example, big-endian 3F 80 00 00 becomes 00 00 80 3F and decodes to 1.0
        /// on a little-endian host.
        /// </summary>
        public void ReadFloat32scalInv()
        {
            fourBytesA = streamReaderToReadFrom.ReadBytes(4);
            fourBytesB[0] = fourBytesA[3];
            fourBytesB[1] = fourBytesA[2];
            fourBytesB[2] = fourBytesA[1];
            fourBytesB[3] = fourBytesA[0];
            scalarValue.Value = (double)BitConverter.ToSingle(fourBytesB, 0);
            MvearrayToWriteTo[indecesToWriteTo] = scalarValue;
        }
        /// <summary>
        /// Each four-byte group is reversed into its own half of the buffer and decoded at offset 0
        /// for X and 4 for Y.
        /// </summary>
        public void ReadFloat32vec2Inv()
        {
            eightBytesA = streamReaderToReadFrom.ReadBytes(8);
            eightBytesB[0] = eightBytesA[3];
            eightBytesB[1] = eightBytesA[2];
            eightBytesB[2] = eightBytesA[1];
            eightBytesB[3] = eightBytesA[0];
            vector2DValue.X = (double)BitConverter.ToSingle(eightBytesB, 0);
            eightBytesB[4] = eightBytesA[7];
            eightBytesB[5] = eightBytesA[6];
            eightBytesB[6] = eightBytesA[5];
            eightBytesB[7] = eightBytesA[4];
            vector2DValue.Y = (double)BitConverter.ToSingle(eightBytesB, 4);
            MvearrayToWriteTo[indecesToWriteTo] = vector2DValue;
        }
        /// <summary>
        /// Reverses groups 0–3, 4–7 and 8–11 and decodes the floats at offsets 0, 4 and 8.
        /// </summary>
        public void ReadFloat32vec3Inv()
        {
            twelveBytesA = streamReaderToReadFrom.ReadBytes(12);
            twelveBytesB[0] = twelveBytesA[3];
            twelveBytesB[1] = twelveBytesA[2];
            twelveBytesB[2] = twelveBytesA[1];
            twelveBytesB[3] = twelveBytesA[0];
            vector3DValue.X = (double)BitConverter.ToSingle(twelveBytesB, 0);
            twelveBytesB[4] = twelveBytesA[7];
            twelveBytesB[5] = twelveBytesA[6];
            twelveBytesB[6] = twelveBytesA[5];
            twelveBytesB[7] = twelveBytesA[4];
            vector3DValue.Y = (double)BitConverter.ToSingle(twelveBytesB, 4);
            twelveBytesB[8] = twelveBytesA[11];
            twelveBytesB[9] = twelveBytesA[10];
            twelveBytesB[10] = twelveBytesA[9];
            twelveBytesB[11] = twelveBytesA[8];
            vector3DValue.Z = (double)BitConverter.ToSingle(twelveBytesB, 8);
            MvearrayToWriteTo[indecesToWriteTo] = vector3DValue;
        }
        /// <summary>
        /// One float is reversed and decoded per pass, reusing fourBytesB.
        /// </summary>
        public void ReadFloat32vecNInv()
        {
            vecN = new double[attrTypeDimension];
            for (i = 0; i < attrTypeDimension; i++)
            {
                fourBytesA = streamReaderToReadFrom.ReadBytes(4);
                fourBytesB[0] = fourBytesA[3];
                fourBytesB[1] = fourBytesA[2];
                fourBytesB[2] = fourBytesA[1];
                fourBytesB[3] = fourBytesA[0];
                vecN[i] = (double)BitConverter.ToSingle(fourBytesB, 0);
            }
            MvearrayToWriteTo[indecesToWriteTo] = new VectorND(vecN);
        }

        #endregion


        #region Reading 64-bit integer data.

        /// <summary>
        /// The 64-bit scalars go into a Scalar, not an Integer. Converting to double keeps integers
        /// exact only up to 2^53, so 9007199254740993 is stored as 9007199254740992.
        /// </summary>
        public void readUInt64scal()
        {
            scalarValue.Value = (double)streamReaderToReadFrom.ReadUInt64();
            MvearrayToWriteTo[indecesToWriteTo] = scalarValue;
        }
        /// <summary>
        /// Sixteen bytes, two little-endian components; each is subject to the same 2^53 exactness
        /// limit.
        /// </summary>
        public void readUInt64vec2()
        {
            vector2DValue.X = (double)streamReaderToReadFrom.ReadUInt64();
            vector2DValue.Y = (double)streamReaderToReadFrom.ReadUInt64();
            MvearrayToWriteTo[indecesToWriteTo] = vector2DValue;
        }
        /// <summary>
        /// Twenty-four bytes, read as X, Y, Z.
        /// </summary>
        public void readUInt64vec3()
        {
            vector3DValue.X = (double)streamReaderToReadFrom.ReadUInt64();
            vector3DValue.Y = (double)streamReaderToReadFrom.ReadUInt64();
            vector3DValue.Z = (double)streamReaderToReadFrom.ReadUInt64();
            MvearrayToWriteTo[indecesToWriteTo] = vector3DValue;
        }
        /// <summary>
        /// Consumes 8 × attrTypeDimension bytes.
        /// </summary>
        public void readUInt64vecN()
        {
            vecN = new double[attrTypeDimension];
            for (i = 0; i < attrTypeDimension; i++)
                vecN[i] = (double)streamReaderToReadFrom.ReadUInt64();
            MvearrayToWriteTo[indecesToWriteTo] = new VectorND(vecN);
        }
        /// <summary>
        /// All eight bytes are reversed, index 7 down to 0, before decoding. With fewer than eight
        /// bytes left, the index access throws IndexOutOfRangeException.
        /// </summary>
        public void ReadUInt64scalInv()
        {
            eightBytesA = streamReaderToReadFrom.ReadBytes(8);
            eightBytesB[0] = eightBytesA[7];
            eightBytesB[1] = eightBytesA[6];
            eightBytesB[2] = eightBytesA[5];
            eightBytesB[3] = eightBytesA[4];
            eightBytesB[4] = eightBytesA[3];
            eightBytesB[5] = eightBytesA[2];
            eightBytesB[6] = eightBytesA[1];
            eightBytesB[7] = eightBytesA[0];
            scalarValue.Value = (double)BitConverter.ToUInt64(eightBytesB, 0);
            MvearrayToWriteTo[indecesToWriteTo] = scalarValue;
        }
        /// <summary>
        /// X comes from bytes 0–7 reversed into slots 0–7, and Y from bytes 8–15 reversed into
        /// slots 8–15 and decoded at offset 8.
        /// </summary>
        public void ReadUInt64vec2Inv()
        {
            sixteenBytesA = streamReaderToReadFrom.ReadBytes(16);
            sixteenBytesB[0] = sixteenBytesA[7];
            sixteenBytesB[1] = sixteenBytesA[6];
            sixteenBytesB[2] = sixteenBytesA[5];
            sixteenBytesB[3] = sixteenBytesA[4];
            sixteenBytesB[4] = sixteenBytesA[3];
            sixteenBytesB[5] = sixteenBytesA[2];
            sixteenBytesB[6] = sixteenBytesA[1];
            sixteenBytesB[7] = sixteenBytesA[0];
            vector2DValue.X = (double)BitConverter.ToUInt64(sixteenBytesB, 0);
            sixteenBytesB[8] = sixteenBytesA[15];
            sixteenBytesB[9] = sixteenBytesA[14];
            sixteenBytesB[10] = sixteenBytesA[13];
            sixteenBytesB[11] = sixteenBytesA[12];
            sixteenBytesB[12] = sixteenBytesA[11];
            sixteenBytesB[13] = sixteenBytesA[10];
            sixteenBytesB[14] = sixteenBytesA[9];
            sixteenBytesB[15] = sixteenBytesA[8];
            vector2DValue.Y = (double)BitConverter.ToUInt64(sixteenBytesB, 8);
            MvearrayToWriteTo[indecesToWriteTo] = vector2DValue;
        }
        /// <summary>
        /// Three eight-byte groups. Group k is reversed into slots 8k to 8k+7 and decoded at offset
        /// 8k, so X, Y and Z use offsets 0, 8 and 16.
        /// </summary>
        public void ReadUInt64vec3Inv()
        {
            twentyFourBytesA = streamReaderToReadFrom.ReadBytes(24);
            twentyFourBytesB[0] = twentyFourBytesA[7];
            twentyFourBytesB[1] = twentyFourBytesA[6];
            twentyFourBytesB[2] = twentyFourBytesA[5];
            twentyFourBytesB[3] = twentyFourBytesA[4];
            twentyFourBytesB[4] = twentyFourBytesA[3];
            twentyFourBytesB[5] = twentyFourBytesA[2];
            twentyFourBytesB[6] = twentyFourBytesA[1];
            twentyFourBytesB[7] = twentyFourBytesA[0];
            vector3DValue.X = (double)BitConverter.ToUInt64(twentyFourBytesB, 0);
            twentyFourBytesB[8] = twentyFourBytesA[15];
            twentyFourBytesB[9] = twentyFourBytesA[14];
            twentyFourBytesB[10] = twentyFourBytesA[13];
            twentyFourBytesB[11] = twentyFourBytesA[12];
            twentyFourBytesB[12] = twentyFourBytesA[11];
            twentyFourBytesB[13] = twentyFourBytesA[10];
            twentyFourBytesB[14] = twentyFourBytesA[9];
            twentyFourBytesB[15] = twentyFourBytesA[8];
            vector3DValue.Y = (double)BitConverter.ToUInt64(twentyFourBytesB, 8);
            twentyFourBytesB[16] = twentyFourBytesA[23];
            twentyFourBytesB[17] = twentyFourBytesA[22];
            twentyFourBytesB[18] = twentyFourBytesA[21];
            twentyFourBytesB[19] = twentyFourBytesA[20];
            twentyFourBytesB[20] = twentyFourBytesA[19];
            twentyFourBytesB[21] = twentyFourBytesA[18];
            twentyFourBytesB[22] = twentyFourBytesA[17];
            twentyFourBytesB[23] = twentyFourBytesA[16];
            vector3DValue.Z = (double)BitConverter.ToUInt64(twentyFourBytesB, 16);
            MvearrayToWriteTo[indecesToWriteTo] = vector3DValue;
        }
        /// <summary>
        /// One eight-byte component is reversed and decoded per pass, reusing eightBytesB.
        /// </summary>
        public void ReadUInt64vecNInv()
        {
            vecN = new double[attrTypeDimension];
            for (i = 0; i < attrTypeDimension; i++)
            {
                eightBytesA = streamReaderToReadFrom.ReadBytes(8);
                eightBytesB[0] = eightBytesA[7];
                eightBytesB[1] = eightBytesA[6];
                eightBytesB[2] = eightBytesA[5];
                eightBytesB[3] = eightBytesA[4];
                eightBytesB[4] = eightBytesA[3];
                eightBytesB[5] = eightBytesA[2];
                eightBytesB[6] = eightBytesA[1];
                eightBytesB[7] = eightBytesA[0];
                vecN[i] = (double)BitConverter.ToUInt64(eightBytesB, 0);
            }
            MvearrayToWriteTo[indecesToWriteTo] = new VectorND(vecN);
        }

        /// <summary>
        /// Signed 64-bit values also lose exactness beyond 2^53 in magnitude, for negatives as well
        /// as positives.
        /// </summary>
        public void readInt64scal()
        {
            scalarValue.Value = (double)streamReaderToReadFrom.ReadInt64();
            MvearrayToWriteTo[indecesToWriteTo] = scalarValue;
        }
        /// <summary>
        /// Two signed 64-bit components, X then Y.
        /// </summary>
        public void readInt64vec2()
        {
            vector2DValue.X = (double)streamReaderToReadFrom.ReadInt64();
            vector2DValue.Y = (double)streamReaderToReadFrom.ReadInt64();
            MvearrayToWriteTo[indecesToWriteTo] = vector2DValue;
        }
        /// <summary>
        /// Twenty-four bytes, read as three signed little-endian components.
        /// </summary>
        public void readInt64vec3()
        {
            vector3DValue.X = (double)streamReaderToReadFrom.ReadInt64();
            vector3DValue.Y = (double)streamReaderToReadFrom.ReadInt64();
            vector3DValue.Z = (double)streamReaderToReadFrom.ReadInt64();
            MvearrayToWriteTo[indecesToWriteTo] = vector3DValue;
        }
        /// <summary>
        /// Consumes 8 × attrTypeDimension bytes as signed components.
        /// </summary>
        public void readInt64vecN()
        {
            vecN = new double[attrTypeDimension];
            for (i = 0; i < attrTypeDimension; i++)
                vecN[i] = (double)streamReaderToReadFrom.ReadInt64();
            MvearrayToWriteTo[indecesToWriteTo] = new VectorND(vecN);
        }
        /// <summary>
        /// Big-endian FF FF FF FF FF FF FF FE becomes FE FF … FF after reversal and decodes to -2
        /// on a little-endian host.
        /// </summary>
        public void ReadInt64scalInv()
        {
            eightBytesA = streamReaderToReadFrom.ReadBytes(8);
            eightBytesB[0] = eightBytesA[7];
            eightBytesB[1] = eightBytesA[6];
            eightBytesB[2] = eightBytesA[5];
            eightBytesB[3] = eightBytesA[4];
            eightBytesB[4] = eightBytesA[3];
            eightBytesB[5] = eightBytesA[2];
            eightBytesB[6] = eightBytesA[1];
            eightBytesB[7] = eightBytesA[0];
            scalarValue.Value = (double)BitConverter.ToInt64(eightBytesB, 0);
            MvearrayToWriteTo[indecesToWriteTo] = scalarValue;
        }
        /// <summary>
        /// Same slot layout as ReadUInt64vec2Inv, with signed decoding.
        /// </summary>
        public void ReadInt64vec2Inv()
        {
            sixteenBytesA = streamReaderToReadFrom.ReadBytes(16);
            sixteenBytesB[0] = sixteenBytesA[7];
            sixteenBytesB[1] = sixteenBytesA[6];
            sixteenBytesB[2] = sixteenBytesA[5];
            sixteenBytesB[3] = sixteenBytesA[4];
            sixteenBytesB[4] = sixteenBytesA[3];
            sixteenBytesB[5] = sixteenBytesA[2];
            sixteenBytesB[6] = sixteenBytesA[1];
            sixteenBytesB[7] = sixteenBytesA[0];
            vector2DValue.X = (double)BitConverter.ToInt64(sixteenBytesB, 0);
            sixteenBytesB[8] = sixteenBytesA[15];
            sixteenBytesB[9] = sixteenBytesA[14];
            sixteenBytesB[10] = sixteenBytesA[13];
            sixteenBytesB[11] = sixteenBytesA[12];
            sixteenBytesB[12] = sixteenBytesA[11];
            sixteenBytesB[13] = sixteenBytesA[10];
            sixteenBytesB[14] = sixteenBytesA[9];
            sixteenBytesB[15] = sixteenBytesA[8];
            vector2DValue.Y = (double)BitConverter.ToInt64(sixteenBytesB, 8);
            MvearrayToWriteTo[indecesToWriteTo] = vector2DValue;
        }
        /// <summary>
        /// Reverses groups 0–7, 8–15 and 16–23 and decodes them as signed values at offsets 0, 8
        /// and 16.
        /// </summary>
        public void ReadInt64vec3Inv()
        {
            twentyFourBytesA = streamReaderToReadFrom.ReadBytes(24);
            twentyFourBytesB[0] = twentyFourBytesA[7];
            twentyFourBytesB[1] = twentyFourBytesA[6];
            twentyFourBytesB[2] = twentyFourBytesA[5];
            twentyFourBytesB[3] = twentyFourBytesA[4];
            twentyFourBytesB[4] = twentyFourBytesA[3];
            twentyFourBytesB[5] = twentyFourBytesA[2];
            twentyFourBytesB[6] = twentyFourBytesA[1];
            twentyFourBytesB[7] = twentyFourBytesA[0];
            vector3DValue.X = (double)BitConverter.ToInt64(twentyFourBytesB, 0);
            twentyFourBytesB[8] = twentyFourBytesA[15];
            twentyFourBytesB[9] = twentyFourBytesA[14];
            twentyFourBytesB[10] = twentyFourBytesA[13];
            twentyFourBytesB[11] = twentyFourBytesA[12];
            twentyFourBytesB[12] = twentyFourBytesA[11];
            twentyFourBytesB[13] = twentyFourBytesA[10];
            twentyFourBytesB[14] = twentyFourBytesA[9];
            twentyFourBytesB[15] = twentyFourBytesA[8];
            vector3DValue.Y = (double)BitConverter.ToInt64(twentyFourBytesB, 8);
            twentyFourBytesB[16] = twentyFourBytesA[23];
            twentyFourBytesB[17] = twentyFourBytesA[22];
            twentyFourBytesB[18] = twentyFourBytesA[21];
            twentyFourBytesB[19] = twentyFourBytesA[20];
            twentyFourBytesB[20] = twentyFourBytesA[19];
            twentyFourBytesB[21] = twentyFourBytesA[18];
            twentyFourBytesB[22] = twentyFourBytesA[17];
            twentyFourBytesB[23] = twentyFourBytesA[16];
            vector3DValue.Z = (double)BitConverter.ToInt64(twentyFourBytesB, 16);
            MvearrayToWriteTo[indecesToWriteTo] = vector3DValue;
        }
        /// <summary>
        /// Each pass reverses one signed eight-byte component and decodes it before the buffer is
        /// reused.
        /// </summary>
        public void ReadInt64vecNInv()
        {
            vecN = new double[attrTypeDimension];
            for (i = 0; i < attrTypeDimension; i++)
            {
                eightBytesA = streamReaderToReadFrom.ReadBytes(8);
                eightBytesB[0] = eightBytesA[7];
                eightBytesB[1] = eightBytesA[6];
                eightBytesB[2] = eightBytesA[5];
                eightBytesB[3] = eightBytesA[4];
                eightBytesB[4] = eightBytesA[3];
                eightBytesB[5] = eightBytesA[2];
                eightBytesB[6] = eightBytesA[1];
                eightBytesB[7] = eightBytesA[0];
                vecN[i] = (double)BitConverter.ToInt64(eightBytesB, 0);
            }
            MvearrayToWriteTo[indecesToWriteTo] = new VectorND(vecN);
        }

        /// <summary>
        /// ReadDouble already yields a double, so the value is stored with no conversion and no
        /// loss.
        /// </summary>
        public void ReadFloat64scal()
        {
            scalarValue.Value = streamReaderToReadFrom.ReadDouble();
            MvearrayToWriteTo[indecesToWriteTo] = scalarValue;
        }
        /// <summary>
        /// Two little-endian doubles, X then Y.
        /// </summary>
        public void ReadFloat64vec2()
        {
            vector2DValue.X = (double)streamReaderToReadFrom.ReadDouble();
            vector2DValue.Y = (double)streamReaderToReadFrom.ReadDouble();
            MvearrayToWriteTo[indecesToWriteTo] = vector2DValue;
        }
        /// <summary>
        /// Twenty-four bytes, read as X, Y, Z.
        /// </summary>
        public void ReadFloat64vec3()
        {
            vector3DValue.X = (double)streamReaderToReadFrom.ReadDouble();
            vector3DValue.Y = (double)streamReaderToReadFrom.ReadDouble();
            vector3DValue.Z = (double)streamReaderToReadFrom.ReadDouble();
            MvearrayToWriteTo[indecesToWriteTo] = vector3DValue;
        }
        /// <summary>
        /// Consumes 8 × attrTypeDimension bytes; components are stored bit-for-bit as decoded.
        /// </summary>
        public void ReadFloat64vecN()
        {
            vecN = new double[attrTypeDimension];
            for (i = 0; i < attrTypeDimension; i++)
                vecN[i] = (double)streamReaderToReadFrom.ReadDouble();
            MvearrayToWriteTo[indecesToWriteTo] = new VectorND(vecN);
        }

        /// <summary>
        /// Big-endian 3F F0 00 00 00 00 00 00 reverses to 00 00 00 00 00 00 F0 3F, which decodes to
        /// 1.0 on a little-endian host.
        /// </summary>
        public void ReadFloat64scalInv()
        {
            eightBytesA = streamReaderToReadFrom.ReadBytes(8);
            eightBytesB[0] = eightBytesA[7];
            eightBytesB[1] = eightBytesA[6];
            eightBytesB[2] = eightBytesA[5];
            eightBytesB[3] = eightBytesA[4];
            eightBytesB[4] = eightBytesA[3];
            eightBytesB[5] = eightBytesA[2];
            eightBytesB[6] = eightBytesA[1];
            eightBytesB[7] = eightBytesA[0];
            scalarValue.Value = (double)BitConverter.ToDouble(eightBytesB, 0);
            MvearrayToWriteTo[indecesToWriteTo] = scalarValue;
        }
        /// <summary>
        /// Each eight-byte half is reversed into its own slots and decoded at offset 0 for X and 8
        /// for Y.
        /// </summary>
        public void ReadFloat64vec2Inv()
        {
            sixteenBytesA = streamReaderToReadFrom.ReadBytes(16);
            sixteenBytesB[0] = sixteenBytesA[7];
            sixteenBytesB[1] = sixteenBytesA[6];
            sixteenBytesB[2] = sixteenBytesA[5];
            sixteenBytesB[3] = sixteenBytesA[4];
            sixteenBytesB[4] = sixteenBytesA[3];
            sixteenBytesB[5] = sixteenBytesA[2];
            sixteenBytesB[6] = sixteenBytesA[1];
            sixteenBytesB[7] = sixteenBytesA[0];
            vector2DValue.X = (double)BitConverter.ToDouble(sixteenBytesB, 0);
            sixteenBytesB[8] = sixteenBytesA[15];
            sixteenBytesB[9] = sixteenBytesA[14];
            sixteenBytesB[10] = sixteenBytesA[13];
            sixteenBytesB[11] = sixteenBytesA[12];
            sixteenBytesB[12] = sixteenBytesA[11];
            sixteenBytesB[13] = sixteenBytesA[10];
            sixteenBytesB[14] = sixteenBytesA[9];
            sixteenBytesB[15] = sixteenBytesA[8];
            vector2DValue.Y = (double)BitConverter.ToDouble(sixteenBytesB, 8);
            MvearrayToWriteTo[indecesToWriteTo] = vector2DValue;
        }
        /// <summary>
        /// Reverses groups 0–7, 8–15 and 16–23 and decodes the doubles at offsets 0, 8 and 16.
        /// </summary>
        public void ReadFloat64vec3Inv()
        {
            twentyFourBytesA = streamReaderToReadFrom.ReadBytes(24);
            twentyFourBytesB[0] = twentyFourBytesA[7];
            twentyFourBytesB[1] = twentyFourBytesA[6];
            twentyFourBytesB[2] = twentyFourBytesA[5];
            twentyFourBytesB[3] = twentyFourBytesA[4];
            twentyFourBytesB[4] = twentyFourBytesA[3];
            twentyFourBytesB[5] = twentyFourBytesA[2];
            twentyFourBytesB[6] = twentyFourBytesA[1];
            twentyFourBytesB[7] = twentyFourBytesA[0];
            vector3DValue.X = (double)BitConverter.ToDouble(twentyFourBytesB, 0);
            twentyFourBytesB[8] = twentyFourBytesA[15];
            twentyFourBytesB[9] = twentyFourBytesA[14];
            twentyFourBytesB[10] = twentyFourBytesA[13];
            twentyFourBytesB[11] = twentyFourBytesA[12];
            twentyFourBytesB[12] = twentyFourBytesA[11];
            twentyFourBytesB[13] = twentyFourBytesA[10];
            twentyFourBytesB[14] = twentyFourBytesA[9];
            twentyFourBytesB[15] = twentyFourBytesA[8];
            vector3DValue.Y = (double)BitConverter.ToDouble(twentyFourBytesB, 8);
            twentyFourBytesB[16] = twentyFourBytesA[23];
            twentyFourBytesB[17] = twentyFourBytesA[22];
            twentyFourBytesB[18] = twentyFourBytesA[21];
            twentyFourBytesB[19] = twentyFourBytesA[20];
            twentyFourBytesB[20] = twentyFourBytesA[19];
            twentyFourBytesB[21] = twentyFourBytesA[18];
            twentyFourBytesB[22] = twentyFourBytesA[17];
            twentyFourBytesB[23] = twentyFourBytesA[16];
            vector3DValue.Z = (double)BitConverter.ToDouble(twentyFourBytesB, 16);
            MvearrayToWriteTo[indecesToWriteTo] = vector3DValue;
        }
        /// <summary>
        /// One double is reversed and decoded per pass. The finished array is wrapped in a VectorND
        /// only after all attrTypeDimension components are read.
        /// </summary>
        public void ReadFloat64vecNInv()
        {
            vecN = new double[attrTypeDimension];
            for (i = 0; i < attrTypeDimension; i++)
            {
                eightBytesA = streamReaderToReadFrom.ReadBytes(8);
                eightBytesB[0] = eightBytesA[7];
                eightBytesB[1] = eightBytesA[6];
                eightBytesB[2] = eightBytesA[5];
                eightBytesB[3] = eightBytesA[4];
                eightBytesB[4] = eightBytesA[3];
                eightBytesB[5] = eightBytesA[2];
                eightBytesB[6] = eightBytesA[1];
                eightBytesB[7] = eightBytesA[0];
                vecN[i] = (double)BitConverter.ToDouble(eightBytesB, 0);
            }
            MvearrayToWriteTo[indecesToWriteTo] = new VectorND(vecN);
        }

        #endregion

    }
}
