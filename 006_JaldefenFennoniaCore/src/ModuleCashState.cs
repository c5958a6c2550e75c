/*
 * Three states a module cash can take: empty, valid or invalid.
 */
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Core
{
    public enum ModuleCashState { Empty, Valid, Invalid }
}
