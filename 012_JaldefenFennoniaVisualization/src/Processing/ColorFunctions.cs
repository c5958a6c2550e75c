namespace Jaldefen.Fennonia.Visualization.Processing
{
	/// <summary>
	/// Represents types of functions used for color-mapping point's values.
	/// </summary>
	internal enum ColorFunction
	{
		/// <summary>
		/// Each value names the channel or shade a point's value is mapped to.
		/// </summary>
		Gray,
		Red,
		Green,
		Blue
	}

    /// <summary>
    /// Enumeration of a data type.
    /// </summary>
    public enum ValueDataType
    {
        Integer,
        Scalar
    }
}
