using System;

namespace Jaldefen.Fennonia.Core {
	/// <summary>
	/// Implements attribute to declare various things for the 
	/// class (interface or structure) this attribute is applied to.
	/// </summary>
	///<remarks>
	/// This attribute should be applied only to classes that implements
	/// InterfaceData.
	///</remarks>
	[AttributeUsage(AttributeTargets.Class | 
		AttributeTargets.Struct | AttributeTargets.Interface)]
	public class DataObjectAttribute : Attribute {

		// Description, set by constructor.
		private string description;

		/// <summary>
		/// Constructs new instance of <see cref="DataObjectAttribute"/> class.
		/// </summary>
		/// <param name="description"> Description of the <see cref="InterfaceData"/>.</param>
		public DataObjectAttribute(string description) {
			this.description = description;
		}

		/// <summary>
		/// The description of the class this instance is applied to.
		/// </summary>
		public string Description {
			get {
				return description;
			}
		}

		/// <summary>
		/// Gets the description of the <see cref="InterfaceData"/>.
		/// </summary>
		/// <param name="type">Type (implements <see cref="InterfaceData"/> with this attribute applied).</param>
		/// <returns>If the type has this attribute the method
		/// returns description set by the attribute, otherwise the empty string.</returns>
		public static string GetDescription(Type type) {
			return GetAttributes(type, "Description");
		}

		/// <summary>
		/// Gets the value of the specified attribute.
		/// </summary>
		/// <param name="type">Type (implements <see cref="InterfaceData"/> with this attribute applied).</param>
		/// <param name="nameOfAttribute">Name of the attribute.</param>
		/// <returns>If the type has this attribute the method
		/// returns description set by the attribute, otherwise the <see cref="String.Empty"/>.</returns>
		private static string GetAttributes(Type type, string nameOfAttribute) {

			// If passed type is null reference return the <see cref="String.Empty"/>
			if (type == null) {
				return String.Empty;
			}

			// Gets the array of attributes of this type.
			object[] attributes = type.GetCustomAttributes(
				typeof(DataObjectAttribute), false);

			// Iterates through found attributes.
			foreach (DataObjectAttribute attribute in attributes) {

				// Find the attribute with the required name.
				switch (nameOfAttribute) {

					case "Description":
						// With several matching attributes, the first one returned by reflection
						// wins.
						return attribute.Description;

				}
			}

			// Not found.
			return String.Empty;
		}

	}

}
