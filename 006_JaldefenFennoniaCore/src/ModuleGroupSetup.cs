using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Core {
    /// <summary>
    /// This class provies the common behavior for module's setups that contain 
    /// more setup modules.
    /// </summary>
    public class ModuleGroupSetup : ModuleSetup
    {
        /// <summary>
        /// Contains all composed ModuleSetups
        /// </summary>
        private SortedList children;
        private int maxW;
        /// <summary>
        /// Starting offset of 8 leaves a top margin above the first group box stacked by
        /// AppendComponent.
        /// </summary>
        private int maxH = 8;

        /// <summary>
        /// Creates a setup with one tab page for each composed ModuleSetup.
        /// </summary>
        public ModuleGroupSetup(string groupName, SortedList list)
        {
            // Keeps the caller's list by reference; the tabs are built only once, here, so later
            // additions get no tab.
            this.children = list;

            this.SuspendLayout();

            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabControl.Multiline = true;

            // SortedList gives tab pages in key order.
            foreach (string key in children.Keys)
            {
                // An entry that is not a ModuleSetup becomes null here and fails on Dock.
                AddTabPageComponent(key, children[key] as ModuleSetup);
            }
            // set reasonably size (first try)
            this.Size = new Size(400, 500);

            this.tabControl.Dock = DockStyle.Fill;
            this.Controls.Add(tabControl);

            this.Name = groupName;

            this.ResumeLayout(false);
        }

        /// <summary>
        /// Stacks group boxes vertically: with maxH 8 and a 100-high setup the box is 124 high, so
        /// the next one starts at 140.
        /// </summary>
        private void AppendComponent(string name, ModuleSetup setup)
        {
            GroupBox gb = new GroupBox();

            gb.SuspendLayout();
            setup.Location = new Point(8, 16);
            gb.Name = gb.Text = name;
            // 16 extra width and 24 extra height leave room for the 8,16 offset of the setup
            // inside the box.
            gb.Size = new Size(setup.Width + 16, setup.Height + 24);
            gb.Controls.Add(setup);
            gb.Location = new Point(4, this.maxH);

            this.maxH += gb.Height + 8;
            this.maxW = (this.maxW < gb.Width) ? gb.Width : this.maxW;
            this.Controls.Add(gb);
            gb.ResumeLayout();
        }

        System.Windows.Forms.TabControl tabControl;
        /// <summary>
        /// For composed components, one contain multiple tabbed pages.
        /// </summary>
        /// <param name="name">Text of the tab page.</param>
        /// <param name="setup">Setup shown on the tab page.</param>
        private void AddTabPageComponent(string name, ModuleSetup setup)
        {
            TabPage tp = new TabPage();
            tp.Text = name;

            setup.Dock = DockStyle.Fill;

            tp.Controls.Add(setup);
            this.tabControl.TabPages.Add(tp);

        }

        /// <summary>
        /// Passes the discard to all composed setups.
        /// </summary>
        /// <returns>Whether or not the widget has something to discard.</returns>
        public override bool OnStornoClick()
        {
            // Every child is called even after one returns false, because &= does not
            // short-circuit; the result is true only if all return true.
            bool retVal = true;
            foreach (ModuleSetup ms in this.children.Values)
            {
                retVal &= ms.OnStornoClick();
            }

            return retVal; 
        }

        /// <summary>
        /// Passes the confirmation to all composed setups.
        /// </summary>
        /// <returns>Whether or not the widget has something to save.</returns>
        public override bool OnOkClick()
        {
            bool retVal = true;
            foreach (ModuleSetup ms in this.children.Values)
            {
                // As with the discard, every child receives the confirmation whatever earlier
                // children returned.
                retVal &= ms.OnOkClick();
            }

            return retVal;

        }
    }
}
