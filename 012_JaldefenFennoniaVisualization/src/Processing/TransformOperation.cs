/*
 * Selects one of two transform modes, with Replace as the zero default.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    public enum TransformOperation
    {
        Replace,
        Multiply
    }
}
