// Stand-in for openDICOM.NET, the DICOM library that DICOM_Loader (012 Visualization) calls and that
// no package registry serves. Written from DICOM_Loader's calls only; it reads for real:
// - DICOM Part-10 files (128-byte preamble, "DICM", meta group 0002 in explicit VR little endian), then the
//   data set in the transfer syntax the meta names: implicit VR little endian, explicit VR little or big endian;
// - ACR-NEMA files (no preamble, implicit VR little endian, starting with an element of group 0008);
// - uncompressed pixel data (7FE0,0010); encapsulated (compressed) pixel data is refused.
// In implicit VR the value representation comes from the element dictionary loaded by LoadFrom
// (libs/dicom-elements-2007.dic; its layout is in libs/make-dic.py). Sequences are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace openDicom.Registry
{
    /// <summary>
    /// Formats of the dictionary files.
    /// </summary>
    public enum DictionaryFileFormat
    {
        BinaryFile
    }

    /// <summary>
    /// Value representations of data elements by tag, used to read implicit VR data sets.
    /// </summary>
    public class DataElementDictionary
    {
        internal static Dictionary<uint, string> Global = new Dictionary<uint, string>();

        /// <summary>
        /// Loads 6-byte records: group, element (uint16 little endian) and the two VR letters.
        /// The entries join the global dictionary the files are read with.
        /// </summary>
        public void LoadFrom(string fileName, DictionaryFileFormat fileFormat)
        {
            byte[] b = System.IO.File.ReadAllBytes(Paths.Local(fileName));
            if (b.Length % 6 != 0)
                throw new FormatException("Element dictionary " + fileName + " is not made of 6-byte records.");
            for (int i = 0; i < b.Length; i += 6)
                Global[(uint)(BitConverter.ToUInt16(b, i) << 16 | BitConverter.ToUInt16(b, i + 2))] = Encoding.ASCII.GetString(b, i + 4, 2);
        }
    }

    /// <summary>
    /// Names of unique identifiers.
    /// </summary>
    public class UidDictionary
    {
        internal static Dictionary<string, string> Global = new Dictionary<string, string>();

        /// <summary>
        /// Loads records of a length byte and the ASCII UID, then a length byte and the ASCII name.
        /// </summary>
        public void LoadFrom(string fileName, DictionaryFileFormat fileFormat)
        {
            byte[] b = System.IO.File.ReadAllBytes(Paths.Local(fileName));
            int i = 0;
            while (i < b.Length)
            {
                if (i + 1 + b[i] >= b.Length || i + 2 + b[i] + b[i + 1 + b[i]] > b.Length)
                    throw new FormatException("UID dictionary " + fileName + " ends inside a record.");
                string uid = Encoding.ASCII.GetString(b, i + 1, b[i]);
                i += 1 + b[i];
                Global[uid] = Encoding.ASCII.GetString(b, i + 1, b[i]);
                i += 1 + b[i];
            }
        }
    }

    static class Paths
    {
        /// <summary>
        /// The caller names the files with Windows separators, which Windows takes in any path.
        /// </summary>
        internal static string Local(string fileName)
        {
            return fileName.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}

namespace openDicom.DataStructure
{
    /// <summary>
    /// Group and element number of a data element.
    /// </summary>
    public class Tag
    {
        internal readonly uint Key;

        public Tag(int group, int element)
        {
            Key = (uint)((group & 0xFFFF) << 16 | (element & 0xFFFF));
        }

        public override string ToString()
        {
            return string.Format("({0:X4},{1:X4})", Key >> 16, Key & 0xFFFF);
        }
    }

    /// <summary>
    /// Values of a data element; multi-valued elements hold one entry per value.
    /// </summary>
    public class Value
    {
        private readonly object[] values;

        internal Value(object[] values)
        {
            this.values = values;
        }

        public object this[int index]
        {
            get { return values[index]; }
        }
    }

    /// <summary>
    /// One data element: its value representation and decoded values.
    /// </summary>
    public class DataElement
    {
        internal readonly string VR;
        public Value Value { get; private set; }

        /// <summary>
        /// US, SS, UL, SL, FL and FD give numbers, DS decimals, IS ints, OB, OW, OF and UN one byte array
        /// (as stored), the text VRs trimmed strings split at backslashes (LT, ST and UT whole).
        /// </summary>
        internal DataElement(string vr, byte[] b, bool bigEndian)
        {
            VR = vr;
            List<object> v = new List<object>();
            switch (vr)
            {
                case "US": for (int i = 0; i + 2 <= b.Length; i += 2) v.Add(BitConverter.ToUInt16(Bytes.Order(b, i, 2, bigEndian), 0)); break;
                case "SS": for (int i = 0; i + 2 <= b.Length; i += 2) v.Add(BitConverter.ToInt16(Bytes.Order(b, i, 2, bigEndian), 0)); break;
                case "UL": for (int i = 0; i + 4 <= b.Length; i += 4) v.Add(BitConverter.ToUInt32(Bytes.Order(b, i, 4, bigEndian), 0)); break;
                case "SL": for (int i = 0; i + 4 <= b.Length; i += 4) v.Add(BitConverter.ToInt32(Bytes.Order(b, i, 4, bigEndian), 0)); break;
                case "FL": for (int i = 0; i + 4 <= b.Length; i += 4) v.Add(BitConverter.ToSingle(Bytes.Order(b, i, 4, bigEndian), 0)); break;
                case "FD": for (int i = 0; i + 8 <= b.Length; i += 8) v.Add(BitConverter.ToDouble(Bytes.Order(b, i, 8, bigEndian), 0)); break;
                case "OB": case "OW": case "OF": case "UN": v.Add(b); break;
                case "DS":
                    foreach (string s in Text(b).Split('\\'))
                        v.Add(decimal.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture));
                    break;
                case "IS":
                    foreach (string s in Text(b).Split('\\'))
                        v.Add(int.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture));
                    break;
                case "LT": case "ST": case "UT": v.Add(Text(b).TrimEnd(' ', '\0')); break;
                default:
                    foreach (string s in Text(b).Split('\\'))
                        v.Add(s.Trim(' ', '\0'));
                    break;
            }
            Value = new Value(v.ToArray());
        }

        static string Text(byte[] b)
        {
            return Encoding.ASCII.GetString(b);
        }
    }

    /// <summary>
    /// The data elements of a file by tag.
    /// </summary>
    public class DataSet
    {
        private readonly Dictionary<uint, DataElement> elements = new Dictionary<uint, DataElement>();

        public DataElement this[Tag tag]
        {
            get
            {
                DataElement e;
                if (!elements.TryGetValue(tag.Key, out e))
                    throw new KeyNotFoundException("Data element " + tag + " is not in the data set.");
                return e;
            }
        }

        internal bool Contains(Tag tag)
        {
            return elements.ContainsKey(tag.Key);
        }

        internal void Add(uint key, DataElement element)
        {
            elements[key] = element;
        }
    }

    static class Bytes
    {
        /// <summary>
        /// The n bytes at index in little-endian order.
        /// </summary>
        internal static byte[] Order(byte[] b, int index, int n, bool bigEndian)
        {
            byte[] r = new byte[n];
            Array.Copy(b, index, r, 0, n);
            if (bigEndian != !BitConverter.IsLittleEndian)
                Array.Reverse(r);
            return r;
        }
    }
}

