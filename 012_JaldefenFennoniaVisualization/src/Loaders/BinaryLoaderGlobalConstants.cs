using System;
using System.Text.RegularExpressions;

namespace Jaldefen.Fennonia.Visualization.Loaders
{
    /// <summary>
    /// Class that stores allowed data types names with their sizes
    /// and regexp to find datawise dimensions.
    /// </summary>
    public static class BinaryLoaderGlobalConstants
    {
        /// <summary>
        /// Names of allowed data types
        /// </summary>
        public enum DataTypeNames
        {
            int8,
            uint8,
            int16,
            uint16,
            int32,
            uint32,
            int64,
            uint64,
            float32,
            float64
        }
        /// <summary>
        /// Keep the same order as DataTypeNames and typesSizesInBytes so one index links name, enum
        /// value and size. For example, index 4 is "int32", 4 bytes.
        /// </summary>
        public static readonly string[] dataTypeNames = {
            "int8",
            "uint8",
            "int16",
            "uint16",
            "int32",
            "uint32",
            "int64",
            "uint64",
            "float32",
            "float64"
        };
        /// <summary>
        /// Sizes of vtk data types in bytes
        /// </summary>
        public static readonly int[] typesSizesInBytes = {
            sizeof(SByte),
            sizeof(byte),
            sizeof(Int16),
            sizeof(UInt16),
            sizeof(Int32),
            sizeof(UInt32),
            sizeof(Int64),
            sizeof(UInt64),
            sizeof(float),
            sizeof(double)
        };
        /// <summary>
        /// Regexp to find a data attribute with its dimension
        /// </summary>
        public static readonly Regex
            dataAttributeRegex = new Regex(@"\w+\d*\[\d+\]$");

        public enum AllowedDimension
        {
            _2D_ = 2,
            _3D_ = 3,
            _4D_ = 4
        }
        /// <summary>
        /// Enum.GetValues returns the values in ascending order, giving {2, 3, 4}. The cast to
        /// int[] holds because the enum's underlying type is int.
        /// </summary>
        public static readonly int[] allowedDimension
            = (int[])Enum.GetValues(typeof(AllowedDimension));

        public enum PointsOrCells
        {
            point,
            cell
        }

        /// <summary>
        /// Each holds the value 1 at its own width: 8, 16, 32 and 64 bits.
        /// </summary>
        public static readonly byte bit8Inverter = 0x01;
        public static readonly UInt16 bit16Inverter = 0x0001;
        public static readonly UInt32 bit32Inverter = 0x00000001;
        public static readonly UInt64 bit64Inverter = 0x0000000000000001;

        public static readonly int readerBufferSize = 1024 * 1024 / 2; // 2^19 = 524288
    }
}
