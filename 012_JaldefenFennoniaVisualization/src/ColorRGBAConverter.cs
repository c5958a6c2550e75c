using System.ComponentModel;
using System.Drawing;

namespace Jaldefen.Fennonia.Visualization
{
	/// <summary>
	/// Implements ColorConverter for ColorRGBA representation in .Net Framework.
	/// </summary>
	public class ColorRGBAConverter : ColorConverter
	{
		#region Public methods

		/// <summary>
		/// Converts from source type to destination ColorRGBA type.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			// The base converter parses the value into a System.Drawing.Color and throws if it
			// cannot; the cast assumes it returns a Color.
			Color c = (Color)base.ConvertFrom(context, culture, value);

			// Repackages the channels in ColorRGBA's red, green, blue, alpha order, unlike Color's
			// ARGB.
			return new ColorRGBA(c.R, c.G, c.B, c.A);
		}

		/// <summary>
		/// Converts from ColorRGBA to destination type of visualization.ColorRGBA type.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="culture">The culture.</param>
		/// <param name="value">The value.</param>
		/// <param name="destinationType">Type of the destination.</param>
		/// <returns></returns>
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, System.Type destinationType)
		{
			// Assumes value is a ColorRGBA; any other type throws InvalidCastException before the
			// base converter is reached.
			ColorRGBA c = (ColorRGBA)value;

			// Color.FromArgb takes alpha first and needs every channel in 0 to 255, otherwise it
			// throws ArgumentException.
			value = Color.FromArgb((int)c.Alpha, (int)c.Red, (int)c.Green, (int)c.Blue);

			// call base version
			return base.ConvertTo(context, culture, value, destinationType);
		}

		#endregion
	}
}
