using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Jaldefen.Fennonia.DorbeVan.SimpleXNARenderer;
using Microsoft.Xna.Framework.Graphics;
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

		/// <summary>
		/// Runs the map whose renderer shows frame i as the unit sphere scaled by 1 + i, pulled through its MeshIndex.
		/// </summary>
		private static ControlsWindow RunSpheres()
		{
			MapRunner.Run("<modulemap><libraries><lib>Numerics.dll</lib><lib>Visualization.dll</lib><lib>SimpleXNARenderer.dll</lib></libraries><modules>" +
				"<mod name='sphere' type='Jaldefen.Fennonia.Visualization.Sources.SphereSource'/>" +
				"<mod name='size' type='LinearTransform'><config><Properties><A type='System.Double'>1</A><B type='System.Double'>1</B></Properties></config></mod>" +
				"<mod name='scale' type='ScaleTransformSource'/><mod name='transform' type='UnstrGridTransform'/>" +
				"<mod name='xna' type='SimpleXNARenderer'><config><Properties><MeshCount type='System.Int32'>3</MeshCount><Width type='System.Int32'>200</Width><Height type='System.Int32'>150</Height></Properties></config></mod>" +
				"</modules><connections><conn modfrom='xna' portfrom='MeshIndex' modto='size'/><conn modfrom='size' modto='scale'/>" +
				"<conn modfrom='sphere' modto='transform' portto='Data'/><conn modfrom='scale' modto='transform' portto='Transform'/>" +
				"<conn modfrom='transform' portfrom='Output' modto='xna' portto='UnstrGrid'/></connections></modulemap>");
			return FindControls();
		}

		/// <summary>
		/// The first frames the stand-in device presents from now on whose calls pass the condition.
		/// </summary>
		private static List<DeviceCall[]> Frames(int count, Func<DeviceCall[], bool> condition)
		{
			List<DeviceCall[]> frames = new List<DeviceCall[]>();
			ManualResetEvent done = new ManualResetEvent(false);
			Action<DeviceCall[]> presented = calls =>
			{
				if (frames.Count < count && condition(calls))
					frames.Add(calls);
				if (frames.Count == count)
					done.Set();
			};
			GraphicsDevice.Presented += presented;
			done.WaitOne(10000);
			GraphicsDevice.Presented -= presented;
			return frames;
		}

		private static DeviceCall Triangles(DeviceCall[] frame)
		{
			return frame.First(c => c.PrimitiveType == PrimitiveType.TriangleList);
		}

		/// <summary>
		/// The height of the highest vertex a draw call was handed.
		/// </summary>
		private static float Top(DeviceCall call)
		{
			return ((VertexPositionNormalColor[])call.VertexData).Max(v => v.Position.Y);
		}

		[Fact]
		public void MeshSequenceLoadsIntoWindowThroughMeshIndex()
		{
			ControlsWindow controls = RunSpheres();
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

		[Fact]
		public void MeshThatFailsToLoadIsReportedAndItsWindowCloses()
		{
			Exception error = null;
			Thread run = new Thread(delegate()
			{
				try
				{
					MapRunner.Run("<modulemap><libraries><lib>Visualization.dll</lib><lib>SimpleXNARenderer.dll</lib></libraries><modules>" +
						"<mod name='load' type='TriangleLoader'><config><Properties><FileName type='System.String'>missing.tri</FileName></Properties></config></mod>" +
						"<mod name='xna' type='SimpleXNARenderer'/></modules><connections><conn modfrom='load' portfrom='Output' modto='xna' portto='UnstrGrid'/></connections></modulemap>");
				}
				catch (Exception e) { error = e; }
			});
			run.IsBackground = true;
			run.Start();
			// the run ends instead of waiting for a window that never finished loading
			Assert.True(run.Join(20000));
			Assert.IsType<Core.FennoniaException>(error);
			Assert.Contains("can not find file", error.Message);
			Assert.False(XnaWindowOpen());
		}

		[Fact]
		public void DrawHandsTheCurrentFrameAndTheTrianglesInThePanelsRange()
		{
			ControlsWindow controls = RunSpheres();
			controls.ctrlProperty.MinTriangleIndex = 100;
			controls.ctrlProperty.MaxTriangleIndex = 300;
			DeviceCall first = Triangles(Frames(1, f => f.Any(c => c.PrimitiveCount == 200))[0]);
			controls.ctrlProperty.CurrentMesh = 1;
			DeviceCall second = Triangles(Frames(1, f => f.Any(c => c.PrimitiveType == PrimitiveType.TriangleList && c.VertexData != first.VertexData))[0]);
			controls.Invoke(new MethodInvoker(controls.Close));
			// Triangles 100..299 of the frame's 960 over its 482 vertices; frame 1 is the sphere twice as large.
			Assert.Equal(300, first.IndexOffset);
			Assert.Equal(960 * 3, second.IndexData.Length);
			Assert.Equal(482, second.NumVertices);
			Assert.Equal(200, second.PrimitiveCount);
			Assert.Equal(2 * Top(first), Top(second), 4);
		}

		[Fact]
		public void AllFramesDrawsEachFrameBeforeSavingIt()
		{
			ControlsWindow controls = RunSpheres();
			controls.saveAllFrames = true;
			List<DeviceCall[]> saved = Frames(3, f => f.Any(c => c.Method == "ResolveBackBuffer"));
			controls.Invoke(new MethodInvoker(controls.Close));
			Assert.Equal(3, saved.Count);
			for (int i = 0; i < 3; i++)
			{
				File.Delete("frame000" + i + ".png");
				Assert.Equal((i + 1) * Top(Triangles(saved[0])), Top(Triangles(saved[i])), 4);
			}
		}
	}
}
