using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
	/// <summary>
	/// Base of the transformation matrices (Transform3D, Transform4D) that grids carry.
	/// </summary>
	[DataObject("Base of the transformation matrices that grids carry.")]
	public abstract class AbstractTransform : DataObject
	{
	}
}
