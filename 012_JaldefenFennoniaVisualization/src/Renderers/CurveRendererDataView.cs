/*
 * Opens a read-only grid that lists every point of a curve renderer's data as index, x and y, and
 * ties it to the renderer panel so the selected row is highlighted in the drawing. The constructor
 * turns on the panel's highlighting, fills a one-table DataSet that the grid is bound to, and then
 * listens for cell changes. Disposing the form turns highlighting off again. Escape closes the
 * window whether the form or the grid has the key.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.ComponentModel;

namespace Jaldefen.Fennonia.Visualization.Renderers {
    public class CurveRendererDataView: Form {
        private System.ComponentModel.Container components;
        private System.Data.DataSet dataSet1;
        private System.Data.DataTable dataTable1;
        private System.Data.DataColumn dataColumn1;
        private System.Data.DataColumn dataColumn2;
        private System.Data.DataColumn dataColumn3;
        private System.Windows.Forms.DataGrid dataGrid1;
        private System.Windows.Forms.DataGridTableStyle dataGridTableStyle1;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn1;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn2;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn3;

        private CurveRendererPanel panel;

        public CurveRendererDataView(CurveRendererPanel rendererPanel) {
            panel = rendererPanel;
            // Highlighting starts at point 0, and the panel repaints before the grid is even
            // built.
            panel.highlightProgress = true;
            panel.highlightedPointIndex = 0;
            panel.Refresh();

            InitializeComponent();
            // Each element of renderer.data is cast to Point2D, so an element of another type
            // throws InvalidCastException here; row i stores i in column 0.
            for (int i = 0; i < rendererPanel.renderer.data.Count; i++) {
                Point2D p = (Point2D)rendererPanel.renderer.data[i];
                DataRow row = dataTable1.NewRow();
                row[0] = i;
                row[1] = p.X;
                row[2] = p.Y;
                dataTable1.Rows.Add(row);
            }
            // The handler is attached only after the table has been filled.
            dataGrid1.CurrentCellChanged += new System.EventHandler(DataGridCurrentCellChanged);
        }

        protected override void Dispose( bool disposing ) {
            if( disposing ) {
                // The panel's highlight mode is reset only on explicit disposal, not when a
                // finalizer runs.
                panel.highlightProgress = false;
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent() {
            this.dataSet1 = new System.Data.DataSet();
            this.dataTable1 = new System.Data.DataTable();
            this.dataColumn1 = new System.Data.DataColumn();
            this.dataColumn2 = new System.Data.DataColumn();
            this.dataColumn3 = new System.Data.DataColumn();
            this.dataGrid1 = new System.Windows.Forms.DataGrid();
            this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
            this.dataGridTextBoxColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridTextBoxColumn2 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridTextBoxColumn3 = new System.Windows.Forms.DataGridTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dataSet1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTable1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataSet1
            // 
            this.dataSet1.DataSetName = "NewDataSet";
            this.dataSet1.Locale = new System.Globalization.CultureInfo("cs-CZ");
            this.dataSet1.Tables.AddRange(new System.Data.DataTable[] {
                                                                          this.dataTable1});
            // 
            // dataTable1
            // 
            this.dataTable1.Columns.AddRange(new System.Data.DataColumn[] {
                                                                              this.dataColumn1,
                                                                              this.dataColumn2,
                                                                              this.dataColumn3});
            this.dataTable1.TableName = "Table1";
            // 
            // dataColumn1
            // 
            this.dataColumn1.Caption = "Point id";
            this.dataColumn1.ColumnName = "Point id";
            this.dataColumn1.DataType = typeof(int);
            // 
            // dataColumn2
            // 
            this.dataColumn2.Caption = "X";
            this.dataColumn2.ColumnName = "X";
            this.dataColumn2.DataType = typeof(double);
            // 
            // dataColumn3
            // 
            this.dataColumn3.Caption = "Y";
            this.dataColumn3.ColumnName = "Y";
            this.dataColumn3.DataType = typeof(double);
            // 
            // dataGrid1
            // 
            this.dataGrid1.AllowNavigation = false;
            this.dataGrid1.CaptionVisible = false;
            this.dataGrid1.DataMember = "Table1";
            this.dataGrid1.DataSource = this.dataSet1;
            this.dataGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGrid1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGrid1.Location = new System.Drawing.Point(5, 5);
            this.dataGrid1.Name = "dataGrid1";
            this.dataGrid1.ReadOnly = true;
            this.dataGrid1.RowHeadersVisible = false;
            this.dataGrid1.Size = new System.Drawing.Size(198, 212);
            this.dataGrid1.TabIndex = 0;
            this.dataGrid1.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
                                                                                                 this.dataGridTableStyle1});
            this.dataGrid1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGrid1_KeyDown);
            // 
            // dataGridTableStyle1
            // 
            this.dataGridTableStyle1.DataGrid = this.dataGrid1;
            this.dataGridTableStyle1.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
                                                                                                                   this.dataGridTextBoxColumn1,
                                                                                                                   this.dataGridTextBoxColumn2,
                                                                                                                   this.dataGridTextBoxColumn3});
            this.dataGridTableStyle1.HeaderFont = new System.Drawing.Font(
                                                      "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular,
                                                      System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
            this.dataGridTableStyle1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGridTableStyle1.MappingName = "Table1";
            this.dataGridTableStyle1.ReadOnly = true;
            this.dataGridTableStyle1.RowHeadersVisible = false;
            // 
            // dataGridTextBoxColumn1
            // 
            this.dataGridTextBoxColumn1.Format = "";
            this.dataGridTextBoxColumn1.FormatInfo = null;
            this.dataGridTextBoxColumn1.HeaderText = "index";
            this.dataGridTextBoxColumn1.MappingName = "Point id";
            this.dataGridTextBoxColumn1.Width = 50;
            // 
            // dataGridTextBoxColumn2
            // 
            this.dataGridTextBoxColumn2.Format = "";
            this.dataGridTextBoxColumn2.FormatInfo = null;
            this.dataGridTextBoxColumn2.HeaderText = "x";
            this.dataGridTextBoxColumn2.MappingName = "X";
            this.dataGridTextBoxColumn2.Width = 72;
            // 
            // dataGridTextBoxColumn3
            // 
            this.dataGridTextBoxColumn3.Format = "";
            this.dataGridTextBoxColumn3.FormatInfo = null;
            this.dataGridTextBoxColumn3.HeaderText = "y";
            this.dataGridTextBoxColumn3.MappingName = "Y";
            this.dataGridTextBoxColumn3.Width = 72;
            // 
            // CurveRendererDataView
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(208, 222);
            this.Controls.Add(this.dataGrid1);
            this.DockPadding.All = 5;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.KeyPreview = true;
            this.Name = "CurveRendererDataView";
            this.Text = "CurveRendererDataView";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CurveRendererDataView_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.dataSet1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTable1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
            this.ResumeLayout(false);

        }

        private void KbdEscape(System.Windows.Forms.KeyEventArgs e) {
            // Both key handlers share this check; KeyPreview on the form also sends grid keys to
            // the form's own handler.
            if (e.KeyData == Keys.Escape) {
                Close();
            }
        }

        private void CurveRendererDataView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            KbdEscape(e);
        }

        private void dataGrid1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            KbdEscape(e);
        }

        private void DataGridCurrentCellChanged(object sender, System.EventArgs e) {
            if (panel.renderer.allowHighlighting) {
                // Takes the stored point index from column 0 of the current row instead of using
                // the row number, then pushes it to the panel; nothing happens while the renderer
                // disallows highlighting.
                int row = (int)dataGrid1[dataGrid1.CurrentCell.RowNumber, 0];
                panel.highlightedPointIndex = row;
                panel.Refresh();
            }
        }
    }
}
