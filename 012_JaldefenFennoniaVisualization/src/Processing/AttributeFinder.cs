using System;

namespace Jaldefen.Fennonia.Visualization.Processing
{
	/// <summary>
	/// Looks up grid attributes by name and element type.
	/// </summary>
	public static class AttributeFinder
	{
		/// <summary>
		/// Returns the cell attribute called name if its elements are of the given type, otherwise
		/// the first cell attribute of that type, or null when there is none.
		/// </summary>
		/// <param name="grid">Grid to search.</param>
		/// <param name="name">Preferred attribute name.</param>
		/// <param name="type">Element type the attribute must have.</param>
		/// <param name="foundName">Name of the returned attribute (null when none is found).</param>
		public static UniformDataArray2D FindCellAttrib(RegGrid2D grid, string name, Type type, out string foundName)
		{
			foreach (string id in grid.GetCellAttrIds())
				if (id == name && grid.GetCellAttrs(id).ElemType == type)
				{
					foundName = id;
					return grid.GetCellAttrs(id);
				}
			foreach (string id in grid.GetCellAttrIds())
				if (grid.GetCellAttrs(id).ElemType == type)
				{
					foundName = id;
					return grid.GetCellAttrs(id);
				}
			foundName = null;
			return null;
		}
	}
}
