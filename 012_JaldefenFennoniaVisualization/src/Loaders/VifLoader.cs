using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization.Processing;

namespace Jaldefen.Fennonia.Visualization.Loaders
{
}
