/*
 * Emits the counter on the Value port and then advances it, so successive executions yield 0, 1, 2
 * and so on.
 */
using Jaldefen.Fennonia.Core;


namespace Jaldefen.Fennonia.Numerics
{
	/// <summary>
	/// Counter module, no input, only output
	/// </summary>
	class Counter : Module
	{
		public int Value {
			get {
				return this.value;
			}
			set {
				this.value = value;
			}
		}

		int value = 0;
		
		public Counter()
		{
			AddOutPort("Value", typeof(Integer));
		}
		
		public override void Execute() {
			SetOutput("Value", new Integer(value));
			value++;
		}
	}
}
