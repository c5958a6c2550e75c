/*
 * Holds the committed settings of an expression-calculator module and mirrors them into the
 * panel's controls. The constructor and SetConfig write the fields, then UpdateConfig copies them
 * into the controls. OnOkClick compares the controls with the fields to set Changed and then
 * commits the control values. OnStornoClick throws away edits by copying the fields back into the
 * controls. The buttons insert function calls or single tokens into the expression box at the
 * caret.
 */
using System;
using System.Windows.Forms;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization.Properties;

namespace Jaldefen.Fennonia.Visualization.Processing
{
	public partial class CalculatorSetup : ModuleSetup
	{
		#region Instance Fields

		/// <summary>
		/// UpdateConfig always sets this to true, so constructing the panel or calling SetConfig
		/// marks it changed. OnOkClick replaces it with a real comparison, and callers can reset it
		/// through the Changed setter.
		/// </summary>
		private bool changed = false;
		/// <summary>
		/// Combo index: 0 selects point data and 1 selects cell data. CellData reports true only
		/// for 1.
		/// </summary>
		private int outputType;
		private string expression = "";
		private string cellsName = "name";
		private string outputName = "result";
		private bool outputCoords;
		/// <summary>
		/// When false, the coordinate checkbox and the cells-name box stay hidden whatever data
		/// type is chosen.
		/// </summary>
		private bool specialFields;
		private string helpStr;

		#endregion

		#region Constructors

		public CalculatorSetup( bool showSpecialFields, string helpString)
		{
			InitializeComponent();

			specialFields = showSpecialFields;
			helpStr = helpString;

			// This runs after InitializeComponent because it writes to the controls created there.
			UpdateConfig();
		}

		#endregion

		#region Public Methods

		public void SetConfig( string expression, bool cellData, string cellsName, string outputName, bool coordinateOutput)
		{
			this.expression = expression;
			this.outputType = cellData ? 1 : 0;
			this.cellsName = cellsName;
			this.outputName = outputName;
			this.outputCoords = coordinateOutput;

			UpdateConfig();
		}

		#endregion

		#region Properties

		public bool Changed
		{
			get
			{
				return changed;
			}
			set
			{
				changed = value;
			}
		}

		public string Expression
		{
			get
			{
				return expression;
			}
		}

		public bool CellData
		{
			get
			{
				return outputType == 1;
			}
		}

		public string OutputName
		{
			get
			{
				return outputName;
			}
		}

		public string CellsName
		{
			get
			{
				return cellsName;
			}
		}

