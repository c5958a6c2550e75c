/*
 * A tool window that turns the global experiment log into a table. The user picks category and
 * identifier pairs, and the window shows one row per logged experiment with those values as
 * columns. The tree lists every category and identifier seen in any experiment. Adding a node puts
 * a ColumnInfo in the list box's bound list and adds a grid column named by that ColumnInfo's
 * text, and list entries and grid columns are matched through that name. A change to the log only
 * clears a flag, and a timer rebuilds the tree and grid later, only while the window is visible.
 * Each row's Tag holds its experiment index, which the comparer uses for the default order and to
 * break ties.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.OfficeWrapper;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace Jaldefen.Fennonia.MapEditor
{
    public class ExperimentLogView : ToolForm
    {
        /// <summary>
        /// Orders grid rows by one column, or by experiment index when the column id is negative.
        /// If both values are doubles it subtracts them. Otherwise it tries to parse both with
        /// Globals.nfi, and if either fails it falls back to a string comparison. For example, "10"
        /// and "9" both parse, so dvx is 1 and ascending puts "9" first, where a string comparison
        /// would put "10" first.
        /// </summary>
        private class SortComparer : IComparer
        {
            private int colId;
            /// <summary>
            /// Either 1 or -1, multiplied into every result except the default order and the null
            /// cases.
            /// </summary>
            private int dir;
            public SortComparer(int columnId, bool ascending)
            {
                colId = columnId;
                dir = (ascending ? 1 : -1);
            }

            public int Compare(object x, object y)
            {
                DataGridViewRow rowX = (DataGridViewRow)x;
                DataGridViewRow rowY = (DataGridViewRow)y;
                // Tag must be the boxed int experiment index set in RefreshDataGridView; any other
                // Tag makes these casts throw.
                int dx = (int)rowX.Tag;
                int dy = (int)rowY.Tag;
                int c = dx - dy;
                if (colId < 0)
                {
                    // The default order is always ascending by experiment index; dir is ignored.
                    return c;
                }
                else
                {
                    // Try to compare numeric values, then strings
                    object vx = rowX.Cells[colId].Value;
                    object vy = rowY.Cells[colId].Value;
                    // Empty cells always sort after filled ones in either direction, because these
                    // returns are not multiplied by dir.
                    if (vx == null)
                    {
                        if (vy == null)
                            return dir * c;
                        else
                            return 1;
                    }
                    else if (vy == null)
                    {
                        return -1;
                    }
                    else
                    {
                        double dvx;
                        // True only for boxed double values, so ints and strings take the parsing
                        // path.
                        bool xIsDouble = typeof(double).IsAssignableFrom(vx.GetType());
                        bool yIsDouble = typeof(double).IsAssignableFrom(vy.GetType());
                        if (xIsDouble && yIsDouble)
                        {
                            dvx = (double)vx - (double)vy;
                        }
                        else
                        {
                            xIsDouble = double.TryParse(vx.ToString(), System.Globalization.NumberStyles.Float, Globals.nfi, out dvx);
                            double dvy2;
                            yIsDouble = double.TryParse(vy.ToString(), System.Globalization.NumberStyles.Float, Globals.nfi, out dvy2);
                            if (xIsDouble && yIsDouble)
                            {
                                dvx -= dvy2;
                            }
                            else
                            {
                                dvx = String.Compare(vx.ToString(), vy.ToString());
                            }
                        }
                        // Equal values keep experiment order, reversed when descending.
                        if (dvx == 0)
                            return dir * c;
                        else
                            return dir * Math.Sign(dvx);
                    }
                }
            }
        }

        /// <summary>
        /// Identifies a chosen column. Equality uses only Category and Identifier, so
        /// BindingList.Contains treats two entries for the same pair as duplicates whatever their
        /// ColumnIndex is.
        /// </summary>
        private class ColumnInfo : IEquatable<ColumnInfo>
        {

            public string Category { get; private set; }
            public string Identifier { get; private set; }
            public int ColumnIndex { get; private set; }

            public ColumnInfo(string category, string identifier, int index)
            {
                Category = category;
                Identifier = identifier;
                ColumnIndex = index;
            }

            /// <summary>
            /// Used both as the list box text and as the grid column Name, so lookups by name
            /// depend on this format staying the same.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} : {1}", Category, Identifier);
            }

            public bool Equals(ColumnInfo other)
            {
                return Category == other.Category && Identifier == other.Identifier;
            }
        }

        private SplitContainer horizontalSplitContainer;
        private SplitContainer verticalSplitContainer;
        private TreeView treeView;
        private ListBox listBox;
        private DataGridView dataGridView;
        private Button removeAllButton;
        private Button addAllButton;
        private Button removeButton;
        private Button addButton;
        private Button saveToXmlButton;
        private Button clearLogButton;
        private Button exportToExcelButton;
        private Button saveToCsvButton;
        private Panel buttonPanel1;
        private Panel buttonPanel2;
        private SaveFileDialog saveFileDialog;
        private Button refreshButton;
        private Button copyToClipboardButton;
        /// <summary>
        /// Bound to the list box. Its order is the display order of the grid columns, which drags
        /// keep in step.
        /// </summary>
        private BindingList<ColumnInfo> columnList = new BindingList<ColumnInfo>();
        /// <summary>
        /// Previously registered sorting column - used to cancel active sorting.
        /// </summary>
        private DataGridViewColumn sortColumn = null;
        /// <summary>
        /// Internal flag storing previous sorting type (true = ascending)
        /// </summary>
        private bool sortAsc = true;

        private ToolTip toolTip;
        /// <summary>
        /// Keeps the tooltip from being shown again on every mouse move while the pointer stays
        /// over the button.
        /// </summary>
        private bool isTooltipVisible = false;
        private Button restoreLogButton;
        private OpenFileDialog openFileDialog;
        /// <summary>
        /// Table valid flag
        /// </summary>
        private bool valid = true;

        /// <summary>
        /// List index of the item being dragged, or -1 when no drag is in progress.
        /// </summary>
        private int dragItem = -1;
        private Button delLastButton;
        private Timer updateTimer;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// InitializeComponent must run first, because the list box and timer are created there.
        /// </summary>
        public ExperimentLogView()
        {
            InitializeComponent();
            listBox.DataSource = columnList;

            Globals.experimentLog.Changed += experimentLog_Changed;
            dataGridView.ColumnHeaderMouseClick += dataGridView_ColumnHeaderMouseClick;
            listBox.MouseDown += listBox_MouseDown;
            listBox.MouseMove += listBox_MouseMove;
            listBox.MouseUp += listBox_MouseUp;
            listBox.MouseLeave += listBox_MouseLeave;
            updateTimer.Tick += updateTimer_Tick;
            // Overrides the interval set in InitializeComponent.
            updateTimer.Interval = 2000;
            updateTimer.Start();
        }

        /// <summary>
        /// Rebuilds only after the log has changed. RefreshTreeView leaves the flag false while the
        /// window is hidden, so the rebuild is tried again on later ticks.
        /// </summary>
        void updateTimer_Tick(object sender, EventArgs e)
        {
            if (!valid)
                RefreshTreeView();
        }

        void listBox_MouseLeave(object sender, EventArgs e)
        {
            dragItem = -1;
        }

        void listBox_MouseUp(object sender, MouseEventArgs e)
        {
            dragItem = -1;
        }

        /// <summary>
        /// Each step of a drag moves the item one place to the slot under the pointer and continues
        /// the drag from there.
        /// </summary>
        void listBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && dragItem >= 0 && dragItem < columnList.Count)
            {
                int next = listBox.IndexFromPoint(e.Location);
                if (next != dragItem && next >= 0 && next < columnList.Count)
                {
                    // List events are held back during the remove and insert, so the list box
                    // redraws once through ResetBindings instead of reacting to a moment with the
                    // item missing.
                    columnList.RaiseListChangedEvents = false;
                    ColumnInfo ci = columnList[dragItem];
                    columnList.RemoveAt(dragItem);
                    columnList.Insert(next, ci);
                    DataGridViewColumn gridColumn = dataGridView.Columns[ci.ToString()];
                    // Only the DisplayIndex changes, and the grid column's Index stays as it was,
                    // which is why RefreshDataGridView places values by looking the column up by
                    // name.
                    gridColumn.DisplayIndex = next;
                    dragItem = next;
                    columnList.RaiseListChangedEvents = true;
                    columnList.ResetBindings();
                }
            }
        }

        void listBox_MouseDown(object sender, MouseEventArgs e)
        {
            // A press off any item gives -1 (no match), which the move handler ignores.
            dragItem = listBox.IndexFromPoint(e.Location);
        }

        /// <summary>
        /// Showing the window rebuilds everything, so changes made while it was hidden appear at
        /// once.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            RefreshTreeView();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            CheckExcelReference();
        }

        /// <summary>
        /// Tries to load the Excel interop assembly by its full name. Any failure disables the
        /// export button, and the panel's mouse handler then explains why.
        /// </summary>
        private void CheckExcelReference()
        {
            try
            {
                string assemblyRef = "Microsoft.Office.Interop.Excel, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c";
                System.Reflection.Assembly.Load(assemblyRef);
            }
            catch
            {
                exportToExcelButton.Enabled = false;
            }
        }

        private void experimentLog_Changed(object sender, EventArgs e)
        {
            valid = false;
        }

        /// <summary>
        /// Right-clicking a new column sorts it ascending. Clicking it again sorts descending, and
        /// a third click clears sorting. For example, the third click flips sortAsc back to true,
        /// clears the glyph and sets sortColumn to null, so SortDataGridView returns the rows to
        /// experiment order.
        /// </summary>
        private void ToggleSort(int colId)
        {
            DataGridViewColumn newSortColumn = dataGridView.Columns[colId];
            // toggle sorting
            if (newSortColumn == sortColumn)
            {
                sortAsc = !sortAsc;
                if (sortAsc)
                {
                    sortColumn.HeaderCell.SortGlyphDirection = SortOrder.None;
                    sortColumn = null;
                }
            }
            else
            {
                if (sortColumn != null)
                    sortColumn.HeaderCell.SortGlyphDirection = SortOrder.None;
                sortAsc = true;
                sortColumn = newSortColumn;
            }
            SortDataGridView();
        }

        private void dataGridView_ColumnHeaderMouseClick(object sender,
            DataGridViewCellMouseEventArgs e)
        {
            // Columns use programmatic sort mode, so a left click does not sort. Sorting happens
            // only here.
            if (e.Button == MouseButtons.Right)
            {
                // right click on header - select column for sorting
                if (e.RowIndex < 0 && e.ColumnIndex >= 0)
                    ToggleSort(e.ColumnIndex);
            }
        }

        private void refreshButton_Click(object sender, EventArgs e)
        {
            RefreshTreeView();
        }

        /// <summary>
        /// Collects each category and, under it, each distinct identifier across all experiments.
        /// It then rebuilds the tree as category nodes with identifier children, refreshes the grid
        /// and marks the table valid. AddColumn relies on this two-level shape.
        /// </summary>
        private void RefreshTreeView()
        {
            // Returns before valid is set, so a change made while hidden stays pending.
            if (!Visible) return;
            treeView.Nodes.Clear();
            var categories = new Dictionary<string, List<string>>();

            foreach (var exp in Globals.experimentLog.Experiments)
            {
                foreach (var category in exp.Items.Keys)
                {
                    // Add missing category
                    if (!categories.ContainsKey(category))
                    {
                        categories[category] = new List<string>();
                    }
                    foreach (var item in exp.Items[category].Values)
                    {
                        //add missing item to category
                        if (!categories[category].Contains(item.Identifier))
                        {
                            categories[category].Add(item.Identifier);
                        }
                    }
                }
            }

            foreach (var category in categories.Keys)
            {
                TreeNode cnode = treeView.Nodes.Add(category);
                foreach (var item in categories[category])
                {
                    cnode.Nodes.Add(item);
                }
            }
            treeView.ExpandAll();
            RefreshDataGridView();
            valid = true;
        }

        /// <summary>
        /// Falls back to experiment order when nothing is sorted or when the sort column has since
        /// been removed from the grid.
        /// </summary>
        private void SortDataGridView()
        {
            if (sortColumn == null || !dataGridView.Columns.Contains(sortColumn))
            {
                sortColumn = null;
                dataGridView.Sort(new SortComparer(-1, true));//Sort by experiment index
            }
            else
            {
                dataGridView.Sort(new SortComparer(sortColumn.Index, sortAsc));
                sortColumn.HeaderCell.SortGlyphDirection = sortAsc ? SortOrder.Ascending : SortOrder.Descending;
            }
        }

        /// <summary>
        /// Rebuilds every row from the log on each call. Cells for a category or identifier an
        /// experiment lacks stay null. The previous sort is then applied again.
        /// </summary>
        private void RefreshDataGridView()
        {
            if (!Visible) return;
            dataGridView.SuspendLayout();
            dataGridView.Rows.Clear();
            // With no chosen columns no rows are added, so the grid ends up empty.
            if (columnList.Count == 0)
            {
                dataGridView.ResumeLayout(true);
            }
            else
            {
                for (int i = 0; i < Globals.experimentLog.Experiments.Count; i++)
                {
                    var exp = Globals.experimentLog.Experiments[i];
                    var rowVals = new object[columnList.Count];
                    for (int j = 0; j < columnList.Count; j++)
                    {
                        var col = columnList[j];
                        if (exp.Items.ContainsKey(col.Category))
                        {
                            if (exp.Items[col.Category].ContainsKey(col.Identifier))
                            {
                                // Values an experiment did not record stay null, so they sort
                                // last. Cells are made in the grid's column order, which a drag
                                // in the list does not change.
                                rowVals[dataGridView.Columns[col.ToString()].Index] = exp.Items[col.Category][col.Identifier].Item;
                            }
                        }
                    }
                    DataGridViewRow row = new DataGridViewRow();
                    // The experiment's position in the log, read back by SortComparer.
                    row.Tag = i;
                    // Row headers count from 1, so experiment index 0 shows as "1".
                    row.HeaderCell.Value = (i + 1).ToString();
                    row.CreateCells(dataGridView, rowVals);
                    dataGridView.Rows.Add(row);
                }
                SortDataGridView();
                dataGridView.ResumeLayout(true);
                // When unsorted, the rows follow log order, so this scrolls to the last experiment
                // in the log.
                if (dataGridView.RowCount > 0 && sortColumn == null)
                {
                    dataGridView.FirstDisplayedScrollingRowIndex = dataGridView.RowCount - 1;
                }
            }
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            AddColumn(treeView.SelectedNode);
            RefreshDataGridView();
        }

        private void treeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            AddColumn(e.Node);
            RefreshDataGridView();
        }

        private void addAllButton_Click(object sender, EventArgs e)
        {
            foreach (TreeNode cnode in treeView.Nodes)
            {
                foreach (TreeNode inode in cnode.Nodes)
                {
                    AddColumn(inode);
                }
            }
            RefreshDataGridView();
        }

        /// <summary>
        /// Only child nodes become columns, so a null node or a category node is ignored. A pair
        /// that is already chosen is skipped through ColumnInfo equality. The new grid column gets
        /// ToString as its name so that other methods can find it again.
        /// </summary>
        private void AddColumn(TreeNode node)
        {
            if (node == null || node.Parent == null) return;
            var ci = new ColumnInfo(node.Parent.Text, node.Text, columnList.Count);
            if (columnList.Contains(ci)) return;
            columnList.Add(ci);
            DataGridViewColumn gridColumn = new DataGridViewTextBoxColumn();
            gridColumn.Name = ci.ToString();
            gridColumn.SortMode = DataGridViewColumnSortMode.Programmatic;// User sortable set in dataGridView
            dataGridView.Columns.Add(gridColumn);
        }

        private void removeButton_Click(object sender, EventArgs e)
        {
            RemoveSelectedColumn();
        }

        private void listBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            RemoveSelectedColumn();
        }

        /// <summary>
        /// Removes the entry from the list and the grid column of the same name. If that column was
        /// the sort column, SortDataGridView falls back to experiment order during the refresh.
        /// </summary>
        private void RemoveSelectedColumn()
        {
            if (listBox.SelectedItem == null) return;
            var ci = (ColumnInfo)listBox.SelectedItem;
            columnList.Remove(ci);
            dataGridView.Columns.Remove(ci.ToString());
            RefreshDataGridView();
        }

        private void removeAllButton_Click(object sender, EventArgs e)
        {
            columnList.Clear();
            dataGridView.Columns.Clear();
            RefreshDataGridView();
        }

        /// <summary>
        /// Empties the log and rebuilds the tree, so categories and columns with no data leave the
        /// tree. Columns already chosen stay in the list.
        /// </summary>
        private void clearLogButton_Click(object sender, EventArgs e)
        {
            Globals.experimentLog.Clear();
            RefreshTreeView();
        }

        /// <summary>
        /// Removes the last experiment directly from the log's list and refreshes only the grid, so
        /// the tree keeps identifiers that only that experiment had.
        /// </summary>
        private void delLastButton_Click(object sender, EventArgs e)
        {
            var exps = Globals.experimentLog.Experiments;
            if (exps.Count == 0) return;
            exps.RemoveAt(exps.Count - 1);
            RefreshDataGridView();
        }

        /// <summary>
        /// Selects the whole grid to build the clipboard content, then clears the selection.
        /// GetClipboardContent gives null when there is nothing to copy. Passing true keeps the
        /// data on the clipboard after the application exits.
        /// </summary>
        private void copyToClipboardButton_Click(object sender, EventArgs e)
        {
            dataGridView.SelectAll();
            System.Windows.Forms.DataObject dataObj = dataGridView.GetClipboardContent();
            if (dataObj != null)
                Clipboard.SetDataObject(dataObj, true);
            dataGridView.ClearSelection();
        }

        /// <summary>
        /// Writes a header row on the pass where r is -1, then one line per row in the grid's
        /// current sort order. Fields are separated by semicolons. Columns are written in index
        /// order, which list drags leave unchanged.
        /// </summary>
        private void saveToCsvButton_Click(object sender, EventArgs e)
        {
            saveFileDialog.FileName = null;
            saveFileDialog.Filter = "Comma Separated Values (*.csv)|*.csv";
            if (saveFileDialog.ShowDialog() != DialogResult.OK) return;
            using (var sw = new StreamWriter(saveFileDialog.FileName))
                for (int r = -1; r < dataGridView.RowCount; r++)
                {
                    for (int c = 0; c < dataGridView.ColumnCount; c++)
                    {
                        if (r == -1)
                            sw.Write(dataGridView.Columns[c].HeaderText);
                        else
                            sw.Write(dataGridView.Rows[r].Cells[c].FormattedValue);
                        if (c != dataGridView.ColumnCount - 1)
                            sw.Write(';');
                        else
                            sw.WriteLine();
                    }
                }
        }

        /// <summary>
        /// Exports the whole log, not only the chosen columns.
        /// </summary>
        private void saveToXmlButton_Click(object sender, EventArgs e)
        {
            saveFileDialog.FileName = null;
            saveFileDialog.Filter = "Extensible Markup Language (*.xml)|*.xml";
            if (saveFileDialog.ShowDialog() != DialogResult.OK) return;
            Globals.experimentLog.ExportXML(saveFileDialog.FileName);
        }

        private void exportToExcelButton_Click(object sender, EventArgs e)
        {
            ExcelExporter.Export(dataGridView);
        }

        /// <summary>
        /// Mouse moves over a disabled button reach this panel instead of the button, so this is
        /// what shows the hint when the Excel button has been disabled. Moving off every child
        /// hides the hint again.
        /// </summary>
        private void buttonPanel2_MouseMove(object sender, MouseEventArgs e)
        {
            Control c = buttonPanel2.GetChildAtPoint(e.Location);
            if (c != null)
            {
                if (c == exportToExcelButton && !isTooltipVisible)
                {
                    Point point = exportToExcelButton.PointToClient(Cursor.Position);
                    toolTip.Show("Excel 2007 is not installed.",
                        exportToExcelButton, point);
                    isTooltipVisible = true;
                }
            }
            else
            {
                toolTip.Hide(exportToExcelButton);
                isTooltipVisible = false;
            }
        }

        /// <summary>
        /// On success the tree and grid are rebuilt from the imported log. Any exception from the
        /// import is shown to the user and the view stays as it was.
        /// </summary>
        private void restoreLogButton_Click(object sender, EventArgs e)
        {
            openFileDialog.FileName = null;
            if (openFileDialog.ShowDialog() != DialogResult.OK) return;
            try
            {
                Globals.experimentLog.ImportXML(openFileDialog.FileName);
                RefreshTreeView();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Restore failed.\n\n"+ ex.Message);
            }
        }

        /// <summary>
        /// A user close only hides the window, so the chosen columns and sort survive and the
        /// window can be shown again. Other close reasons go ahead normally.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// The tooltip and timer were created inside components, so they are disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The upper split has the tree on the left and the column list with its buttons on the
        /// right. The lower pane has the read-only grid with the export buttons above it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.horizontalSplitContainer = new System.Windows.Forms.SplitContainer();
            this.verticalSplitContainer = new System.Windows.Forms.SplitContainer();
            this.treeView = new System.Windows.Forms.TreeView();
            this.listBox = new System.Windows.Forms.ListBox();
            this.buttonPanel1 = new System.Windows.Forms.Panel();
            this.delLastButton = new System.Windows.Forms.Button();
            this.refreshButton = new System.Windows.Forms.Button();
            this.addButton = new System.Windows.Forms.Button();
            this.clearLogButton = new System.Windows.Forms.Button();
            this.removeButton = new System.Windows.Forms.Button();
            this.removeAllButton = new System.Windows.Forms.Button();
            this.addAllButton = new System.Windows.Forms.Button();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.buttonPanel2 = new System.Windows.Forms.Panel();
            this.restoreLogButton = new System.Windows.Forms.Button();
            this.copyToClipboardButton = new System.Windows.Forms.Button();
            this.exportToExcelButton = new System.Windows.Forms.Button();
            this.saveToXmlButton = new System.Windows.Forms.Button();
            this.saveToCsvButton = new System.Windows.Forms.Button();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.updateTimer = new System.Windows.Forms.Timer(this.components);
            this.horizontalSplitContainer.Panel1.SuspendLayout();
            this.horizontalSplitContainer.Panel2.SuspendLayout();
            this.horizontalSplitContainer.SuspendLayout();
            this.verticalSplitContainer.Panel1.SuspendLayout();
            this.verticalSplitContainer.Panel2.SuspendLayout();
            this.verticalSplitContainer.SuspendLayout();
            this.buttonPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.buttonPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // horizontalSplitContainer
            // 
            this.horizontalSplitContainer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.horizontalSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.horizontalSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.horizontalSplitContainer.Name = "horizontalSplitContainer";
            this.horizontalSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // horizontalSplitContainer.Panel1
            // 
            this.horizontalSplitContainer.Panel1.Controls.Add(this.verticalSplitContainer);
            this.horizontalSplitContainer.Panel1MinSize = 250;
            // 
            // horizontalSplitContainer.Panel2
            // 
            this.horizontalSplitContainer.Panel2.Controls.Add(this.dataGridView);
            this.horizontalSplitContainer.Panel2.Controls.Add(this.buttonPanel2);
            this.horizontalSplitContainer.Size = new System.Drawing.Size(841, 457);
            this.horizontalSplitContainer.SplitterDistance = 250;
            this.horizontalSplitContainer.TabIndex = 0;
            // 
            // verticalSplitContainer
            // 
            this.verticalSplitContainer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.verticalSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.verticalSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.verticalSplitContainer.Name = "verticalSplitContainer";
            // 
            // verticalSplitContainer.Panel1
            // 
            this.verticalSplitContainer.Panel1.Controls.Add(this.treeView);
            // 
            // verticalSplitContainer.Panel2
            // 
            this.verticalSplitContainer.Panel2.Controls.Add(this.listBox);
            this.verticalSplitContainer.Panel2.Controls.Add(this.buttonPanel1);
            this.verticalSplitContainer.Size = new System.Drawing.Size(841, 250);
            this.verticalSplitContainer.SplitterDistance = 279;
            this.verticalSplitContainer.TabIndex = 0;
            // 
            // treeView
            // 
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.HideSelection = false;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.Name = "treeView";
            this.treeView.Size = new System.Drawing.Size(275, 246);
            this.treeView.TabIndex = 0;
            this.treeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView_NodeMouseDoubleClick);
            // 
            // listBox
            // 
            this.listBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBox.FormattingEnabled = true;
            this.listBox.IntegralHeight = false;
            this.listBox.Location = new System.Drawing.Point(102, 0);
            this.listBox.Name = "listBox";
            this.listBox.Size = new System.Drawing.Size(452, 246);
            this.listBox.TabIndex = 1;
            this.listBox.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listBox_MouseDoubleClick);
            // 
            // buttonPanel1
            // 
            this.buttonPanel1.Controls.Add(this.delLastButton);
            this.buttonPanel1.Controls.Add(this.refreshButton);
            this.buttonPanel1.Controls.Add(this.addButton);
            this.buttonPanel1.Controls.Add(this.clearLogButton);
            this.buttonPanel1.Controls.Add(this.removeButton);
            this.buttonPanel1.Controls.Add(this.removeAllButton);
            this.buttonPanel1.Controls.Add(this.addAllButton);
            this.buttonPanel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.buttonPanel1.Location = new System.Drawing.Point(0, 0);
            this.buttonPanel1.Name = "buttonPanel1";
            this.buttonPanel1.Size = new System.Drawing.Size(102, 246);
            this.buttonPanel1.TabIndex = 0;
            // 
            // delLastButton
            // 
            this.delLastButton.Location = new System.Drawing.Point(3, 213);
            this.delLastButton.Name = "delLastButton";
            this.delLastButton.Size = new System.Drawing.Size(96, 23);
            this.delLastButton.TabIndex = 6;
            this.delLastButton.Text = "Delete Last Row";
            this.delLastButton.UseVisualStyleBackColor = true;
            this.delLastButton.Click += new System.EventHandler(this.delLastButton_Click);
            // 
            // refreshButton
            // 
            this.refreshButton.Location = new System.Drawing.Point(3, 184);
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.Size = new System.Drawing.Size(96, 23);
            this.refreshButton.TabIndex = 5;
            this.refreshButton.Text = "Refresh";
            this.refreshButton.UseVisualStyleBackColor = true;
            this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
            // 
            // addButton
            // 
            this.addButton.Location = new System.Drawing.Point(3, 10);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(96, 23);
            this.addButton.TabIndex = 0;
            this.addButton.Text = "> Add";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // clearLogButton
            // 
            this.clearLogButton.Location = new System.Drawing.Point(3, 155);
            this.clearLogButton.Name = "clearLogButton";
            this.clearLogButton.Size = new System.Drawing.Size(96, 23);
            this.clearLogButton.TabIndex = 4;
            this.clearLogButton.Text = "Clear log";
            this.clearLogButton.UseVisualStyleBackColor = true;
            this.clearLogButton.Click += new System.EventHandler(this.clearLogButton_Click);
            // 
            // removeButton
            // 
            this.removeButton.Location = new System.Drawing.Point(3, 68);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new System.Drawing.Size(96, 23);
            this.removeButton.TabIndex = 2;
            this.removeButton.Text = "< Remove";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
            // 
            // removeAllButton
            // 
            this.removeAllButton.Location = new System.Drawing.Point(3, 97);
            this.removeAllButton.Name = "removeAllButton";
            this.removeAllButton.Size = new System.Drawing.Size(96, 23);
            this.removeAllButton.TabIndex = 3;
            this.removeAllButton.Text = "<< Remove All";
            this.removeAllButton.UseVisualStyleBackColor = true;
            this.removeAllButton.Click += new System.EventHandler(this.removeAllButton_Click);
            // 
            // addAllButton
            // 
            this.addAllButton.Location = new System.Drawing.Point(3, 39);
            this.addAllButton.Name = "addAllButton";
            this.addAllButton.Size = new System.Drawing.Size(96, 23);
            this.addAllButton.TabIndex = 1;
            this.addAllButton.Text = ">> Add All";
            this.addAllButton.UseVisualStyleBackColor = true;
            this.addAllButton.Click += new System.EventHandler(this.addAllButton_Click);
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.DisplayedCells;
            this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dataGridView.Location = new System.Drawing.Point(0, 29);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToDisplayedHeaders;
            this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.ColumnHeaderSelect;
            this.dataGridView.Size = new System.Drawing.Size(837, 170);
            this.dataGridView.TabIndex = 1;
            // 
            // buttonPanel2
            // 
            this.buttonPanel2.Controls.Add(this.restoreLogButton);
            this.buttonPanel2.Controls.Add(this.copyToClipboardButton);
            this.buttonPanel2.Controls.Add(this.exportToExcelButton);
            this.buttonPanel2.Controls.Add(this.saveToXmlButton);
            this.buttonPanel2.Controls.Add(this.saveToCsvButton);
            this.buttonPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.buttonPanel2.Location = new System.Drawing.Point(0, 0);
            this.buttonPanel2.Name = "buttonPanel2";
            this.buttonPanel2.Size = new System.Drawing.Size(837, 29);
            this.buttonPanel2.TabIndex = 0;
            this.buttonPanel2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.buttonPanel2_MouseMove);
            // 
            // restoreLogButton
            // 
            this.restoreLogButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.restoreLogButton.Location = new System.Drawing.Point(752, 3);
            this.restoreLogButton.Name = "restoreLogButton";
            this.restoreLogButton.Size = new System.Drawing.Size(75, 23);
            this.restoreLogButton.TabIndex = 4;
            this.restoreLogButton.Text = "Restore Log";
            this.restoreLogButton.UseVisualStyleBackColor = true;
            this.restoreLogButton.Click += new System.EventHandler(this.restoreLogButton_Click);
            // 
            // copyToClipboardButton
            // 
            this.copyToClipboardButton.Location = new System.Drawing.Point(10, 3);
            this.copyToClipboardButton.Name = "copyToClipboardButton";
            this.copyToClipboardButton.Size = new System.Drawing.Size(105, 23);
            this.copyToClipboardButton.TabIndex = 3;
            this.copyToClipboardButton.Text = "Copy to Clipboard";
            this.copyToClipboardButton.UseVisualStyleBackColor = true;
            this.copyToClipboardButton.Click += new System.EventHandler(this.copyToClipboardButton_Click);
            // 
            // exportToExcelButton
            // 
            this.exportToExcelButton.Location = new System.Drawing.Point(290, 3);
            this.exportToExcelButton.Name = "exportToExcelButton";
            this.exportToExcelButton.Size = new System.Drawing.Size(88, 23);
            this.exportToExcelButton.TabIndex = 2;
            this.exportToExcelButton.Text = "Export to Excel";
            this.exportToExcelButton.UseVisualStyleBackColor = true;
            this.exportToExcelButton.Click += new System.EventHandler(this.exportToExcelButton_Click);
            // 
            // saveToXmlButton
            // 
            this.saveToXmlButton.Location = new System.Drawing.Point(205, 3);
            this.saveToXmlButton.Name = "saveToXmlButton";
            this.saveToXmlButton.Size = new System.Drawing.Size(79, 23);
            this.saveToXmlButton.TabIndex = 1;
            this.saveToXmlButton.Text = "Save to XML";
            this.saveToXmlButton.UseVisualStyleBackColor = true;
            this.saveToXmlButton.Click += new System.EventHandler(this.saveToXmlButton_Click);
            // 
            // saveToCsvButton
            // 
            this.saveToCsvButton.Location = new System.Drawing.Point(121, 3);
            this.saveToCsvButton.Name = "saveToCsvButton";
            this.saveToCsvButton.Size = new System.Drawing.Size(78, 23);
            this.saveToCsvButton.TabIndex = 0;
            this.saveToCsvButton.Text = "Save to CSV";
            this.saveToCsvButton.UseVisualStyleBackColor = true;
            this.saveToCsvButton.Click += new System.EventHandler(this.saveToCsvButton_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "Autosave Files (*.autosave)|*.autosave|XML Files (*.xml)|*.xml|All Files (*.*)|*";
            // 
            // updateTimer
            // 
            this.updateTimer.Interval = 1000;
            // 
            // ExperimentLogView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(841, 457);
            this.Controls.Add(this.horizontalSplitContainer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "ExperimentLogView";
            this.ShowInTaskbar = false;
            this.Text = "ExperimentLog View";
            this.horizontalSplitContainer.Panel1.ResumeLayout(false);
            this.horizontalSplitContainer.Panel2.ResumeLayout(false);
            this.horizontalSplitContainer.ResumeLayout(false);
            this.verticalSplitContainer.Panel1.ResumeLayout(false);
            this.verticalSplitContainer.Panel2.ResumeLayout(false);
            this.verticalSplitContainer.ResumeLayout(false);
            this.buttonPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.buttonPanel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
