using System;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// Tells when the runtime executes the module (<see cref="Module.CheckExecutionNeed"/>).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ModuleExecutionAttribute : Attribute
	{
		private ModuleExecutionCondition condition;

		public ModuleExecutionAttribute(ModuleExecutionCondition condition)
		{
			this.condition = condition;
		}

		public ModuleExecutionCondition Condition { get { return condition; } }
	}
}
