/*
 * Stores a colour as four bytes and converts it to and from four other forms: 0..1 floats, a
 * packed ARGB int, System.Drawing.Color and a four-number text form. Float channels pass through
 * ToByte, which clamps and rounds, so any float input yields a byte. The F properties divide by
 * 255 to go back. ReadData and WriteData use the same space-separated red, green, blue, alpha
 * order, so a written colour reads back unchanged. The indexer and Length expose the channels as a
 * four-element vector in that same order.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
    /// <summary>
    /// Represents a colour with red, green, blue and alpha channels, each held in 0..255.
    /// </summary>
    [Core.DataObject("Represents a colour with red, green, blue and alpha channels.")]
    [TypeConverter(typeof(ColorRGBAConverter))]
    [Editor(typeof(ColorRGBAEditor), typeof(UITypeEditor))]
    public struct ColorRGBA : IColorVector, IAttribute, IDataObject
    {
        /// <summary>
        /// Each channel is a byte, so the 0..255 range needs no checks. The byte constructor and
        /// the setters store values as given.
        /// </summary>
        byte red, green, blue, alpha;

        #region Constructors

        /// <summary>
        /// Creates an opaque colour from channels in 0..1.
        /// </summary>
        public ColorRGBA(float r, float g, float b)
            : this(r, g, b, 1.0f)
        {
        }

        /// <summary>
        /// Creates a colour from channels in 0..1.
        /// </summary>
        public ColorRGBA(float r, float g, float b, float a)
        {
            red = ToByte(r);
            green = ToByte(g);
            blue = ToByte(b);
            alpha = ToByte(a);
        }

        /// <summary>
        /// Creates a colour from channels in 0..255.
        /// </summary>
        public ColorRGBA(byte r, byte g, byte b, byte a)
        {
            red = r;
            green = g;
            blue = b;
            alpha = a;
        }

        /// <summary>
        /// Maps 0..1 to 0..255; values outside are clamped.
        /// </summary>
        private static byte ToByte(float f)
        {
            // Clamp first, then scale and round. 0.5f gives 127.5, which Math.Round takes to the
            // even neighbour 128. -0.2f clamps to 0, and 1.7f clamps to 1 and becomes 255.
            return (byte)Math.Round(Math.Min(Math.Max(f, 0.0f), 1.0f) * 255.0f);
        }

        #endregion

        #region Properties

        public byte Red
        {
            get { return red; }
            set { red = value; }
        }

        public byte Green
        {
            get { return green; }
            set { green = value; }
        }

        public byte Blue
        {
            get { return blue; }
            set { blue = value; }
        }

        public byte Alpha
        {
            get { return alpha; }
            set { alpha = value; }
        }

        /// <summary>
        /// Red channel in 0..1.
        /// </summary>
        public float RedF
        {
            // This is the inverse of ToByte up to rounding: a stored 128 gives about 0.502, not
            // 0.5.
            get { return red / 255.0f; }
        }

        /// <summary>
        /// Green channel in 0..1.
        /// </summary>
        public float GreenF
        {
            get { return green / 255.0f; }
        }

        /// <summary>
        /// Blue channel in 0..1.
        /// </summary>
        public float BlueF
        {
            get { return blue / 255.0f; }
        }

        /// <summary>
        /// Alpha channel in 0..1.
        /// </summary>
        public float AlphaF
        {
            get { return alpha / 255.0f; }
        }

        /// <summary>
        /// Channels by index: 0 red, 1 green, 2 blue, 3 alpha.
        /// </summary>
        public byte this[int index]
        {
            get
            {
                // The index order matches ReadData, WriteData and Length. Any index outside 0..3
                // throws, on get and set alike.
                switch (index)
                {
                    case 0: return red;
                    case 1: return green;
                    case 2: return blue;
                    case 3: return alpha;
                    default: throw new IndexOutOfRangeException(GetType().FullName + ": Channel index exceeded.");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: red = value; break;
                    case 1: green = value; break;
                    case 2: blue = value; break;
                    case 3: alpha = value; break;
                    default: throw new IndexOutOfRangeException(GetType().FullName + ": Channel index exceeded.");
                }
            }
        }

        /// <summary>
        /// Browsable(false) keeps Length and LibNames out of property grids, so they are not listed
        /// as editable fields when the colour is shown there.
        /// </summary>
        [Browsable(false)]
        public int Length
        {
            get { return 4; }
        }

        [Browsable(false)]
        public string[] LibNames
        {
            get { return new string[] { Globals.GetLibraryName(this.GetType()) }; }
        }

        #endregion

        /// <summary>
        /// Returns the colour packed as ARGB, 8 bits a channel.
        /// </summary>
        public int GetInt()
        {
            // Alpha takes the top byte, then red, green and blue. With alpha of 128 or more the
            // sign bit is set: opaque red (a 255, r 255, g 0, b 0) packs to 0xFFFF0000, which is
            // -65536 as an int.
            return (alpha << 24) | (red << 16) | (green << 8) | blue;
        }

        #region IDataObject Members

        public void ReadData(XmlTextReader xmlTextReader)
        {
            // Expects four byte numbers split by single spaces, in red, green, blue, alpha order.
            // Trim removes only outer whitespace. Fewer than four tokens throw
            // IndexOutOfRangeException, and a value above 255 makes byte.Parse throw.
            string[] arr = xmlTextReader.ReadString().Trim().Split(' ');
            red = byte.Parse(arr[0], CultureInfo.InvariantCulture);
            green = byte.Parse(arr[1], CultureInfo.InvariantCulture);
            blue = byte.Parse(arr[2], CultureInfo.InvariantCulture);
            alpha = byte.Parse(arr[3], CultureInfo.InvariantCulture);
        }

        public void WriteData(XmlTextWriter xmlTextWriter)
        {
            // Writes plain integers in the order ReadData expects them.
            xmlTextWriter.WriteString(red + " " + green + " " + blue + " " + alpha);
        }

        public IDataObject DeepCopy()
        {
            // Returns a fresh boxed copy typed as IDataObject.
            return new ColorRGBA(red, green, blue, alpha);
        }

        public bool CheckConsistence()
        {
            return true;
        }

        #endregion

        public override string ToString()
        {
            return "ColorRGBA: [" + red + "; " + green + "; " + blue + "; " + alpha + "]";
        }

        #region Explicit casts

        public static explicit operator ColorRGBA(Color c)
        {
            // Copies channel for channel, so neither cast loses information. Color.FromArgb below
            // takes alpha first.
            return new ColorRGBA(c.R, c.G, c.B, c.A);
        }

        public static explicit operator Color(ColorRGBA c)
        {
            return Color.FromArgb(c.alpha, c.red, c.green, c.blue);
        }

        #endregion
    }
}
