using System.Xml;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// Common interface for any data set to be shared among modules.
	/// </summary>
	[DataObjectAttribute("Common interface for any data set to be shared among modules.")]
	public interface IDataObject
	{
		/// <summary>
		/// WriteData and ReadData should stay symmetric, so that data written by one reads back
		/// through the other.
		/// </summary>
		void WriteData(XmlTextWriter xmlTextWriter);

		void ReadData(XmlTextReader xmlTextReader);

		/// <summary>
		/// Should return an independent copy, so that changing it leaves the source data untouched.
		/// </summary>
		IDataObject DeepCopy();

		bool CheckConsistence();

		string[] LibNames
		{
			get;
		}
	}
}
