using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
	/// <summary>
	/// Tool window with the module library tree: the modules of the libraries in the lib paths under
	/// their ModuleInfoAttribute categories, and the module groups saved in group files. A leaf is
	/// dragged onto a map to add it; a double click shows its info.
	/// </summary>
	public class ModuleView : ToolForm
	{
		private const string GROUPS = "Groups";
		private const string GROUP_ROOT = "modulegroup";

		private TreeView treeView;
		private MapEditor mapEditor;
		private List<Type> moduleTypes = null;
		// group file -> group name and category
		private SortedDictionary<string, string[]> groupFiles = new SortedDictionary<string, string[]>();

		private Type selectedModuleType;
		private string selectedModuleName;
		private string selectedGroupFilename;

		// menu item related with this window
		private ToolStripMenuItem item = null;

		internal ModuleView(MapEditor mapEditor)
		{
			this.mapEditor = mapEditor;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.treeView = new TreeView();
			this.SuspendLayout();
			// 
			// treeView
			// 
			this.treeView.Dock = DockStyle.Fill;
			this.treeView.Name = "treeView";
			this.treeView.PathSeparator = "/";
			this.treeView.ItemDrag += new ItemDragEventHandler(this.treeView_ItemDrag);
			this.treeView.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(this.treeView_NodeMouseDoubleClick);
			this.treeView.AfterExpand += new TreeViewEventHandler(this.treeView_AfterExpand);
			this.treeView.AfterCollapse += new TreeViewEventHandler(this.treeView_AfterCollapse);
			// 
			// ModuleView
			// 
			this.ClientSize = new Size(200, 400);
			this.Controls.Add(this.treeView);
			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ModuleView";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "Modules";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Reads the module types of all libraries and the group files in the lib paths, then builds the tree.
		/// </summary>
		internal void LoadLibraries()
		{
			moduleTypes = new List<Type>();
			foreach (Assembly assembly in Globals.GetAllLibraries())
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type t in types)
					if (t != null && t.IsSubclassOf(typeof(Core.Module)) && !t.IsAbstract && t != typeof(ModuleGroup)
						&& t.GetConstructor(Type.EmptyTypes) != null && !moduleTypes.Contains(t))
						moduleTypes.Add(t);
			}
			foreach (string path in Globals.LibPaths)
				if (Directory.Exists(path))
					foreach (string file in Directory.GetFiles(path, "*.xml"))
						LoadModuleGroupFile(file);
			UpdateTreeView();
		}

		/// <summary>
		/// Adds a group file to the tree's groups (call UpdateTreeView to show it); files that hold no group are skipped.
		/// </summary>
		internal void LoadModuleGroupFile(string fullPath)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(fullPath);
				if (doc.DocumentElement.Name != GROUP_ROOT) return;
				groupFiles[fullPath] = new string[] {
					doc.DocumentElement.GetAttribute("groupname"),
					doc.DocumentElement.GetAttribute("groupcategory") };
			}
			catch (Exception e)
			{
				Trace.WriteLine("Cannot read group file " + fullPath + ": " + e.Message);
			}
		}

		/// <summary>
		/// Builds the tree again: modules under their categories ("A.B|C" puts a module under A/B and C),
		/// groups under Groups and their category; the expanded nodes kept in the config are expanded again.
		/// </summary>
		internal void UpdateTreeView()
		{
			if (moduleTypes == null) return;
			treeView.BeginUpdate();
			treeView.Nodes.Clear();
			foreach (Type t in moduleTypes)
				foreach (string category in ModuleInfoAttribute.GetModuleType(t).Split('|'))
					Leaf(treeView.Nodes, category, t.Name, t);
			foreach (KeyValuePair<string, string[]> group in groupFiles)
				Leaf(Node(treeView.Nodes, GROUPS).Nodes, group.Value[1], group.Value[0], group.Key);
			treeView.Sort();
			string[] expanded = mapEditor.MEConfig.GetExpandedNodes(MEConfig.EXPANDED_NODES, null);
			if (expanded != null)
				foreach (string path in expanded)
				{
					TreeNodeCollection nodes = treeView.Nodes;
					TreeNode node = null;
					foreach (string part in path.Split('/'))
					{
						node = nodes[part];
						if (node == null) break;
						nodes = node.Nodes;
					}
					if (node != null) node.Expand();
				}
			treeView.EndUpdate();
		}

		private static TreeNode Node(TreeNodeCollection nodes, string name)
		{
			TreeNode node = nodes[name];
			if (node == null)
			{
				node = nodes.Add(name, name);
			}
			return node;
		}

		private static void Leaf(TreeNodeCollection nodes, string category, string name, object tag)
		{
			if (category != null)
				foreach (string part in category.Split('.'))
					if (part.Trim() != "") nodes = Node(nodes, part.Trim()).Nodes;
			TreeNode leaf = nodes.Add(name);
			leaf.Tag = tag;
		}

		private bool Select(TreeNode node)
		{
			if (node == null || node.Tag == null) return false;
			selectedModuleName = node.Text;
			if (node.Tag is Type)
			{
				selectedModuleType = (Type)node.Tag;
				selectedGroupFilename = null;
			}
			else
			{
				selectedModuleType = typeof(ModuleGroup);
				selectedGroupFilename = (string)node.Tag;
			}
			return true;
		}

		private void treeView_ItemDrag(object sender, ItemDragEventArgs e)
		{
			TreeNode node = e.Item as TreeNode;
			if (!Select(node)) return;
			treeView.SelectedNode = node;
			DoDragDrop(node.Text, DragDropEffects.Move);
		}

		private void treeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			if (!Select(e.Node) || selectedModuleType == typeof(ModuleGroup)) return;
			try
			{
				DialogInfo dialog = new DialogInfo(selectedModuleType, selectedModuleName);
				dialog.Location = Cursor.Position;
				dialog.ShowDialog(this);
			}
			catch (Exception ex)
			{
				MapEditor.ErrorDialog(mapEditor, ex, ExceptionState.Error);
			}
		}

		private void treeView_AfterExpand(object sender, TreeViewEventArgs e)
		{
			mapEditor.MEConfig.InsertNodetoExpandedNodes(e.Node.FullPath);
		}

		private void treeView_AfterCollapse(object sender, TreeViewEventArgs e)
		{
			mapEditor.MEConfig.RemoveNodeFromExpandedNodes(e.Node.FullPath);
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			base.OnLocationChanged(e);
			mapEditor.MEConfig.SetWindowPosition(MEConfig.MODULE_VIEW, this.Location);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			mapEditor.MEConfig.SetWindowSize(MEConfig.MODULE_VIEW, this.Size);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// hide instead of closing, as if the menu item was clicked
			e.Cancel = true;
			item.PerformClick();
		}

		/// <summary>
		/// Type of the module last picked in the tree (typeof(ModuleGroup) for a group).
		/// </summary>
		internal Type SelectedModuleType
		{
			get { return selectedModuleType; }
		}

		internal string SelectedModuleName
		{
			get { return selectedModuleName; }
		}

		internal string SelectedGroupFilename
		{
			get { return selectedGroupFilename; }
		}

		internal ToolStripMenuItem Item
		{
			get { return item; }
			set { item = value; }
		}
	}
}