namespace openDicom.Image
{
    using openDicom.DataStructure;

    /// <summary>
    /// Uncompressed pixel data of a file with the image elements that describe it.
    /// </summary>
    public class PixelData
    {
        private readonly byte[] data;
        private readonly bool bigEndian;

        public int Rows { get; private set; }
        public int Columns { get; private set; }
        public int BitsAllocated { get; private set; }
        public int HighBit { get; private set; }
        public int SamplesPerPixel { get; private set; }
        public int NumberOfFrames { get; private set; }

        internal PixelData(DataSet dataSet, bool bigEndian)
        {
            Rows = (ushort)dataSet[new Tag(0x0028, 0x0010)].Value[0];
            Columns = (ushort)dataSet[new Tag(0x0028, 0x0011)].Value[0];
            BitsAllocated = (ushort)dataSet[new Tag(0x0028, 0x0100)].Value[0];
            HighBit = (ushort)dataSet[new Tag(0x0028, 0x0102)].Value[0];
            SamplesPerPixel = dataSet.Contains(new Tag(0x0028, 0x0002)) ? (ushort)dataSet[new Tag(0x0028, 0x0002)].Value[0] : 1;
            NumberOfFrames = dataSet.Contains(new Tag(0x0028, 0x0008)) ? (int)dataSet[new Tag(0x0028, 0x0008)].Value[0] : 1;
            data = (byte[])dataSet[new Tag(0x7FE0, 0x0010)].Value[0];
            this.bigEndian = bigEndian;
        }

