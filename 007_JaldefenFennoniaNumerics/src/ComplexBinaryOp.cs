/*
 * Applies a chosen two-argument operation of Complex to the two inputs and emits the outcome.
 * Setting Operation looks up a public static method of Complex with that name and two Complex
 * parameters, and binds it to the Func delegate that Execute calls. BinOpConverter gives the
 * property editor the names of all methods that fit that lookup. When neither inputs nor settings
 * changed, Execute re-sends the cached result instead of recomputing.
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
	class ComplexBinaryOp : Jaldefen.Fennonia.Core.Module
	{
		/// <summary>
		/// Shape a selected method must have for CreateDelegate to bind it: two Complex arguments
		/// and a Complex result.
		/// </summary>
		delegate Complex func(Complex a, Complex b);
		
		private func Func;
		private string operation;
		private Complex result;
		
		[Description("Binary operator.")]
		[TypeConverter(typeof(BinOpConverter))]
		public string Operation {
			get {
				return operation;
			}
			set {
				operation = value;
				// The lookup matches the name exactly and requires both parameter types; a name
				// with no such overload yields null here, and CreateDelegate then throws.
				MethodInfo info = typeof(Complex).GetMethod(operation, new Type[] { typeof(Complex), typeof(Complex) });
				Func = (func)Delegate.CreateDelegate(typeof(func), info);
			}
		}
		
		public ComplexBinaryOp() {
			// The default is the method the C# compiler emits for the + operator, so Func is bound
			// before any Execute call.
			Operation = "op_Addition";
			
			AddInPort("Arg1", typeof(Complex));
			AddInPort("Arg2", typeof(Complex));
			AddOutPort("Result", typeof(Complex));
		}
		
		public override void Execute() {
			// Skip path: result still holds the value from the last full run, so it is sent again
			// with the extra true flag.
			if (IsAllDataSame() && IsAllUserSettingsSame()) {
				WriteDebug("Skip execution", "nothing changed");
				ProgressInfo(1.0);
				
				SetOutput("Result", result, true);
			}
			else {
				Complex arg1 = (Complex)GetInput("Arg1");
				Complex arg2 = (Complex)GetInput("Arg2");
				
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
			/// Keeps only public static methods returning Complex with exactly two Complex
			/// parameters. Because the values are exclusive, the editor offers nothing else, and
			/// each listed name fits the lookup in the Operation setter.
			/// </summary>
			public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
				List<string> values = new List<string>();
				MethodInfo[] info = typeof(Complex).GetMethods(BindingFlags.Static | BindingFlags.Public);
				
				for (int j=0; j<info.Length; j++) {
					if (info[j].ReturnType != typeof(Complex)) continue;
					
					ParameterInfo[] p = info[j].GetParameters();
					
					if (p.Length != 2) continue;
					if (p[0].ParameterType != typeof(Complex)) continue;
					if (p[1].ParameterType != typeof(Complex)) continue;
					
					values.Add(info[j].Name);
				}
				
				return new TypeConverter.StandardValuesCollection(values);
			}
		}
	}
}
