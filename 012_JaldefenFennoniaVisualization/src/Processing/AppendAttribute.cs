using System;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Processing
{

	/// <summary>
	/// Module for append attribute  to UnstrGrid. The attribute type can be point attribute or cell attribute
    /// see CellAttribute property.
	/// </summary>
	class AppendAttribute : Module
	{
		private string attributeName = "attribute";
		private bool cellAttribute = false;
		private string cellName = "triangles";
		/// <summary>
		/// Holds the last output so it can be passed on again when neither input nor settings
		/// changed.
		/// </summary>
		UnstrGrid result=null;

		public AppendAttribute()
		{
			AddInPort("Unstrgrid", typeof(UnstrGrid));
			AddOutPort("Result", typeof(UnstrGrid));
			AddInPort("Attribute", typeof(UniformDataArray));
		}

		public string AttributeName
		{
			get
			{
				return attributeName;
			}
			set
			{
				attributeName = value;
			}
		}

		public bool CellAttribute
		{
			get
			{
				return cellAttribute;
			}
			set
			{
				cellAttribute = value;
			}
		}

		public string CellName
		{
			get
			{
				return cellName;
			}
			set
			{
				cellName = value;
			}
		}


		public override void Execute()
		{
			// Test, whether existing previous results can be used
			// instead of new calculation
			if (IsAllDataSame() && IsAllUserSettingsSame())
			{
				SetOutput("Result", result, true);
			}
			else
			{
				UnstrGrid dataStructure = (UnstrGrid)GetInput("Unstrgrid");
				// Working on a shallow copy adds the attribute to the output without adding it to
				// the input grid.
				result = dataStructure.ShallowCopy();
				UniformDataArray attribute = (UniformDataArray)GetInput("Attribute");
				if (cellAttribute == false)
				{
					result.AddPointAttrs(attributeName, attribute);
				}
				else
				{
					// A cell attribute is attached to the cell set named by CellName, which
					// defaults to "triangles".
					result.AddCellAttrs(cellName, attributeName, attribute);
				}
				SetOutput("Result", result);
			}
		}
	}
}
