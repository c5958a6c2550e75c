/*
 * Produces a single Integer on its output port, either the configured Value or a random number.
 * RandomSeed can reseed the generator. Execute recomputes only when a user setting changed or
 * ForceExecution is on; otherwise it re-sends the previous output.
 */
using System;
using System.ComponentModel;

using Jaldefen.Fennonia.Core;


namespace Jaldefen.Fennonia.Numerics
{
	/// <summary>
	/// Output module for Integer value.
	/// </summary>
	[PortInfo("Integer", "Resulting Integer")]
	public class IntegerSource : Module
	{
		Random r = new Random();
		
		Integer output;
		
		int val;
		
		[Category("Data")]
		[Description("Integer value that will be used as output of the module. If randomized is set to true, Value is used as upper limit.")]
		public int Value {
			get {
				return val;
			}
			set {
				val = value;
			}
		}
		
		bool randomize = false;
		
		[Category("Random")]
		[Description("Generate random Integer")]
		public bool Randomize {
			get {
				return randomize;
			}
			set {
				randomize = value;
			}
		}
		
		int randomSeed = 0;
		
		[Category("Random")]
		[Description("Random seed")]
		public int RandomSeed {
			get {
				return randomSeed;
			}
			set {
				randomSeed = value;
				// A negative seed gives an unseeded generator. Zero or above gives a repeatable
				// sequence, restarted each time the property is set.
				if (randomSeed<0)
					r = new Random();
				else
					r = new Random(randomSeed);
			}
		}
		
		bool forceExecution = false;
		
		[Category("Execution")]
		[Description("Force execution when nothing changed.")]
		public bool ForceExecution {
			get {
				return forceExecution;
			}
			set {
				forceExecution = value;
			}
		}
		
		
		public IntegerSource()
		{
			AddOutPort("Integer", typeof(Integer));
		}
		
		public override void Execute()
		{
			bool doExecute = (!IsAllUserSettingsSame() || forceExecution);
			
			if (doExecute == false) {
				WriteDebug("Skip execution", "nothing changed");
				ProgressInfo(1.0);
				
				SetOutput("Integer", output, true);
			}
			else {
				if (randomize) {
					// With Value 10 the result lies in 0 to 9. A Value of 0 or below falls back to
					// any non-negative int below int.MaxValue.
					if (val > 0) {
						output = new Integer(r.Next(val));
					} else {
						output = new Integer(r.Next());
					}
					ProgressInfo(1.0);
					SetOutput("Integer", output, false);
				} else {
					output = new Integer(val);
					ProgressInfo(1.0);
					SetOutput("Integer", output, false);
				}
			}
		}
	}
}
