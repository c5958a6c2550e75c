/*
 * Parses the text of a VIF description into typed fields that are exposed through read-only
 * properties. The constructor finds five bracketed section headers by case-insensitive regex. It
 * cuts out the text between each header and the next and hands each slice to ParseMainBlock or
 * ParseOtherBlocks, which read values by their line position rather than by key name. The headers
 * must appear in the order [Main], [Resolution], [Correction - position], [Correction - rotation],
 * [Distortion], and a missing header raises FormatException naming the file. Vol reads HeaderSize,
 * BytesPerVoxel, Signed and Resolution from an instance to decode the binary volume.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Strings;

namespace Jaldefen.Fennonia.Visualization.Loaders
{
    /// <summary>
    /// Hold VIF file's structure.
    /// </summary>
    class Vif
    {
        #region fields
        /// <summary>
        /// Starts as an empty string, so Caption keeps that value when its line has no text after
        /// '='.
        /// </summary>
        private FennoniaString caption = "";
        private FennoniaString source;
        private int headerSize;
        private short bytesPerVoxel;
        private bool signed;
        private string byteOrderFile;
        private Point3D resolution;
        private Point3D position;
        private Point3D rotation;
        private Point3D distortion;
        #endregion

        #region enum. types
        /// <summary>
        /// Tells ParseOtherBlocks which Point3D field to fill, and its name appears in that
        /// method's error message, e.g. "Bad syntax of [Position] block" for the [Correction -
        /// position] section.
        /// </summary>
        enum Blocks { Resolution, Position, Rotation, Distortion }
        #endregion

        #region ctor
        /// <summary>
        /// Load file and init prop.
        /// </summary>
        /// <param name="contentOfFile">Content of file.</param>
        /// <param name="fileName">Name of file.</param>
        public Vif(string contentOfFile, string fileName)
        {
            #region comma or point? related to current culture! (to avoid mental explosion)
            // Makes float.Parse and int.Parse expect '.' as the decimal separator whatever the
            // machine's locale. The setting stays on the calling thread after the constructor
            // returns.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            #endregion
            //search block [Main]
            Match match = Regex.Match(contentOfFile, @"\[Main\]", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new FormatException(String.Format("File {0} not contain section [Main].", fileName));
            // contentPoint marks the end of the previous header, and each slice runs from there up
            // to the start of the next header.
            int contentPoint = match.Index + match.Length;
            //search block [Resolution]
            match = Regex.Match(contentOfFile, @"\[Resolution\]", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new FormatException(String.Format("File {0} not contain section [Resolution].", fileName));
            // Every search scans from the start of the file. If a later header came before an
            // earlier one, match.Index - contentPoint would be negative and Substring would throw
            // ArgumentOutOfRangeException instead of FormatException.
            ParseMainBlock(contentOfFile.Substring(contentPoint, match.Index - contentPoint));
            contentPoint = match.Index + match.Length;
            //search block [Correction - position]
            match = Regex.Match(contentOfFile, @"\[Correction - position\]", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new FormatException(String.Format("File {0} not contain section [Correction - position].", fileName));
            ParseOtherBlocks(contentOfFile.Substring(contentPoint, match.Index - contentPoint), Blocks.Resolution);
            contentPoint = match.Index + match.Length;
            //search block [Correction - rotation]
            match = Regex.Match(contentOfFile, @"\[Correction - rotation\]", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new FormatException(String.Format("File {0} not contain section [Correction - rotation].", fileName));
            ParseOtherBlocks(contentOfFile.Substring(contentPoint, match.Index - contentPoint), Blocks.Position);
            contentPoint = match.Index + match.Length;
            //search block [Distortion]
            match = Regex.Match(contentOfFile, @"\[Distortion\]", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new FormatException(String.Format("File {0} not contain section [Distortion].", fileName));
            ParseOtherBlocks(contentOfFile.Substring(contentPoint, match.Index - contentPoint), Blocks.Rotation);
            // [Distortion] has no following header, so its slice runs to the end of the text and
            // begins at the header itself. Its split[0] is then "[Distortion]" rather than the
            // empty rest of the header line, which keeps value lines at indexes 2 to 4 as in the
            // other blocks.
            ParseOtherBlocks(contentOfFile.Substring(match.Index, contentOfFile.Length - match.Index), Blocks.Distortion);
            }
        #endregion	
        #region methods
        void ParseMainBlock(string block)
        {
            // The CRLF alternative is tried first, so a Windows line ending counts as one break,
            // not two.
            string[] split = Regex.Split(block, @"\r\n|\r|\n", RegexOptions.IgnorePatternWhitespace);
            int pos = -1;
            // split[0] is the rest of the header line and split[1] the first line after it, which
            // is ignored. The six fields come from indexes 2 to 7, so at least eight pieces are
            // needed.
            if (split.Length < 8)
                throw new FormatException("Bad syntax of [Main] block");
            
			for (int i = 2; i < 8; i++)
			{
				pos = split[i].IndexOf('=', 0);
				// A line with no '=' or nothing after it leaves its field at the default (0, false
				// or null). A value of only spaces passes this test, trims to "", and makes the
				// numeric parses throw FormatException.
				if (pos != -1 && pos + 1 < split[i].Length)
					switch (i)
					{
						case 2: //caption
							caption = (FennoniaString)split[i].Substring(pos + 1, split[i].Length - (pos + 1)).Trim();
							break;
						case 3: //source filename
							source = (FennoniaString)split[i].Substring(pos + 1, split[i].Length - (pos + 1)).Trim();
							break;
						case 4: //header size
							// int.Parse and short.Parse throw FormatException on non-numeric text
							// and OverflowException on out-of-range values, e.g. 40000 bytes per
							// voxel.
							headerSize = int.Parse(split[i].Substring(pos + 1, split[i].Length - (pos + 1)).Trim());
							break;
						case 5: //bytes per voxel
							bytesPerVoxel = short.Parse(split[i].Substring(pos + 1, split[i].Length - (pos + 1)).Trim());
							break;
						case 6: //signed
							string tmp = split[i].Substring(pos + 1, split[i].Length - (pos + 1)).Trim();
							// Only "no" or "yes", in any letter case, changes the flag; any other
							// text leaves signed at false.
							if (tmp.ToLower() == "no")
								signed = false;
							if (tmp.ToLower() == "yes")
								signed = true;
							break;
						case 7: //byte order
							byteOrderFile = split[i].Substring(pos + 1, split[i].Length - (pos + 1)).Trim();
							break;
						default:
							break;
					}
			}

        }

        void ParseOtherBlocks(string block, Blocks blocks)
        {
            string[] split = Regex.Split(block, @"\r\n|\r|\n", RegexOptions.IgnorePatternWhitespace);
            int pos = -1;
            if (split.Length < 5)
                throw new FormatException(String.Format("Bad syntax of [{0}] block", blocks));
            
			// An entry stays null when its line has no value, and parsing null throws
			// ArgumentNullException.
			string[] tmp = new string[3];
			for (int i = 2; i < 5; i++)
			{
				pos = split[i].IndexOf('=', 0);
				if (pos != -1 && pos + 1 < split[i].Length)
					switch (i)
					{
						case 2: tmp[0] = split[i].Substring(pos + 1, split[i].Length - (pos + 1)).Trim();
							break;
						case 3: tmp[1] = split[i].Substring(pos + 1, split[i].Length - (pos + 1)).Trim();
							break;
						case 4: tmp[2] = split[i].Substring(pos + 1, split[i].Length - (pos + 1)).Trim();
							break;
						default:
							break;
					}
			}
			switch (blocks)
			{
				case Blocks.Resolution:
					resolution = new Point3D();
					// Resolution is parsed as an integer, so "256.0" throws FormatException. The
					// other three blocks accept decimals in invariant format.
					resolution[0] = int.Parse(tmp[0]);
					resolution[1] = int.Parse(tmp[1]);
					resolution[2] = int.Parse(tmp[2]);
					break;
				case Blocks.Position:
					position = new Point3D();
					position[0] = float.Parse(tmp[0]);
					position[1] = float.Parse(tmp[1]);
					position[2] = float.Parse(tmp[2]);
					break;
				case Blocks.Rotation:
					rotation = new Point3D();
					rotation[0] = float.Parse(tmp[0]);
					rotation[1] = float.Parse(tmp[1]);
					rotation[2] = float.Parse(tmp[2]);
					break;
				case Blocks.Distortion:
					distortion = new Point3D();
					distortion[0] = float.Parse(tmp[0]);
					distortion[1] = float.Parse(tmp[1]);
					distortion[2] = float.Parse(tmp[2]);
					break;
				default:
					break;
			}
        }
        #endregion

        #region props
        /// <summary>
        /// Caption in [Main] block
        /// </summary>
        public FennoniaString Caption
        {
            get { return caption; }
        }
        
		/// <summary>
        /// Source in [Main] block
        /// </summary>
        public FennoniaString Source
        {
            get { return source; }
        }

        /// <summary>
        /// Header size in [Main] block
        /// </summary>
        public int HeaderSize
        {
            get { return headerSize; }
        }
        
		/// <summary>
        /// BytesPerVoxel in [Main] block
        /// </summary>
        public short BytesPerVoxel
        {
            get { return bytesPerVoxel; }
        }

        /// <summary>
        /// Signed in [Main] block
        /// </summary>
        public bool Signed
        {
            get { return signed; }
        }

        /// <summary>
        /// Resolution in [Resolution] block
        /// </summary>
        public Point3D Resolution
        {
            get { return resolution; }
        }

        /// <summary>
        /// Position in [Correction - position] block
        /// </summary>
        public Point3D Position
        {
            get { return position; }
        }

        /// <summary>
        /// Rotation in [Correction - rotation] block
        /// </summary>
        public Point3D Rotation
        {
            get { return rotation; }
        }

        /// <summary>
        /// Distortion in [Distortion] block
        /// </summary>
        public Point3D Distortion
        {
            get { return distortion; }
        }
        #endregion
    }
}
