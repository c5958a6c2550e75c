/*
 * Outputs the absolute value of its Scalar input, recomputing only when inputs or settings changed
 * and otherwise re-sending the cached result.
 */
using System;

using Jaldefen.Fennonia.Core;


namespace Jaldefen.Fennonia.Numerics
{
	/// <summary>
	/// Absolute value -- result |x|
	/// </summary>
	[PortInfo("Arg", "First argument")]
	[PortInfo("Result", "Result of the Abs operation")]
	class ScalarAbsoluteValue : Module
	{
		private Scalar result;
		
		public ScalarAbsoluteValue()
		{
			AddInPort("Arg", typeof(Scalar));
			AddOutPort("Result", typeof(Scalar));
		}
		
		public override void Execute() {
			if (IsAllDataSame() && IsAllUserSettingsSame()) {
				WriteDebug("Skip execution", "nothing changed");
				ProgressInfo(1.0);
				
				SetOutput("Result", result, true);
			}
			else {
				Scalar arg = (Scalar)GetInput("Arg");
				
				// The value passes through float, so the magnitude is taken at float precision
				// before converting back to Scalar.
				result = (Scalar) Math.Abs((float)arg);
				
				ProgressInfo(1.0);
				
				SetOutput("Result", result);
			}
		}
	}
}
