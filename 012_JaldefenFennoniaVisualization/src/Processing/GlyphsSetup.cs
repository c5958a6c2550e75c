/*
 * Builds the setup dialog of a glyph module: a property grid for the module's settings on the
 * left, and on the right a list of glyph shapes with the selected shape's sizing panel below it.
 * The panel is rebuilt whenever the shape changes. On OK, the shape and the panel's parameters,
 * joined by ';', are written into the module before the property grid's own OK handling runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization.Processing
{
	/// <summary>
	/// Setup of the glyph modules: their settings in a property grid, and the glyph shape with the
	/// panel in which it is sized.
	/// </summary>
	public class GlyphsSetup : ModuleSetup
	{
		private Glyphs module;
		private GuifiedModuleSetup settings;
		/// <summary>
		/// Lists the GlyphType names; the selected name is parsed back into the enum wherever the
		/// shape is needed.
		/// </summary>
		private ComboBox shapeBox;
		/// <summary>
		/// Null while Box is selected, because Box has no panel; OnOkClick then stores an empty
		/// parameter string.
		/// </summary>
		private GlyphGui shapeGui;

		public GlyphsSetup(Glyphs module)
		{
			this.module = module;

			settings = new GuifiedModuleSetup(module);
			settings.Location = new Point(0, 0);
			settings.Size = new Size(300, 340);

			shapeBox = new ComboBox();
			shapeBox.DropDownStyle = ComboBoxStyle.DropDownList;
			shapeBox.Location = new Point(308, 0);
			shapeBox.Size = new Size(212, 21);
			shapeBox.Items.AddRange(Enum.GetNames(typeof(GlyphType)));
			// Setting the selection before the handler is attached keeps this first selection from
			// calling ShowShapeGui with an empty list and discarding the stored parameters.
			shapeBox.SelectedItem = module.GlyphType.ToString();
			shapeBox.SelectedIndexChanged += new EventHandler(shapeBox_SelectedIndexChanged);

			Controls.Add(settings);
			Controls.Add(shapeBox);
			Size = new Size(520, 340);
			// Starts with the module's stored parameters, so reopening the dialog shows the last
			// saved sizes.
			ShowShapeGui(module.ParameterList());
		}

		/// <summary>
		/// Shows the panel of the chosen shape (Box has none), filled with parameters when there
		/// are any.
		/// </summary>
		private void ShowShapeGui(List<string> parameters)
		{
			// The old panel is removed and disposed first, so only one shape panel is ever shown.
			if (shapeGui != null)
			{
				Controls.Remove(shapeGui);
				shapeGui.Dispose();
				shapeGui = null;
			}
			switch ((GlyphType)Enum.Parse(typeof(GlyphType), (string)shapeBox.SelectedItem))
			{
				case GlyphType.Arrow: shapeGui = new ArrowGui(); break;
				case GlyphType.Cone: shapeGui = new ConeGui(); break;
				case GlyphType.Cylinder: shapeGui = new CylinderGui(); break;
				case GlyphType.Sphere: shapeGui = new SphereGui(); break;
				default: return;
			}
			// With no parameters, the panel keeps its own initial values.
			if (parameters.Count > 0)
				shapeGui.SetParametrs(parameters);
			shapeGui.Location = new Point(shapeBox.Left, shapeBox.Bottom + 7);
			Controls.Add(shapeGui);
			// The dialog only grows, so it always has room for the property grid and the largest
			// panel shown so far.
			Size = new Size(Math.Max(Width, shapeGui.Right), Math.Max(Height, shapeGui.Bottom));
		}

		private void shapeBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Stored parameters belong to the previous shape, so a new shape starts from its
			// panel's own values.
			ShowShapeGui(new List<string>());
		}

		public override bool OnOkClick()
		{
			module.GlyphType = (GlyphType)Enum.Parse(typeof(GlyphType), (string)shapeBox.SelectedItem);
			// The shape and its parameters are written even when settings.OnOkClick returns false.
			module.GlyphParameters = shapeGui == null ? "" : String.Join(";", shapeGui.GetParametrs().ToArray());
			return settings.OnOkClick();
		}

		public override bool OnStornoClick()
		{
			// Only the property grid is reverted; the shape choice has not been written yet, so
			// the module keeps its previous shape.
			return settings.OnStornoClick();
		}
	}
}
