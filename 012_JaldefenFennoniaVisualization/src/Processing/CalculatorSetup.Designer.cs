using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Processing
{
	partial class CalculatorSetup
	{
		/// <summary>
		/// Designer variable used to keep track of non-visual components.
		/// </summary>
		private IContainer components = null;

		/// <summary>
		/// Disposes resources used by the control.
		/// </summary>
		/// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// This method is required for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			cbxDataType = new System.Windows.Forms.ComboBox();
			labDataType = new System.Windows.Forms.Label();
			labOutputName = new System.Windows.Forms.Label();
			tbxOutputName = new System.Windows.Forms.TextBox();
			chbOutputCoords = new System.Windows.Forms.CheckBox();
			tbxExpression = new System.Windows.Forms.TextBox();
			btHelp = new System.Windows.Forms.Button();
			btClear = new System.Windows.Forms.Button();
			btVmul = new System.Windows.Forms.Button();
			btSmul = new System.Windows.Forms.Button();
			btCeil = new System.Windows.Forms.Button();
			btFloor = new System.Windows.Forms.Button();
			btNorm = new System.Windows.Forms.Button();
			btAbs = new System.Windows.Forms.Button();
			btTanh = new System.Windows.Forms.Button();
			btCosh = new System.Windows.Forms.Button();
			btSinh = new System.Windows.Forms.Button();
			btAtan = new System.Windows.Forms.Button();
			btAcos = new System.Windows.Forms.Button();
			btAsin = new System.Windows.Forms.Button();
			btTan = new System.Windows.Forms.Button();
			btCos = new System.Windows.Forms.Button();
			btSin = new System.Windows.Forms.Button();
			btKvec = new System.Windows.Forms.Button();
			btJvec = new System.Windows.Forms.Button();
			btLpar = new System.Windows.Forms.Button();
			btNum0 = new System.Windows.Forms.Button();
			btNum1 = new System.Windows.Forms.Button();
			btNum4 = new System.Windows.Forms.Button();
			btNum7 = new System.Windows.Forms.Button();
			btRpar = new System.Windows.Forms.Button();
			btPow = new System.Windows.Forms.Button();
			btLog = new System.Windows.Forms.Button();
			btLn = new System.Windows.Forms.Button();
			btExp = new System.Windows.Forms.Button();
			btSqrt = new System.Windows.Forms.Button();
			btAdd = new System.Windows.Forms.Button();
			btIvec = new System.Windows.Forms.Button();
			btComma = new System.Windows.Forms.Button();
			btNum2 = new System.Windows.Forms.Button();
			btNum5 = new System.Windows.Forms.Button();
			btNum8 = new System.Windows.Forms.Button();
			btNum3 = new System.Windows.Forms.Button();
			btNum6 = new System.Windows.Forms.Button();
			btNum9 = new System.Windows.Forms.Button();
			btSub = new System.Windows.Forms.Button();
			btMul = new System.Windows.Forms.Button();
			btDiv = new System.Windows.Forms.Button();
			tbxCellsName = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// cbxDataType
			// 
			this.cbxDataType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxDataType.FormattingEnabled = true;
			this.cbxDataType.Items.AddRange(new object[] {
            "Point Data",
            "Cell Data"});
			this.cbxDataType.Location = new System.Drawing.Point(119, 12);
			this.cbxDataType.MaxDropDownItems = 2;
			this.cbxDataType.Name = "cbxDataType";
			this.cbxDataType.Size = new System.Drawing.Size(155, 21);
			this.cbxDataType.TabIndex = 1;
			this.cbxDataType.SelectedIndexChanged += new System.EventHandler(this.cbxOutputType_SelectedIndexChanged);
			// 
			// labDataType
			// 
			this.labDataType.Location = new System.Drawing.Point(12, 12);
			this.labDataType.Name = "labDataType";
			this.labDataType.Size = new System.Drawing.Size(105, 21);
			this.labDataType.TabIndex = 0;
			this.labDataType.Text = "Work with:";
			this.labDataType.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// labOutputName
			// 
			this.labOutputName.Location = new System.Drawing.Point(12, 39);
			this.labOutputName.Name = "labOutputName";
			this.labOutputName.Size = new System.Drawing.Size(105, 20);
			this.labOutputName.TabIndex = 5;
			this.labOutputName.Text = "Output Attribute:";
			this.labOutputName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tbxOutputName
			// 
			this.tbxOutputName.Location = new System.Drawing.Point(119, 39);
			this.tbxOutputName.Name = "tbxOutputName";
			this.tbxOutputName.Size = new System.Drawing.Size(155, 20);
			this.tbxOutputName.TabIndex = 6;
			this.tbxOutputName.Text = "result";
			// 
			// chbOutputCoords
			// 
			this.chbOutputCoords.AutoSize = true;
			this.chbOutputCoords.Location = new System.Drawing.Point(283, 14);
			this.chbOutputCoords.Name = "chbOutputCoords";
			this.chbOutputCoords.Size = new System.Drawing.Size(112, 17);
			this.chbOutputCoords.TabIndex = 4;
			this.chbOutputCoords.Text = "Coordinate Output";
			this.chbOutputCoords.UseVisualStyleBackColor = true;
			// 
			// tbxExpression
			// 
			this.tbxExpression.Font = new System.Drawing.Font("Lucida Console", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.tbxExpression.Location = new System.Drawing.Point(12, 73);
			this.tbxExpression.Multiline = true;
			this.tbxExpression.Name = "tbxExpression";
			this.tbxExpression.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tbxExpression.Size = new System.Drawing.Size(418, 96);
			this.tbxExpression.TabIndex = 9;
			// 
			// btHelp
			// 
			this.btHelp.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.help;
			this.btHelp.Location = new System.Drawing.Point(380, 49);
			this.btHelp.Margin = new System.Windows.Forms.Padding(1);
			this.btHelp.Name = "btHelp";
			this.btHelp.Size = new System.Drawing.Size(50, 24);
			this.btHelp.TabIndex = 8;
			this.btHelp.UseVisualStyleBackColor = true;
			this.btHelp.Click += new System.EventHandler(this.btHelp_Click);
			// 
			// btClear
			// 
			this.btClear.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.clear;
			this.btClear.Location = new System.Drawing.Point(328, 49);
			this.btClear.Margin = new System.Windows.Forms.Padding(1);
			this.btClear.Name = "btClear";
			this.btClear.Size = new System.Drawing.Size(50, 24);
			this.btClear.TabIndex = 7;
			this.btClear.UseVisualStyleBackColor = true;
			this.btClear.Click += new System.EventHandler(this.btClear_Click);
			// 
			// btVmul
			// 
			this.btVmul.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.vmul;
			this.btVmul.Location = new System.Drawing.Point(12, 269);
			this.btVmul.Margin = new System.Windows.Forms.Padding(1);
			this.btVmul.Name = "btVmul";
			this.btVmul.Size = new System.Drawing.Size(50, 30);
			this.btVmul.TabIndex = 22;
			this.btVmul.UseVisualStyleBackColor = true;
			this.btVmul.Click += new System.EventHandler(this.btVmul_Click);
			// 
			// btSmul
			// 
			this.btSmul.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.smul;
			this.btSmul.Location = new System.Drawing.Point(12, 237);
			this.btSmul.Margin = new System.Windows.Forms.Padding(1);
			this.btSmul.Name = "btSmul";
			this.btSmul.Size = new System.Drawing.Size(50, 30);
			this.btSmul.TabIndex = 18;
			this.btSmul.UseVisualStyleBackColor = true;
			this.btSmul.Click += new System.EventHandler(this.btSmul_Click);
			// 
			// btCeil
			// 
			this.btCeil.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.ceil;
			this.btCeil.Location = new System.Drawing.Point(116, 301);
			this.btCeil.Margin = new System.Windows.Forms.Padding(1);
			this.btCeil.Name = "btCeil";
			this.btCeil.Size = new System.Drawing.Size(50, 30);
			this.btCeil.TabIndex = 28;
			this.btCeil.UseVisualStyleBackColor = true;
			this.btCeil.Click += new System.EventHandler(this.btCeil_Click);
			// 
			// btFloor
			// 
			this.btFloor.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.floor;
			this.btFloor.Location = new System.Drawing.Point(168, 301);
			this.btFloor.Margin = new System.Windows.Forms.Padding(1);
			this.btFloor.Name = "btFloor";
			this.btFloor.Size = new System.Drawing.Size(50, 30);
			this.btFloor.TabIndex = 29;
			this.btFloor.UseVisualStyleBackColor = true;
			this.btFloor.Click += new System.EventHandler(this.btFloor_Click);
			// 
			// btNorm
			// 
			this.btNorm.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.norm;
			this.btNorm.Location = new System.Drawing.Point(12, 301);
			this.btNorm.Margin = new System.Windows.Forms.Padding(1);
			this.btNorm.Name = "btNorm";
			this.btNorm.Size = new System.Drawing.Size(50, 30);
			this.btNorm.TabIndex = 26;
			this.btNorm.UseVisualStyleBackColor = true;
			this.btNorm.Click += new System.EventHandler(this.btNorm_Click);
			// 
			// btAbs
			// 
			this.btAbs.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.abs;
			this.btAbs.Location = new System.Drawing.Point(64, 301);
			this.btAbs.Margin = new System.Windows.Forms.Padding(1);
			this.btAbs.Name = "btAbs";
			this.btAbs.Size = new System.Drawing.Size(50, 30);
			this.btAbs.TabIndex = 27;
			this.btAbs.UseVisualStyleBackColor = true;
			this.btAbs.Click += new System.EventHandler(this.btAbs_Click);
			// 
			// btTanh
			// 
			this.btTanh.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.tanh;
			this.btTanh.Location = new System.Drawing.Point(168, 269);
			this.btTanh.Margin = new System.Windows.Forms.Padding(1);
			this.btTanh.Name = "btTanh";
			this.btTanh.Size = new System.Drawing.Size(50, 30);
			this.btTanh.TabIndex = 25;
			this.btTanh.UseVisualStyleBackColor = true;
			this.btTanh.Click += new System.EventHandler(this.btTanh_Click);
			// 
			// btCosh
			// 
			this.btCosh.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.cosh;
			this.btCosh.Location = new System.Drawing.Point(116, 269);
			this.btCosh.Margin = new System.Windows.Forms.Padding(1);
			this.btCosh.Name = "btCosh";
			this.btCosh.Size = new System.Drawing.Size(50, 30);
			this.btCosh.TabIndex = 24;
			this.btCosh.UseVisualStyleBackColor = true;
			this.btCosh.Click += new System.EventHandler(this.btCosh_Click);
			// 
			// btSinh
			// 
			this.btSinh.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.sinh;
			this.btSinh.Location = new System.Drawing.Point(64, 269);
			this.btSinh.Margin = new System.Windows.Forms.Padding(1);
			this.btSinh.Name = "btSinh";
			this.btSinh.Size = new System.Drawing.Size(50, 30);
			this.btSinh.TabIndex = 23;
			this.btSinh.UseVisualStyleBackColor = true;
			this.btSinh.Click += new System.EventHandler(this.btSinh_Click);
			// 
			// btAtan
			// 
			this.btAtan.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.atan;
			this.btAtan.Location = new System.Drawing.Point(168, 237);
			this.btAtan.Margin = new System.Windows.Forms.Padding(1);
			this.btAtan.Name = "btAtan";
			this.btAtan.Size = new System.Drawing.Size(50, 30);
			this.btAtan.TabIndex = 21;
			this.btAtan.UseVisualStyleBackColor = true;
			this.btAtan.Click += new System.EventHandler(this.btAtan_Click);
			// 
			// btAcos
			// 
			this.btAcos.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.acos;
			this.btAcos.Location = new System.Drawing.Point(116, 237);
			this.btAcos.Margin = new System.Windows.Forms.Padding(1);
			this.btAcos.Name = "btAcos";
			this.btAcos.Size = new System.Drawing.Size(50, 30);
			this.btAcos.TabIndex = 20;
			this.btAcos.UseVisualStyleBackColor = true;
			this.btAcos.Click += new System.EventHandler(this.btAcos_Click);
			// 
			// btAsin
			// 
			this.btAsin.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.asin;
			this.btAsin.Location = new System.Drawing.Point(64, 237);
			this.btAsin.Margin = new System.Windows.Forms.Padding(1);
			this.btAsin.Name = "btAsin";
			this.btAsin.Size = new System.Drawing.Size(50, 30);
			this.btAsin.TabIndex = 19;
			this.btAsin.UseVisualStyleBackColor = true;
			this.btAsin.Click += new System.EventHandler(this.btAsin_Click);
			// 
			// btTan
			// 
			this.btTan.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.tan;
			this.btTan.Location = new System.Drawing.Point(168, 205);
			this.btTan.Margin = new System.Windows.Forms.Padding(1);
			this.btTan.Name = "btTan";
			this.btTan.Size = new System.Drawing.Size(50, 30);
			this.btTan.TabIndex = 17;
			this.btTan.UseVisualStyleBackColor = true;
			this.btTan.Click += new System.EventHandler(this.btTan_Click);
			// 
			// btCos
			// 
			this.btCos.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.cos;
			this.btCos.Location = new System.Drawing.Point(116, 205);
			this.btCos.Margin = new System.Windows.Forms.Padding(1);
			this.btCos.Name = "btCos";
			this.btCos.Size = new System.Drawing.Size(50, 30);
			this.btCos.TabIndex = 16;
			this.btCos.UseVisualStyleBackColor = true;
			this.btCos.Click += new System.EventHandler(this.btCos_Click);
			// 
			// btSin
			// 
			this.btSin.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.sin;
			this.btSin.Location = new System.Drawing.Point(64, 205);
			this.btSin.Margin = new System.Windows.Forms.Padding(1);
			this.btSin.Name = "btSin";
			this.btSin.Size = new System.Drawing.Size(50, 30);
			this.btSin.TabIndex = 15;
			this.btSin.UseVisualStyleBackColor = true;
			this.btSin.Click += new System.EventHandler(this.btSin_Click);
			// 
			// btKvec
			// 
			this.btKvec.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.kvec;
			this.btKvec.Location = new System.Drawing.Point(328, 173);
			this.btKvec.Margin = new System.Windows.Forms.Padding(1);
			this.btKvec.Name = "btKvec";
			this.btKvec.Size = new System.Drawing.Size(50, 30);
			this.btKvec.TabIndex = 32;
			this.btKvec.UseVisualStyleBackColor = true;
			this.btKvec.Click += new System.EventHandler(this.btKvec_Click);
			// 
			// btJvec
			// 
			this.btJvec.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.jvec;
			this.btJvec.Location = new System.Drawing.Point(276, 173);
			this.btJvec.Margin = new System.Windows.Forms.Padding(1);
			this.btJvec.Name = "btJvec";
			this.btJvec.Size = new System.Drawing.Size(50, 30);
			this.btJvec.TabIndex = 31;
			this.btJvec.UseVisualStyleBackColor = true;
			this.btJvec.Click += new System.EventHandler(this.btJvec_Click);
			// 
			// btLpar
			// 
			this.btLpar.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.lpar;
			this.btLpar.Location = new System.Drawing.Point(328, 301);
			this.btLpar.Margin = new System.Windows.Forms.Padding(1);
			this.btLpar.Name = "btLpar";
			this.btLpar.Size = new System.Drawing.Size(50, 30);
			this.btLpar.TabIndex = 48;
			this.btLpar.UseVisualStyleBackColor = true;
			this.btLpar.Click += new System.EventHandler(this.btLpar_Click);
			// 
			// btNum0
			// 
			this.btNum0.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources._0;
			this.btNum0.Location = new System.Drawing.Point(224, 301);
			this.btNum0.Margin = new System.Windows.Forms.Padding(1);
			this.btNum0.Name = "btNum0";
			this.btNum0.Size = new System.Drawing.Size(50, 30);
			this.btNum0.TabIndex = 46;
			this.btNum0.UseVisualStyleBackColor = true;
			this.btNum0.Click += new System.EventHandler(this.btNum0_Click);
			// 
			// btNum1
			// 
			this.btNum1.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources._1;
			this.btNum1.Location = new System.Drawing.Point(224, 269);
			this.btNum1.Margin = new System.Windows.Forms.Padding(1);
			this.btNum1.Name = "btNum1";
			this.btNum1.Size = new System.Drawing.Size(50, 30);
			this.btNum1.TabIndex = 42;
			this.btNum1.UseVisualStyleBackColor = true;
			this.btNum1.Click += new System.EventHandler(this.btNum1_Click);
			// 
			// btNum4
			// 
			this.btNum4.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources._4;
			this.btNum4.Location = new System.Drawing.Point(224, 237);
			this.btNum4.Margin = new System.Windows.Forms.Padding(1);
			this.btNum4.Name = "btNum4";
			this.btNum4.Size = new System.Drawing.Size(50, 30);
			this.btNum4.TabIndex = 38;
			this.btNum4.UseVisualStyleBackColor = true;
			this.btNum4.Click += new System.EventHandler(this.btNum4_Click);
			// 
			// btNum7
			// 
			this.btNum7.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources._7;
			this.btNum7.Location = new System.Drawing.Point(224, 205);
			this.btNum7.Margin = new System.Windows.Forms.Padding(1);
			this.btNum7.Name = "btNum7";
			this.btNum7.Size = new System.Drawing.Size(50, 30);
			this.btNum7.TabIndex = 34;
			this.btNum7.UseVisualStyleBackColor = true;
			this.btNum7.Click += new System.EventHandler(this.btNum7_Click);
			// 
			// btRpar
			// 
			this.btRpar.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.rpar;
			this.btRpar.Location = new System.Drawing.Point(380, 301);
			this.btRpar.Margin = new System.Windows.Forms.Padding(1);
			this.btRpar.Name = "btRpar";
			this.btRpar.Size = new System.Drawing.Size(50, 30);
			this.btRpar.TabIndex = 49;
			this.btRpar.UseVisualStyleBackColor = true;
			this.btRpar.Click += new System.EventHandler(this.btRpar_Click);
			// 
			// btPow
			// 
			this.btPow.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.pow;
			this.btPow.Location = new System.Drawing.Point(12, 173);
			this.btPow.Margin = new System.Windows.Forms.Padding(1);
			this.btPow.Name = "btPow";
			this.btPow.Size = new System.Drawing.Size(50, 30);
			this.btPow.TabIndex = 10;
			this.btPow.UseVisualStyleBackColor = true;
			this.btPow.Click += new System.EventHandler(this.btPow_Click);
			// 
			// btLog
			// 
			this.btLog.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.log;
			this.btLog.Location = new System.Drawing.Point(64, 173);
			this.btLog.Margin = new System.Windows.Forms.Padding(1);
			this.btLog.Name = "btLog";
			this.btLog.Size = new System.Drawing.Size(50, 30);
			this.btLog.TabIndex = 11;
			this.btLog.UseVisualStyleBackColor = true;
			this.btLog.Click += new System.EventHandler(this.btLog_Click);
			// 
			// btLn
			// 
			this.btLn.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.ln;
			this.btLn.Location = new System.Drawing.Point(168, 173);
			this.btLn.Margin = new System.Windows.Forms.Padding(1);
			this.btLn.Name = "btLn";
			this.btLn.Size = new System.Drawing.Size(50, 30);
			this.btLn.TabIndex = 13;
			this.btLn.UseVisualStyleBackColor = true;
			this.btLn.Click += new System.EventHandler(this.btLn_Click);
			// 
			// btExp
			// 
			this.btExp.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.exp;
			this.btExp.Location = new System.Drawing.Point(116, 173);
			this.btExp.Margin = new System.Windows.Forms.Padding(1);
			this.btExp.Name = "btExp";
			this.btExp.Size = new System.Drawing.Size(50, 30);
			this.btExp.TabIndex = 12;
			this.btExp.UseVisualStyleBackColor = true;
			this.btExp.Click += new System.EventHandler(this.btExp_Click);
			// 
			// btSqrt
			// 
			this.btSqrt.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.sqrt;
			this.btSqrt.Location = new System.Drawing.Point(12, 205);
			this.btSqrt.Margin = new System.Windows.Forms.Padding(1);
			this.btSqrt.Name = "btSqrt";
			this.btSqrt.Size = new System.Drawing.Size(50, 30);
			this.btSqrt.TabIndex = 14;
			this.btSqrt.UseVisualStyleBackColor = true;
			this.btSqrt.Click += new System.EventHandler(this.btSqrt_Click);
			// 
			// btAdd
			// 
			this.btAdd.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.plus;
			this.btAdd.Location = new System.Drawing.Point(380, 269);
			this.btAdd.Margin = new System.Windows.Forms.Padding(1);
			this.btAdd.Name = "btAdd";
			this.btAdd.Size = new System.Drawing.Size(50, 30);
			this.btAdd.TabIndex = 45;
			this.btAdd.UseVisualStyleBackColor = true;
			this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
			// 
			// btIvec
			// 
			this.btIvec.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.ivec;
			this.btIvec.Location = new System.Drawing.Point(224, 173);
			this.btIvec.Margin = new System.Windows.Forms.Padding(1);
			this.btIvec.Name = "btIvec";
			this.btIvec.Size = new System.Drawing.Size(50, 30);
			this.btIvec.TabIndex = 30;
			this.btIvec.UseVisualStyleBackColor = true;
			this.btIvec.Click += new System.EventHandler(this.btIvec_Click);
			// 
			// btComma
			// 
			this.btComma.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.comma;
			this.btComma.Location = new System.Drawing.Point(276, 301);
			this.btComma.Margin = new System.Windows.Forms.Padding(1);
			this.btComma.Name = "btComma";
			this.btComma.Size = new System.Drawing.Size(50, 30);
			this.btComma.TabIndex = 47;
			this.btComma.UseVisualStyleBackColor = true;
			this.btComma.Click += new System.EventHandler(this.btComma_Click);
			// 
			// btNum2
			// 
			this.btNum2.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources._2;
			this.btNum2.Location = new System.Drawing.Point(276, 269);
			this.btNum2.Margin = new System.Windows.Forms.Padding(1);
			this.btNum2.Name = "btNum2";
			this.btNum2.Size = new System.Drawing.Size(50, 30);
			this.btNum2.TabIndex = 43;
			this.btNum2.UseVisualStyleBackColor = true;
			this.btNum2.Click += new System.EventHandler(this.btNum2_Click);
			// 
			// btNum5
			// 
			this.btNum5.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources._5;
			this.btNum5.Location = new System.Drawing.Point(276, 237);
			this.btNum5.Margin = new System.Windows.Forms.Padding(1);
			this.btNum5.Name = "btNum5";
			this.btNum5.Size = new System.Drawing.Size(50, 30);
			this.btNum5.TabIndex = 39;
			this.btNum5.UseVisualStyleBackColor = true;
			this.btNum5.Click += new System.EventHandler(this.btNum5_Click);
			// 
			// btNum8
			// 
			this.btNum8.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources._8;
			this.btNum8.Location = new System.Drawing.Point(276, 205);
			this.btNum8.Margin = new System.Windows.Forms.Padding(1);
			this.btNum8.Name = "btNum8";
			this.btNum8.Size = new System.Drawing.Size(50, 30);
			this.btNum8.TabIndex = 35;
			this.btNum8.UseVisualStyleBackColor = true;
			this.btNum8.Click += new System.EventHandler(this.btNum8_Click);
			// 
			// btNum3
			// 
			this.btNum3.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources._3;
			this.btNum3.Location = new System.Drawing.Point(328, 269);
			this.btNum3.Margin = new System.Windows.Forms.Padding(1);
			this.btNum3.Name = "btNum3";
			this.btNum3.Size = new System.Drawing.Size(50, 30);
			this.btNum3.TabIndex = 44;
			this.btNum3.UseVisualStyleBackColor = true;
			this.btNum3.Click += new System.EventHandler(this.btNum3_Click);
			// 
			// btNum6
			// 
			this.btNum6.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources._6;
			this.btNum6.Location = new System.Drawing.Point(328, 237);
			this.btNum6.Margin = new System.Windows.Forms.Padding(1);
			this.btNum6.Name = "btNum6";
			this.btNum6.Size = new System.Drawing.Size(50, 30);
			this.btNum6.TabIndex = 40;
			this.btNum6.UseVisualStyleBackColor = true;
			this.btNum6.Click += new System.EventHandler(this.btNum6_Click);
			// 
			// btNum9
			// 
			this.btNum9.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources._9;
			this.btNum9.Location = new System.Drawing.Point(328, 205);
			this.btNum9.Margin = new System.Windows.Forms.Padding(1);
			this.btNum9.Name = "btNum9";
			this.btNum9.Size = new System.Drawing.Size(50, 30);
			this.btNum9.TabIndex = 36;
			this.btNum9.UseVisualStyleBackColor = true;
			this.btNum9.Click += new System.EventHandler(this.btNum9_Click);
			// 
			// btSub
			// 
			this.btSub.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.minus;
			this.btSub.Location = new System.Drawing.Point(380, 237);
			this.btSub.Margin = new System.Windows.Forms.Padding(1);
			this.btSub.Name = "btSub";
			this.btSub.Size = new System.Drawing.Size(50, 30);
			this.btSub.TabIndex = 41;
			this.btSub.UseVisualStyleBackColor = true;
			this.btSub.Click += new System.EventHandler(this.btSub_Click);
			// 
			// btMul
			// 
			this.btMul.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.times;
			this.btMul.Location = new System.Drawing.Point(380, 205);
			this.btMul.Margin = new System.Windows.Forms.Padding(1);
			this.btMul.Name = "btMul";
			this.btMul.Size = new System.Drawing.Size(50, 30);
			this.btMul.TabIndex = 37;
			this.btMul.UseVisualStyleBackColor = true;
			this.btMul.Click += new System.EventHandler(this.btMul_Click);
			// 
			// btDiv
			// 
			this.btDiv.Image = global::Jaldefen.Fennonia.Visualization.Properties.Resources.slash;
			this.btDiv.Location = new System.Drawing.Point(380, 173);
			this.btDiv.Margin = new System.Windows.Forms.Padding(1);
			this.btDiv.Name = "btDiv";
			this.btDiv.Size = new System.Drawing.Size(50, 30);
			this.btDiv.TabIndex = 33;
			this.btDiv.UseVisualStyleBackColor = true;
			this.btDiv.Click += new System.EventHandler(this.btDiv_Click);
			// 
			// tbxCellsName
			// 
			this.tbxCellsName.Location = new System.Drawing.Point(278, 13);
			this.tbxCellsName.Name = "tbxCellsName";
			this.tbxCellsName.Size = new System.Drawing.Size(152, 20);
			this.tbxCellsName.TabIndex = 3;
			this.tbxCellsName.Text = "name";
			this.tbxCellsName.Visible = false;
			// 
			// CalculatorSetup
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.Controls.Add(this.labDataType);
			this.Controls.Add(this.cbxDataType);
			this.Controls.Add(this.tbxCellsName);
			this.Controls.Add(this.chbOutputCoords);
			this.Controls.Add(this.labOutputName);
			this.Controls.Add(this.tbxOutputName);
			this.Controls.Add(this.btClear);
			this.Controls.Add(this.btHelp);
			this.Controls.Add(this.tbxExpression);
			this.Controls.Add(this.btPow);
			this.Controls.Add(this.btLog);
			this.Controls.Add(this.btExp);
			this.Controls.Add(this.btLn);
			this.Controls.Add(this.btSqrt);
			this.Controls.Add(this.btSin);
			this.Controls.Add(this.btCos);
			this.Controls.Add(this.btTan);
			this.Controls.Add(this.btSmul);
			this.Controls.Add(this.btAsin);
			this.Controls.Add(this.btAcos);
			this.Controls.Add(this.btAtan);
			this.Controls.Add(this.btVmul);
			this.Controls.Add(this.btSinh);
			this.Controls.Add(this.btCosh);
			this.Controls.Add(this.btTanh);
			this.Controls.Add(this.btNorm);
			this.Controls.Add(this.btAbs);
			this.Controls.Add(this.btCeil);
			this.Controls.Add(this.btFloor);
			this.Controls.Add(this.btIvec);
			this.Controls.Add(this.btJvec);
			this.Controls.Add(this.btKvec);
			this.Controls.Add(this.btDiv);
			this.Controls.Add(this.btNum7);
			this.Controls.Add(this.btNum8);
			this.Controls.Add(this.btNum9);
			this.Controls.Add(this.btMul);
			this.Controls.Add(this.btNum4);
			this.Controls.Add(this.btNum5);
			this.Controls.Add(this.btNum6);
			this.Controls.Add(this.btSub);
			this.Controls.Add(this.btNum1);
			this.Controls.Add(this.btNum2);
			this.Controls.Add(this.btNum3);
			this.Controls.Add(this.btAdd);
			this.Controls.Add(this.btNum0);
			this.Controls.Add(this.btComma);
			this.Controls.Add(this.btLpar);
			this.Controls.Add(this.btRpar);
			this.Name = "CalculatorSetup";
			this.Size = new System.Drawing.Size(442, 343);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private ComboBox cbxDataType;
		private Label labDataType;
		private Label labOutputName;
		private TextBox tbxOutputName;
		private CheckBox chbOutputCoords;
		private TextBox tbxExpression;
		private Button btDiv;
		private Button btMul;
		private Button btSub;
		private Button btNum9;
		private Button btNum6;
		private Button btNum3;
		private Button btNum8;
		private Button btNum5;
		private Button btNum2;
		private Button btComma;
		private Button btIvec;
		private Button btAdd;
		private Button btSqrt;
		private Button btPow;
		private Button btRpar;
		private Button btNum7;
		private Button btNum4;
		private Button btNum1;
		private Button btNum0;
		private Button btLpar;
		private Button btJvec;
		private Button btKvec;
		private Button btSin;
		private Button btCos;
		private Button btTan;
		private Button btAsin;
		private Button btAcos;
		private Button btAtan;
		private Button btExp;
		private Button btLn;
		private Button btLog;
		private Button btSinh;
		private Button btCosh;
		private Button btTanh;
		private Button btAbs;
		private Button btNorm;
		private Button btSmul;
		private Button btFloor;
		private Button btCeil;
		private Button btVmul;
		private Button btClear;
		private Button btHelp;
		private TextBox tbxCellsName;
	}
}
