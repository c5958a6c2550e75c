/*
 * Abstract module base whose InvokeSetup override returns a GuifiedModuleSetup built from the
 * module instance itself.
 */
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Core
{
    /// <summary>
    /// Abstract parent of a guified modules.
    /// </summary>
    public abstract class GuifiedModule : Module
    {
        public GuifiedModule()
        { }

        public override ModuleSetup InvokeSetup()
        {
            GuifiedModuleSetup mSetup = new GuifiedModuleSetup(this);
            return mSetup;
        }

    }
}