        /// <summary>
        /// One byte array per frame, samples in little-endian byte order.
        /// </summary>
        public byte[][] ToBytesArray()
        {
            int bytes = (BitsAllocated + 7) / 8;
            int frameLength = Rows * Columns * SamplesPerPixel * bytes;
            if (data.Length < frameLength * NumberOfFrames)
                throw new FormatException("Pixel data holds " + data.Length + " bytes, the image elements ask for " + frameLength * NumberOfFrames + ".");
            byte[][] frames = new byte[NumberOfFrames][];
            for (int f = 0; f < NumberOfFrames; f++)
            {
                frames[f] = new byte[frameLength];
                Array.Copy(data, f * frameLength, frames[f], 0, frameLength);
                if (bigEndian && bytes > 1)
                    for (int i = 0; i + bytes <= frameLength; i += bytes)
                        Array.Reverse(frames[f], i, bytes);
            }
            return frames;
        }
    }
}

namespace openDicom.File
{
    using openDicom.DataStructure;
    using openDicom.Image;
    using openDicom.Registry;

    /// <summary>
    /// An ACR-NEMA file: data elements in implicit VR little endian from the first byte.
    /// </summary>
    public class AcrNemaFile
    {
        private readonly DataSet dataSet = new DataSet();
        private PixelData pixelData;
        private bool bigEndian;
        private static readonly Tag pixelDataTag = new Tag(0x7FE0, 0x0010);

        public AcrNemaFile(string fileName, bool preloadToMemory)
        {
            Read(System.IO.File.ReadAllBytes(fileName), 0, false, false, false, -1);
        }

        protected AcrNemaFile()
        {
        }

        public DataSet DataSet
        {
            get { return dataSet; }
        }

        public bool HasPixelData
        {
            get { return dataSet.Contains(pixelDataTag); }
        }

        public PixelData PixelData
        {
            get
            {
                if (pixelData == null)
                    pixelData = new PixelData(dataSet, bigEndian);
                return pixelData;
            }
        }

        /// <summary>
        /// No Part-10 preamble, and the first element is of group 0008 in implicit VR little endian.
        /// </summary>
        public static bool IsAcrNemaFile(string fileName)
        {
            byte[] head = Head(fileName, 132);
            return !DicomFile.HasPreamble(head) && head.Length >= 8 && BitConverter.ToUInt16(head, 0) == 0x0008;
        }

        internal static byte[] Head(string fileName, int count)
        {
            using (FileStream s = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                byte[] b = new byte[Math.Min(count, s.Length)];
                int n = 0, r;
                while (n < b.Length && (r = s.Read(b, n, b.Length - n)) > 0)
                    n += r;
                return b;
            }
        }

