using Jaldefen.Fennonia.Core.Misc;
using Jaldefen.TimeSeries.TransferFunctions.TimeRelated;
using Jaldefen.TimeSeries.TransferFunctions.NumberRelated;
using System.Drawing;
using Jaldefen.TimeSeries.TransferFunctions.ResultRelated;
using Jaldefen.Fennonia.Visualization.ChartRendering;
using Jaldefen.TimeSeries.TransferFunctions.RowRelated;
using Jaldefen.TimeSeries.TransferFunctions.TupleRelated;
using Jaldefen.TimeSeries.TransferFunctions.BinaryRelated;
using Jaldefen.TimeSeries.TransferFunctions.BoolRelated;
using Jaldefen.Wfe.DomainModel.TimeSpanRelated;

namespace Jaldefen.Fennonia.Visualization.Processing
{
    /// <summary>
    /// Signature only; how the result depends on pos relative to leftY and rightY is set by each
    /// implementation, not by this delegate.
    /// </summary>
    public delegate Color InterpolateFunc(Color left, Color right, double leftY, double rightY, double pos);
}
