/*
 * Reads a text header and fills a BL_ModuleSettings object with header size, grid sizes, minimum
 * and maximum coordinates and a data description string. The whole file is read into lines and
 * scanned once. A line containing a section keyword switches the current section, and key lines
 * are then read according to that section. Position values are parsed into a float buffer that
 * later distortion lines add to, so the position section has to come before the distortion
 * section. Failures while reading the lines are reported as one FennoniaException, and the reader
 * and stream are closed in every case.
 */
using System;
using System.IO;
using System.Globalization;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Visualization.Loaders
{
    /// <summary>
    /// Class for .vif format reading. This format consists of two .vif and .raw/.dat files which are at
    /// the same path and have the same name. .vif file contains all the information needed for decoding
    /// of .raw/.dat file.
    /// </summary>
    public class VifReader
    {

        /// <summary>
        /// The raw header text and its lines stay in these fields after the call returns; each
        /// ReadFromVif call overwrites them.
        /// </summary>
        string vifString;
        string[] vifLines;

        /// <summary>
        /// Number formats for float parsing: numberFormat1 is tried first with TryParse, and
        /// numberFormat2 is the fallback, whose Parse throws when the text still does not fit.
        /// </summary>
        private NumberFormatInfo numberFormat1 = new NumberFormatInfo();
        private NumberFormatInfo numberFormat2 = new NumberFormatInfo();

        /// <summary>
        /// reads out values from .vif header into the given settings
        /// </summary>
        public void ReadFromVif(string vifFilePath, BL_ModuleSettings settings)
        {
            #region Initialization

            numberFormat1.NumberDecimalSeparator = ".";
            numberFormat1.NumberDecimalSeparator = ",";

            FileStream vifStream;

            // Only IOException and its subclasses, such as a missing file or directory, are turned
            // into a FennoniaException; other exceptions from the FileStream constructor propagate
            // unchanged.
            try
            {
                // load file stream
                vifStream = new FileStream(vifFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);

                if (vifStream == null)
                    throw new IOException();
            }
            catch (IOException)
            {
                throw new FennoniaException(this, "Specified vif header file could not be opend.");
            }

            StreamReader reader = new StreamReader(vifStream);

            #endregion

            vifString = reader.ReadToEnd();
            // Splitting on '\n' alone leaves a trailing '\r' on each line of a CRLF file, which is
            // why values are trimmed before parsing; Int32.Parse also accepts trailing white
            // space.
            vifLines = vifString.Split('\n');
            VifSection section = VifSection.none;
            float[] res = {0,0,0,0};
            string num;
            string type = "", byteSigned = "";
            int k;

            // The dimension is fixed at 3 whatever the header says, and it is set before parsing,
            // so it is assigned even if parsing later fails.
            settings.DataDim = 3;

            try
            {

                #region Reading

                for (int i = 0; i < vifLines.Length; i++)
                {
                    // Section keywords are matched case-insensitively anywhere in the line, in
                    // this order, and the section stays in effect for the following lines until
                    // another keyword appears. The rotation section is recognized but none of its
                    // lines are read, so its axis lines cannot be taken as position or distortion
                    // values.
                    if (vifLines[i].ToLower().Contains("main"))
                        section = VifSection.main;
                    else if (vifLines[i].ToLower().Contains("resolution"))
                        section = VifSection.resolution;
                    else if (vifLines[i].ToLower().Contains("position"))
                        section = VifSection.position;
                    else if (vifLines[i].ToLower().Contains("rotation"))
                        section = VifSection.rotation;
                    else if (vifLines[i].ToLower().Contains("distortion"))
                        section = VifSection.distortion;


                    if (section == VifSection.main)
                    {
                        if (vifLines[i].ToLower().Contains("header size"))
                        {
                            // Key and value are split on '=' and the second piece is the value; a
                            // key line without '=' makes index 1 throw, which surfaces as the
                            // corrupted-header exception.
                            num = vifLines[i].Split('=')[1];
                            settings.HeaderSize = Int32.Parse(num);
                        }
                        else if (vifLines[i].ToLower().Contains("signed"))
                        {
                            num = vifLines[i].Split('=')[1];
                            // Only the value "no", in any case and with surrounding spaces
                            // ignored, marks the data as unsigned and gives the "u" prefix; any
                            // other value leaves it signed.
                            if (num.ToLower().Trim().CompareTo("no") == 0)
                                byteSigned = "u";
                            else
                                byteSigned = "";
                        }
                        else if (vifLines[i].ToLower().Contains("bytes per voxel"))
                        {
                            num = vifLines[i].Split('=')[1];
                            k = Int32.Parse(num.Trim());
                            // Bytes per voxel maps to a type name: 1 gives int8, 2 gives int16, 4
                            // gives int32 and 8 gives int64. Any other count throws, and the catch
                            // below replaces that exception with the corrupted-header one.
                            if (k == 1)
                                type = "int8";
                            else if (k == 2)
                                type = "int16";
                            else if (k == 4)
                                type = "int32";
                            else if (k == 8)
                                type = "int64";
                            else
                                throw new FennoniaException(this, ".vif header describes uncompatible data type");
                        }
                    }
                    else if (section == VifSection.resolution)
                    {
                        // Axis keys are found by the letters x, y and z anywhere in the lowercased
                        // line, tested in that order, so a line containing an x is taken as the x
                        // entry.
                        if (vifLines[i].ToLower().Contains("x"))
                        {
                            num = vifLines[i].Split('=')[1];
                            // The x entry starts a fresh Sizes string and the y and z entries
                            // append to it, so x = 256, y = 256, z = 128 gives "256;256;128". The
                            // x line must come before y and z, or their values are discarded.
                            settings.Sizes = num.Trim() + ";";
                        }
                        else if (vifLines[i].ToLower().Contains("y"))
                        {
                            num = vifLines[i].Split('=')[1];
                            settings.Sizes += num.Trim() + ";";
                        }
                        else if (vifLines[i].ToLower().Contains("z"))
                        {
                            num = vifLines[i].Split('=')[1];
                            settings.Sizes += num.Trim();
                        }
                    }
                    else if (section == VifSection.position)
                    {
                        if (vifLines[i].ToLower().Contains("x"))
                        {
                            num = vifLines[i].Split('=')[1];
                            // Mins keeps the trimmed header text as written and is built the same
                            // x;y;z way as Sizes, while res[0] to res[2] hold the parsed numbers
                            // that the distortion section needs.
                            settings.Mins = num.Trim() + ";";
                            if (!float.TryParse(num.Trim(), NumberStyles.Float, numberFormat1, out res[0]))
                                res[0] = float.Parse(num.Trim(), numberFormat2);

                        }
                        else if (vifLines[i].ToLower().Contains("y"))
                        {
                            num = vifLines[i].Split('=')[1];
                            settings.Mins += num.Trim() + ";";
                            if (!float.TryParse(num.Trim(), NumberStyles.Float, numberFormat1, out res[1]))
                                res[1] = float.Parse(num.Trim(), numberFormat2);

                        }
                        else if (vifLines[i].ToLower().Contains("z"))
                        {
                            num = vifLines[i].Split('=')[1];
                            settings.Mins += num.Trim();
                            if (!float.TryParse(num.Trim(), NumberStyles.Float, numberFormat1, out res[2]))
                                res[2] = float.Parse(num.Trim(), numberFormat2);
                        }
                    }
                    else if (section == VifSection.distortion)
                    {
                        // res[3] is scratch space: each distortion value is parsed into it and the
                        // matching position is added. Maxs therefore holds position plus extent,
                        // so position x 1.5 and distortion x 10 give an x maximum of 11.5. If no
                        // position line was read, 0 is added.
                        if (vifLines[i].ToLower().Contains("x"))
                        {
                            num = vifLines[i].Split('=')[1];

                            if (!float.TryParse(num.Trim(), NumberStyles.Float, numberFormat1, out res[3]))
                                res[3] = float.Parse(num.Trim(), numberFormat2);

                            res[3] += res[0];
                            // Unlike Mins, Maxs is produced by float.ToString(), so it follows the
                            // current culture's formatting rather than the header text.
                            settings.Maxs = res[3].ToString() + ";";
                        }
                        else if (vifLines[i].ToLower().Contains("y"))
                        {
                            num = vifLines[i].Split('=')[1];

                            if (!float.TryParse(num.Trim(), NumberStyles.Float, numberFormat1, out res[3]))
                                res[3] = float.Parse(num.Trim(), numberFormat2);

                            res[3] += res[1];
                            settings.Maxs += res[3].ToString() + ";";
                        }
                        else if (vifLines[i].ToLower().Contains("z"))
                        {
                            num = vifLines[i].Split('=')[1];

                            if (!float.TryParse(num.Trim(), NumberStyles.Float, numberFormat1, out res[3]))
                                res[3] = float.Parse(num.Trim(), numberFormat2);

                            res[3] += res[2];
                            settings.Maxs += res[3].ToString();
                        }
                    }
                }

                // DataDesc keeps everything up to and including its first comma and replaces the
                // rest with the sign prefix, the type and "[1]", so 2 unsigned bytes per voxel
                // give "...,uint16[1]". With no comma, IndexOf returns -1 and the prefix is empty;
                // without a bytes-per-voxel line the type part is empty.
                settings.DataDesc = settings.DataDesc.Substring(0, settings.DataDesc.IndexOf(',') + 1)
                    + byteSigned + type + "[1]";

                #endregion

            }
            catch (Exception)
            {
                // Any exception from the reading region, including parse failures and the
                // incompatible-type exception, surfaces with this single message; the original
                // exception is not attached.
                throw new FennoniaException(this, ".vif header file corrupted");
            }
            finally
            {
                // Runs after both success and failure, so the file is closed either way.
                reader.Close();
                vifStream.Close();
            }
        }
    
    }
}
