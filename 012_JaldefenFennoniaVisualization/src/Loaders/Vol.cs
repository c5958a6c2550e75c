/*
 * Decodes a raw voxel stream into a three-dimensional FennoniaArray of Integer and records the
 * smallest and largest voxel values. The constructor sizes the array from the Vif resolution,
 * skips HeaderSize bytes, and then picks LoadAsByte, LoadAsShort or LoadAsInt by BytesPerVoxel.
 * Each loader reads one row at a time, writes voxels through a pointer in stream order, and calls
 * the progress handler after each slice. Min and Max hold meaningful values only once the
 * constructor has finished.
 */
using System;
using System.IO;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization.Processing;

namespace Jaldefen.Fennonia.Visualization.Loaders
{
    /// <summary>
    /// Hold VOL file's structure.
    /// </summary>
    class Vol
    {
        #region fields
        /// <summary>
        /// Set by whichever load method ran; Min and Max return them as Scalar.
        /// </summary>
        private double _min;
        private double _max;
        private FennoniaArray _data;
        private ProgressHandler _barHandler;
        #endregion

        /// <summary>
        /// Receives the share of the volume read so far, from 0 to 1.
        /// </summary>
        public delegate void ProgressHandler(object sender, double progress);

        #region ctor
        /// <summary>
        /// Converts data from VOL to FennoniaArray.
        /// </summary>
        public Vol(BinaryReader br, Vif vif, ProgressHandler barHandler)
        {
            _barHandler = barHandler;

            // The resolution components are cast to int, truncating any fraction.
            _data = new FennoniaArray(typeof(Integer), (int)vif.Resolution.X, (int)vif.Resolution.Y, (int)vif.Resolution.Z);
			// Reads and discards the header so the stream is left at the first voxel byte.
			br.ReadBytes(vif.HeaderSize);

			// The handler is invoked directly, so barHandler must not be null.
			barHandler(this, 0.0);
            switch (vif.BytesPerVoxel)
            {
                case 1: LoadAsByte(br);
                    break;
                case 2: LoadAsShort(br, vif);
                    break;
                case 4: LoadAsInt(br, vif);
                    break;
                // Other widths, e.g. 3 bytes, are rejected after the array has already been
                // allocated.
                default:
                    throw new FormatException("Unsupported volume data type.");
            }
            IsoSurfaceExtractor.GCClean();
        }
        #endregion
        #region methods

		unsafe void LoadAsByte(BinaryReader br)
		{
			Integer[,,] dataArray = (Integer[,,])Data.Array;
            int rowLength = (int)_data.Lengths[0];
			byte[] line = new Byte[rowLength];
			long pos = 0;
			//set inverse charactersitics to the first value
			byte currentValue = 0xFF, min = 0x0;
			byte tmp;
			// increment is the progress share of one slice: 64 slices give 1/64 each, and the last
			// report reaches 1.0.
			double increment = (double)1 / _data.Lengths[2];
			// Pinning keeps the pointer valid while the GC could move the array. pos walks memory
			// linearly, so the i, j, k loop order decides which element each voxel lands in.
			fixed (Integer* dataPointer = &dataArray[0, 0, 0])
			{
                for (int i = 0; i < (int)_data.Lengths[2]; i++)
				{
                    for (int j = 0; j < (int)_data.Lengths[1]; j++)
					{
						// If the stream ends early, ReadBytes returns a shorter array and line[k]
						// throws IndexOutOfRangeException.
						line = br.ReadBytes(rowLength);
                        for (int k = 0; k < rowLength; k++)
						{
							tmp = line[k];
							// currentValue starts at 255 and only shrinks, while min starts at 0
							// and only grows. After the loop currentValue is the smallest byte and
							// min the largest, which is why _max takes min.
							currentValue = currentValue > tmp ? tmp : currentValue;
							min = min < tmp ? tmp : min;
							*(Integer*)(dataPointer + pos++) = (Integer)tmp;
						}
					}
					_barHandler(this, (i+1) * increment);
				}
			}
			_max = min;
			_min = currentValue;
		}

