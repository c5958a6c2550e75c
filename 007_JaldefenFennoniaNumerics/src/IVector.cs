using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics
{
	/// <summary>
	/// Data object made of numeric elements, such as Vector2D, Vector3D and VectorND.
	/// </summary>
	public interface IVector : IDataObject
	{
		/// <summary>
		/// Euclidean norm of the vector.
		/// </summary>
		double Abs();

		double this[int index] { get; set; }

		int Length { get; }
	}
}
