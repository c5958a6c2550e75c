/*
 * Declares one callback that takes a progress value, a stage index and a stage count.
 */
namespace Jaldefen.Fennonia.Visualization.Loaders
{
    public interface BL_IProgressInfo
    {
        void SetProgressInfo(double progress, int stage, int stageCount);
    }
}
