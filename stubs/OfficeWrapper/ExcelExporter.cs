// Stand-in for Jaldefen.Fennonia.OfficeWrapper.ExcelExporter, which filled an Excel workbook from a
// grid through Office interop; Excel can't be had here. Part of the OfficeWrapper stand-in. It writes the
// grid (header row, then the rows as shown) as a tab-separated file that a spreadsheet opens.
using System.IO;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.OfficeWrapper
{
	public static class ExcelExporter
	{
		/// <summary>
		/// Asks for a file and writes the grid there.
		/// </summary>
		public static void Export(DataGridView grid)
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = "Spreadsheet (tab separated) (*.xls)|*.xls|All files|*.*";
			dialog.DefaultExt = "xls";
			if (dialog.ShowDialog() != DialogResult.OK) return;
			Export(grid, dialog.FileName);
		}

		/// <summary>
		/// Writes the grid to the file.
		/// </summary>
		public static void Export(DataGridView grid, string fileName)
		{
			using (StreamWriter sw = new StreamWriter(fileName))
				for (int r = -1; r < grid.RowCount; r++)
					for (int c = 0; c < grid.ColumnCount; c++)
					{
						sw.Write(r == -1 ? grid.Columns[c].HeaderText : grid.Rows[r].Cells[c].FormattedValue);
						sw.Write(c == grid.ColumnCount - 1 ? "\r\n" : "\t");
					}
		}
	}
}
