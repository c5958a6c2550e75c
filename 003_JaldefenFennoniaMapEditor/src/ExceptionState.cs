using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
  //-------------------------------------------------------------------------------------------------
  /// <summary>
  /// <c>ExceptionState</c> - stav vyvoln vjimky.
  /// </summary>
  internal enum ExceptionState
  {
    /// <summary>
    /// Nen.
    /// </summary>
    None,
    /// <summary>
    /// Informace, nen zapotebe zasahovat.
    /// </summary>
    Information,
    /// <summary>
    /// Varovn stav, lze pokraovat.
    /// </summary>
    Warning,
    /// <summary>
    /// Neopraviteln chyba.
    /// </summary>
    Error
  }
}
