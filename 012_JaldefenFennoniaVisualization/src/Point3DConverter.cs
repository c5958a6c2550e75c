using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Collections;
using System.ComponentModel.Design.Serialization;


namespace Jaldefen.Fennonia.Visualization {
    /// <summary>
    /// A converter for editing Point3D values in FENNONIA system.
    /// Converts a Point3D using space separated x, y and z values.
    /// </summary>
    public class Point3DConverter : TypeConverter {
        /// <summary>
        /// Returns whether this object supports properties, using the specified context.
        /// </summary>
        /// <param name="context">A type descriptor through which additional context can be provided.</param>
        /// <returns>Always returns true.</returns>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context) {
            return true;
        }

        /// <summary>
        /// Returns whether changing a value on this object requires a call to CreateInstance 
        /// to create a new value.
        /// </summary>
        /// <param name="context">A type descriptor through which additional context can be provided.</param>
        /// <returns>Always returns true.</returns>
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context) {
            return true;
        }

        /// <summary>
        /// Creates the object with a specified context and using given properties. 
        /// </summary>
        /// <param name="context">Provides an additional context whith which the object is created.</param>
        /// <param name="propertyValues">Properties (X, Y, Z) from which the object is constructed. </param>
        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues) {
            return new Point3D((double)propertyValues["X"], (double)propertyValues["Y"], (double)propertyValues["Z"]);
        }

        /// <summary>
        /// Gets the available properties for this object, using the specified context.
        /// </summary>
        /// <param name="context">A type descriptor through which additional context can be provided.</param>
        /// <param name="value">The value to fetch the properties for (ignored).</param>
        /// <param name="attributes">An array of attributes to use as a filter.</param>
        /// <returns>A PropertyDescriptorCollection with the properties that are exposed for this data type.</returns>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, System.Attribute[] attributes) {
            // The properties are sorted as X, Y, Z so that the grid shows them in coordinate
            // order. CreateInstance reads these same three names.
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(typeof(Point3D), attributes);
            return pdc.Sort(new string[] { "X", "Y", "Z" });
        }

        /// <summary>
        /// Returns whether this converter can convert an object of the given type to the 
        /// type of this converter, using the specified context.
        /// </summary>
        /// <param name="context">A type descriptor through which additional context can be provided.</param>
        /// <param name="sourceType">The type you want to convert from.</param>
        /// <returns>Returns true if the object can be converted (from string only).</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
            if (sourceType == typeof(string)) {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Returns whether this converter can convert the object to the specified type, using the specified context.
        /// </summary>
        /// <param name="context">A type descriptor through which additional context can be provided.</param>
        /// <param name="destinationType">The Type that you wish to convert to.</param>
        /// <returns>True if this converter can perform the conversion; otherwise, false.</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
            if (destinationType == typeof(InstanceDescriptor)) {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        /// <param name="context">A type descriptor through which additional context can be provided.</param>
        /// <param name="culture">A CultureInfo. If null is passed, the current culture is assumed.</param>
        /// <param name="value">The Object to convert.</param>
        /// <param name="destinationType">The Type to convert the value parameter to.</param>
        /// <returns>Converted value.</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,Type destinationType) {
            if (destinationType == null) {
                throw new ArgumentNullException("destinationType");
            }
            if (destinationType == typeof(string) && value is Point3D) {
                Point3D point = (Point3D)value;
                
                if (culture == null) {
                    culture = CultureInfo.CurrentCulture;
                }
                // Components are joined by the culture's list separator followed by a space, for
                // example "1, 2, 3" in an invariant-like culture. ConvertFrom splits on the first
                // separator character, and the double converter accepts the leftover spaces.
                String sep = culture.TextInfo.ListSeparator + " ";
                // Each component is formatted through the float converter, so values can lose
                // precision when shown as text compared with the double components.
                TypeConverter floatConverter = TypeDescriptor.GetConverter(typeof(float));
                string[] array = new string[3];
                int num = 0;
                array[num++] = floatConverter.ConvertToString(context, culture, point.X);
                array[num++] = floatConverter.ConvertToString(context, culture, point.Y);
                array[num++] = floatConverter.ConvertToString(context, culture, point.Z);
                return string.Join(sep, array);
                
            }
            if (destinationType == typeof(InstanceDescriptor) && value is Point3D) {
                Point3D point2 = (Point3D)value;
                // The InstanceDescriptor refers to the Point3D constructor that takes three
                // doubles. If no such constructor is found, the method falls back to the base
                // conversion.
                ConstructorInfo constructor = typeof(Point3D).GetConstructor(new Type[] { typeof(double), typeof(double), typeof(double) });
                if (constructor != null) {
                    return new InstanceDescriptor(constructor, new object[] { point2.X, point2.Y, point2.Z });
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Converts the given object to the type of this converter, using the specified context and culture information.
        /// </summary>
        /// <param name="context">A type descriptor through which additional context can be provided.</param>
        /// <param name="culture">The CultureInfo. If null is passed, the current culture is assumed</param>
        /// <param name="value">he Object to convert</param>
        /// <returns>An Object that represents the converted value.</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            if (!(value is string)) {
                return base.ConvertFrom(context, culture, value);
            }
            string text = ((string)value).Trim();
            // Empty or whitespace-only text yields null rather than a point.
            if (text.Length == 0) {
                return null;
            }
            if (culture == null) {
                culture = CultureInfo.CurrentCulture;
            }
            // Only the first character of the list separator is used for splitting. A
            // multi-character separator would leave its other characters inside the parts.
            char c = culture.TextInfo.ListSeparator[0];
            string[] array = text.Split(new char[] { c });
            double[] array2 = new double[array.Length];
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(double));
            // Every part is parsed before the count check, so malformed numbers throw from the
            // double converter before the three-part rule is applied.
            for (int i = 0; i < array2.Length; i++) {
                array2[i] = (double)converter.ConvertFromString(context, culture, array[i]);
            }
            // Exactly three components are required. Two or four parts throw ArgumentException.
            if (array2.Length != 3) {
                throw new ArgumentException("TextParseFailedFormat");
            }
            return new Point3D(array2[0], array2[1], array2[2]);
        }
    }
}
