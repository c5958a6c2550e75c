using System;
using System.Threading;
using System.Windows.Forms;
using Jaldefen.Fennonia.DorbeVan.SimpleXNARenderer;
using Xunit;

namespace Jaldefen.Fennonia.Tests
{
	public class SimpleXNARendererTests
	{
		private static ControlsWindow FindControls()
		{
			for (int i = 0; i < 100; i++)
			{
				foreach (Form form in Application.OpenForms)
					if (form is ControlsWindow && !form.IsDisposed)
						return (ControlsWindow)form;
				Thread.Sleep(50);
			}
			return null;
		}

		private static bool XnaWindowOpen()
		{
			foreach (Form form in Application.OpenForms)
				if (form.Text.StartsWith("Simple XNA Renderer"))
					return true;
			return false;
		}

		[Fact]
		public void MeshSequenceLoadsIntoWindowThroughMeshIndex()
		{
			// Frame i is the unit sphere scaled by 1 + i, pulled through the renderer's MeshIndex.
			MapRunner.Run("<modulemap><libraries><lib>Numerics.dll</lib><lib>Visualization.dll</lib><lib>SimpleXNARenderer.dll</lib></libraries><modules>" +
				"<mod name='sphere' type='Jaldefen.Fennonia.Visualization.Sources.SphereSource'/>" +
				"<mod name='size' type='LinearTransform'><config><Properties><A type='System.Double'>1</A><B type='System.Double'>1</B></Properties></config></mod>" +
				"<mod name='scale' type='ScaleTransformSource'/><mod name='transform' type='UnstrGridTransform'/>" +
				"<mod name='xna' type='SimpleXNARenderer'><config><Properties><MeshCount type='System.Int32'>3</MeshCount><Width type='System.Int32'>200</Width><Height type='System.Int32'>150</Height></Properties></config></mod>" +
				"</modules><connections><conn modfrom='xna' portfrom='MeshIndex' modto='size'/><conn modfrom='size' modto='scale'/>" +
				"<conn modfrom='sphere' modto='transform' portto='Data'/><conn modfrom='scale' modto='transform' portto='Transform'/>" +
				"<conn modfrom='transform' portfrom='Output' modto='xna' portto='UnstrGrid'/></connections></modulemap>");
			ControlsWindow controls = FindControls();
			Assert.NotNull(controls);
			// The panel is set to the loaded sequence: 3 frames of 482 vertices and 960 triangles.
			Assert.Equal(3, controls.ctrlProperty.meshCount);
			Assert.Equal(482, controls.ctrlProperty.MaxVertexIndex);
			Assert.Equal(960, controls.ctrlProperty.MaxTriangleIndex);
			// The index intervals end there: the minimum stops one below the end, the maximum at it.
			controls.ctrlProperty.MinVertexIndex = 1000;
			controls.ctrlProperty.MaxVertexIndex = 1000;
			Assert.Equal(481, controls.ctrlProperty.MinVertexIndex);
			Assert.Equal(482, controls.ctrlProperty.MaxVertexIndex);
			for (int i = 0; i < 100 && controls.lFrame.Text != "1 / 3"; i++)
				Thread.Sleep(50);
			Assert.Equal("1 / 3", controls.lFrame.Text);
			// Closing the panel ends the window's loop, and the window closes with it.
			controls.Invoke(new MethodInvoker(controls.Close));
			for (int i = 0; i < 100 && XnaWindowOpen(); i++)
				Thread.Sleep(50);
			Assert.False(XnaWindowOpen());
		}
	}
}