		unsafe void LoadAsShort(BinaryReader br, Vif vif)
		{
			Integer[,,] dataArray = (Integer[,,])Data.Array;
			//read by line
            int rowLength = (int)(Data.Lengths[0] * 2);
			// rowLength counts bytes, twice the voxels per row (512 voxels read 1024 bytes). k
			// steps by 2, so pos advances once per voxel.
			byte[] line = new byte[rowLength];
			long pos = 0;
			//set inverse charactersitics to the first value
			ushort currentValueUShort = 0xFFFF, minUShort = 0;
			ushort tmpUShort;
			// The signed trackers start at the opposite extremes for the same smallest/largest
			// tracking as in LoadAsByte.
			short currentValueShort = Int16.MaxValue, minShort = Int16.MinValue;
			short tmpShort;
			double increment = (double)1 / Data.Lengths[2];
			fixed (Integer* dataPointer = &dataArray[0, 0, 0])
			{
                for (int i = 0; i < (int)_data.Lengths[2]; i++)
				{
                    for (int j = 0; j < (int)_data.Lengths[1]; j++)
					{
						line = br.ReadBytes(rowLength);
						for (int k = 0; k < rowLength; k += 2)
						{

							// Signed is checked for every voxel. The bytes FF FF decode as -1 when
							// signed and 65535 when unsigned; BitConverter uses the host's byte
							// order.
							if (vif.Signed)
							{
								tmpShort = BitConverter.ToInt16(line, k);
								currentValueShort = currentValueShort > tmpShort
									? tmpShort
									: currentValueShort;
								minShort = minShort < tmpShort
									? tmpShort
									: minShort;
								*(Integer*)(dataPointer + pos++) = (Integer)tmpShort;
							}
							else
							{
								tmpUShort = BitConverter.ToUInt16(line, k);
								currentValueUShort = currentValueUShort > tmpUShort
									? tmpUShort
									: currentValueUShort;
								minUShort = minUShort < tmpUShort
									? tmpUShort
									: minUShort;
								*(Integer*)(dataPointer + pos++) = (Integer)tmpUShort;
							}
						}
					}
					_barHandler(this, (i+1) * increment);
				}
			}
			// Only the pair matching Signed was updated, so the same flag picks which pair to
			// publish.
			if (vif.Signed)
			{
				_min = currentValueShort;
				_max = minShort;
			}
			else
			{
				_min = currentValueUShort;
				_max = minUShort;
			}
		}

        /// <summary>
        /// Decodes every voxel as a signed 32-bit value whatever Signed says, stepping k by 4 bytes
        /// per voxel.
        /// </summary>
        unsafe void LoadAsInt(BinaryReader br, Vif vif)
        {
            Integer[,,] dataArray = (Integer[,,])Data.Array;
            //read by line
            int rowLength = (int)(Data.Lengths[0] * 4);
            byte[] line = new byte[rowLength];
            long pos = 0;
            //set inverse charactersitics to the first value
            int currentValueUInt = Int32.MaxValue, minUInt = Int32.MinValue;
            int tmpInt;
            double increment = (double)1 / Data.Lengths[2];
            fixed (Integer* dataPointer = &dataArray[0, 0, 0])
            {
                for (int i = 0; i < (int)_data.Lengths[2]; i++)
				{
                    for (int j = 0; j < (int)_data.Lengths[1]; j++)
					{
						line = br.ReadBytes(rowLength);
						for (int k = 0; k < rowLength; k += 4)
						{
								tmpInt = (int)BitConverter.ToInt32(line, k);
								currentValueUInt = currentValueUInt > tmpInt
									? tmpInt
									: currentValueUInt;
								minUInt = minUInt < tmpInt
									? tmpInt
									: minUInt;
								*(Integer*)(dataPointer + pos++) = (Integer)tmpInt;
						}
					}
					_barHandler(this, (i+1) * increment);
				}
			}
			
			// For a volume with no voxels, _min stays Int32.MaxValue and _max stays
			// Int32.MinValue; the other loaders likewise keep their starting extremes.
			_min = currentValueUInt;
			_max = minUInt;
		}
        #endregion

        #region props
        /// <summary>
        /// The load methods read Data.Array and Data.Lengths, so they depend on this still being
        /// the array the constructor allocated.
        /// </summary>
        public FennoniaArray Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        public Scalar Max
        {
            get { return (Scalar)_max; }
        }

        public Scalar Min
        {
            get { return (Scalar)_min; }
        }
        #endregion
    }
}
