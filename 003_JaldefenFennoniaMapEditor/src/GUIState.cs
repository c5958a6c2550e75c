/*
 * Defines map lifecycle states and a callback type that receives one.
 */
namespace Jaldefen.Fennonia.MapEditor
{
    internal delegate void ActivateRunItemsCallBack(GUIState state);

    internal enum GUIState
    {
        NoMap = 0,
        MapRunning,
        MapAborting,
        MapIdle,
    }
}