		public bool CoordinateOutput
		{
			get
			{
				return outputCoords;
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Setting SelectedIndex can raise SelectedIndexChanged, and that handler toggles the
		/// special fields. Hiding them first is harmless, because the handler returns at once when
		/// specialFields is false.
		/// </summary>
		private void UpdateConfig()
		{
			if (!specialFields)
			{
				chbOutputCoords.Visible = false;
				tbxCellsName.Visible = false;
			}

			tbxExpression.Text = expression;
			cbxDataType.SelectedIndex = outputType;
			tbxCellsName.Text = cellsName;
			tbxOutputName.Text = outputName;
			chbOutputCoords.Checked = outputCoords;

			// This is set even if the values equal what the controls already showed, so a Storno
			// click also leaves Changed true.
			changed = true;
		}

		public override bool OnOkClick()
		{
			// The comparison must run before the fields are overwritten below. Otherwise every
			// field would match its control and Changed would always be false.
			changed = (expression != tbxExpression.Text) ||
				(outputType != cbxDataType.SelectedIndex) ||
				(cellsName != tbxCellsName.Text) ||
				(outputName != tbxOutputName.Text) ||
				(outputCoords != chbOutputCoords.Checked);

			expression = tbxExpression.Text;
			outputType = cbxDataType.SelectedIndex;
			cellsName = tbxCellsName.Text;
			outputName = tbxOutputName.Text;
			outputCoords = chbOutputCoords.Checked;

			return base.OnOkClick();
		}

		public override bool OnStornoClick()
		{
			// Discards unsaved edits by copying the last committed values back into the controls.
			UpdateConfig();

			return base.OnStornoClick();
		}

		private void ShowHelp()
		{
			MessageBox.Show( this, helpStr, "Calculator Help", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		private void InsertFunction(string func)
		{
            // Paste replaces the selection, so the selected text becomes the argument. With "x+1"
            // selected, the sin button yields "sin(x+1)"; with nothing selected it yields "sin()".
            tbxExpression.Paste(func + "(" + tbxExpression.SelectedText + ")");
			tbxExpression.Focus();
		}

		private void InsertFunction2(string func)
		{
            // Two-argument form: the selection becomes the first argument and "; " leaves room for
            // the second. For example, "a" selected with the pow button gives "pow(a; )".
            tbxExpression.Paste(func + "(" + tbxExpression.SelectedText + "; )");
			tbxExpression.Focus();
		}

		/// <summary>
		/// Unlike InsertFunction, this inserts at the selection start without replacing the
		/// selected text. The same selection length is then restored, shifted right past the
		/// insert. Example: with "ab" selected at 2, length 2, inserting "*" yields a selection at
		/// 3, length 2, still covering "ab".
		/// </summary>
		private void InsertText(string text)
		{
			int start = tbxExpression.SelectionStart;
			int len = tbxExpression.SelectionLength;

			tbxExpression.SelectionLength = 0;
			tbxExpression.Paste(text);
			tbxExpression.SelectionStart = start + text.Length;
			tbxExpression.SelectionLength = len;
			tbxExpression.Focus();
		}

		#endregion

		#region Event Handlers

		private void btPow_Click(object sender, EventArgs e)
		{
			InsertFunction2("pow");
		}

		private void btLog_Click(object sender, EventArgs e)
		{
			InsertFunction2("log");
		}

		private void btExp_Click(object sender, EventArgs e)
		{
			InsertFunction("exp");
		}

		private void btLn_Click(object sender, EventArgs e)
		{
			InsertFunction("ln");
		}

		private void btSqrt_Click(object sender, EventArgs e)
		{
			InsertFunction("sqrt");
		}

		private void btSin_Click(object sender, EventArgs e)
		{
			InsertFunction("sin");
		}

		private void btCos_Click(object sender, EventArgs e)
		{
			InsertFunction("cos");
		}

		private void btTan_Click(object sender, EventArgs e)
		{
			InsertFunction("tan");
		}

		private void btAsin_Click(object sender, EventArgs e)
		{
			InsertFunction("asin");
		}

		private void btAcos_Click(object sender, EventArgs e)
		{
			InsertFunction("acos");
		}

		private void btAtan_Click(object sender, EventArgs e)
		{
			InsertFunction("atan");
		}

		private void btSinh_Click(object sender, EventArgs e)
		{
			InsertFunction("sinh");
		}

		private void btCosh_Click(object sender, EventArgs e)
		{
			InsertFunction("cosh");
		}

		private void btTanh_Click(object sender, EventArgs e)
		{
			InsertFunction("tanh");
		}

		private void btSmul_Click(object sender, EventArgs e)
		{
			InsertFunction2("smul");
		}

		private void btVmul_Click(object sender, EventArgs e)
		{
			InsertFunction2("vmul");
		}

		private void btNorm_Click(object sender, EventArgs e)
		{
			InsertFunction("norm");
		}

		private void btAbs_Click(object sender, EventArgs e)
		{
			InsertFunction("abs");
		}

		private void btCeil_Click(object sender, EventArgs e)
		{
			InsertFunction("ceil");
		}

		private void btFloor_Click(object sender, EventArgs e)
		{
			InsertFunction("floor");
		}

		private void btIvec_Click(object sender, EventArgs e)
		{
			InsertText("ivec");
		}

		private void btJvec_Click(object sender, EventArgs e)
		{
			InsertText("jvec");
		}

		private void btKvec_Click(object sender, EventArgs e)
		{
			InsertText("kvec");
		}

		private void btDiv_Click(object sender, EventArgs e)
		{
			InsertText("/");
		}

		private void btMul_Click(object sender, EventArgs e)
		{
			InsertText("*");
		}

		private void btSub_Click(object sender, EventArgs e)
		{
			InsertText("-");
		}

		private void btAdd_Click(object sender, EventArgs e)
		{
			InsertText("+");
		}

		private void btLpar_Click(object sender, EventArgs e)
		{
			InsertText("(");
		}

		private void btRpar_Click(object sender, EventArgs e)
		{
			InsertText(")");
		}

		private void btNum0_Click(object sender, EventArgs e)
		{
			InsertText("0");
		}

		private void btNum1_Click(object sender, EventArgs e)
		{
			InsertText("1");
		}

		private void btNum2_Click(object sender, EventArgs e)
		{
			InsertText("2");
		}

		private void btNum3_Click(object sender, EventArgs e)
		{
			InsertText("3");
		}

		private void btNum4_Click(object sender, EventArgs e)
		{
			InsertText("4");
		}

		private void btNum5_Click(object sender, EventArgs e)
		{
			InsertText("5");
		}

		private void btNum6_Click(object sender, EventArgs e)
		{
			InsertText("6");
		}

		private void btNum7_Click(object sender, EventArgs e)
		{
			InsertText("7");
		}

		private void btNum8_Click(object sender, EventArgs e)
		{
			InsertText("8");
		}

		private void btNum9_Click(object sender, EventArgs e)
		{
			InsertText("9");
		}

		private void btComma_Click(object sender, EventArgs e)
		{
			InsertText(",");
		}
		/// <summary>
		/// The cells-name box and the coordinate checkbox share the same area of the panel, so
		/// exactly one of them is shown. Cell data shows the name box and point data shows the
		/// checkbox.
		/// </summary>
		private void cbxOutputType_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!specialFields)
				return;

			if (cbxDataType.SelectedIndex == 1)
			{
				chbOutputCoords.Visible = false;
				tbxCellsName.Visible = true;
			}
			else
			{
				tbxCellsName.Visible = false;
				chbOutputCoords.Visible = true;
			}
		}

		private void btClear_Click(object sender, EventArgs e)
		{
			// Only the text box is cleared; the committed expression stays unchanged until OK is
			// clicked.
			tbxExpression.Clear();
		}

		private void btHelp_Click(object sender, EventArgs e)
		{
			ShowHelp();
		}

		#endregion
	}
}