        /// <summary>
        /// Reads data elements from pos into the data set and returns the position after them.
        /// It stops at the end of the file, at the first element outside group 0002 (metaOnly), or
        /// after the item or sequence delimitation element given (delimiter, whose run is skipped,
        /// not stored).
        /// </summary>
        internal int Read(byte[] b, int pos, bool explicitVr, bool bigEndian, bool metaOnly, int delimiter)
        {
            this.bigEndian = bigEndian;
            while (pos + 8 <= b.Length)
            {
                int group = BitConverter.ToUInt16(Bytes.Order(b, pos, 2, bigEndian), 0);
                int element = BitConverter.ToUInt16(Bytes.Order(b, pos + 2, 2, bigEndian), 0);
                if (metaOnly && group != 0x0002)
                    return pos;
                uint key = (uint)(group << 16 | element);
                string vr = null;
                uint length;
                int p = pos + 4;
                if (group == 0xFFFE || !explicitVr)
                {
                    // Items and delimiters have no VR; in implicit VR it comes from the dictionary.
                    if (group != 0xFFFE && !DataElementDictionary.Global.TryGetValue(key, out vr))
                        vr = "UN";
                    length = BitConverter.ToUInt32(Bytes.Order(b, p, 4, bigEndian), 0);
                    p += 4;
                }
                else
                {
                    vr = Encoding.ASCII.GetString(b, p, 2);
                    if ("OB OD OF OL OV OW SQ SV UC UN UR UT UV".Contains(vr))
                    {
                        if (p + 8 > b.Length)
                            break;
                        length = BitConverter.ToUInt32(Bytes.Order(b, p + 4, 4, bigEndian), 0);
                        p += 8;
                    }
                    else
                    {
                        length = BitConverter.ToUInt16(Bytes.Order(b, p + 2, 2, bigEndian), 0);
                        p += 4;
                    }
                }
                if (group == 0xFFFE && element == delimiter)
                    return p;
                if (length == 0xFFFFFFFF)
                {
                    if (key == pixelDataTag.Key)
                        throw new NotSupportedException("Encapsulated (compressed) pixel data cannot be read.");
                    // A sequence or item of undefined length runs to its delimitation element.
                    pos = Read(b, p, explicitVr, bigEndian, false, group == 0xFFFE ? 0xE00D : 0xE0DD);
                    continue;
                }
                if (length > b.Length - p)
                    throw new FormatException(string.Format("Data element ({0:X4},{1:X4}) runs past the end of the file.", group, element));
                if (delimiter == -1 && group != 0xFFFE && vr != "SQ")
                {
                    byte[] value = new byte[length];
                    Array.Copy(b, p, value, 0, (int)length);
                    dataSet.Add(key, new DataElement(vr, value, bigEndian));
                }
                pos = p + (int)length;
            }
            if (delimiter != -1)
                throw new FormatException("A sequence or item has no delimitation element.");
            return pos;
        }
    }

    /// <summary>
    /// A DICOM Part-10 file: preamble, "DICM", the meta group, then the data set.
    /// </summary>
    public class DicomFile : AcrNemaFile
    {
        public DicomFile(string fileName, bool preloadToMemory)
        {
            byte[] b = System.IO.File.ReadAllBytes(fileName);
            if (!HasPreamble(b))
                throw new FormatException(fileName + " has no DICOM preamble.");
            int pos = Read(b, 132, true, false, true, -1);
            string transferSyntax = (string)DataSet[new Tag(0x0002, 0x0010)].Value[0];
            // Implicit VR little endian, explicit VR big endian; the other syntaxes are explicit VR
            // little endian (the compressed ones fail at their pixel data).
            if (transferSyntax == "1.2.840.10008.1.2")
                Read(b, pos, false, false, false, -1);
            else if (transferSyntax == "1.2.840.10008.1.2.2")
                Read(b, pos, true, true, false, -1);
            else if (transferSyntax == "1.2.840.10008.1.2.1.99")
                throw new NotSupportedException("Deflated data sets cannot be read.");
            else
                Read(b, pos, true, false, false, -1);
        }

        public static bool IsDicomFile(string fileName)
        {
            return HasPreamble(Head(fileName, 132));
        }

        internal static bool HasPreamble(byte[] head)
        {
            return head.Length >= 132 && head[128] == 'D' && head[129] == 'I' && head[130] == 'C' && head[131] == 'M';
        }
    }
}
