/*
 * Applies a chosen two-argument operation of Integer to the two inputs and emits the outcome.
 * Setting Operation binds the Func delegate to the public static method of Integer with that name
 * and two Integer parameters. BinOpConverter lists the candidates: op_Addition, op_Subtraction,
 * op_Multiply, op_Division, op_Modulus, BitShift and Power. When inputs and settings are
 * unchanged, Execute re-sends the cached result.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Reflection;
using System.ComponentModel;

using Jaldefen.Fennonia.Core;


namespace Jaldefen.Fennonia.Numerics
{
	/// <summary>
	/// General module for binary operations via reflection.
	/// </summary>
	[PortInfo("Arg1", "First argument")]
	[PortInfo("Arg2", "Second argument")]
	[PortInfo("Result", "Result of the binary operation")]
	class IntegerBinaryOp : Jaldefen.Fennonia.Core.Module
	{
		/// <summary>
		/// A method must take two Integer values and return Integer to bind to this delegate.
		/// </summary>
		delegate Integer func(Integer a, Integer b);
		
		private func Func;
		private string operation;
		private Integer result;
		
		[Description("Binary operator.")]
		[TypeConverter(typeof(BinOpConverter))]
		public string Operation {
			get {
				return operation;
			}
			set {
				operation = value;
				// The exact name and both parameter types must match; otherwise info is null and
				// CreateDelegate throws.
				MethodInfo info = typeof(Integer).GetMethod(operation, new Type[] { typeof(Integer), typeof(Integer) });
				Func = (func)Delegate.CreateDelegate(typeof(func), info);
			}
		}
		
		public IntegerBinaryOp() {
			// Starts as the + operator, so Func is set before the first Execute.
			Operation = "op_Addition";
			
			AddInPort("Arg1", typeof(Integer));
			AddInPort("Arg2", typeof(Integer));
			AddOutPort("Result", typeof(Integer));
		}
		
		public override void Execute() {
			// Nothing changed since the last full run, so the stored result is re-emitted with the
			// true flag.
			if (IsAllDataSame() && IsAllUserSettingsSame()) {
				WriteDebug("Skip execution", "nothing changed");
				ProgressInfo(1.0);
				
				SetOutput("Result", result, true);
			}
			else {
				Integer arg1 = (Integer)GetInput("Arg1");
				Integer arg2 = (Integer)GetInput("Arg2");
				
				// Division or modulus with Arg2 equal to 0 throws DivideByZeroException here.
				result = Func(arg1, arg2);
				
				ProgressInfo(1.0);
				
				SetOutput("Result", result);
			}
		}
		
		public class BinOpConverter : StringConverter {
			public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
				return true;
			}
			
			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
				return true;
			}
			
			/// <summary>
			/// Filters by return type and exact parameter list. The unary op_Increment, the
			/// implicit conversions and the bool-returning Equals are left out, which leaves seven
			/// names.
			/// </summary>
			public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
				List<string> values = new List<string>();
				MethodInfo[] info = typeof(Integer).GetMethods(BindingFlags.Static | BindingFlags.Public);
				
				for (int j=0; j<info.Length; j++) {
					if (info[j].ReturnType != typeof(Integer)) continue;
					
					ParameterInfo[] p = info[j].GetParameters();
					
					if (p.Length != 2) continue;
					if (p[0].ParameterType != typeof(Integer)) continue;
					if (p[1].ParameterType != typeof(Integer)) continue;
					
					values.Add(info[j].Name);
				}
				
				return new TypeConverter.StandardValuesCollection(values);
			}
		}
	}
}
