using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Ultima
{
	/// <summary>
	/// One tile set of the toolbox: its sub-sets and entries in file order and its thumbnail. The
	/// root set also gathers every entry usable as a background.
	/// </summary>
	public class TileSet
	{
		private TileSet m_Parent;
		public string Name;
		public Bitmap Image;
		public ArrayList Entries = new ArrayList();
		public ArrayList Backgrounds = new ArrayList();

		public TileSet(TileSet parent)
		{
			m_Parent = parent;
		}

		/// <summary>
		/// Reads the sets from the file into this set and fills the tree with them, each node's
		/// Tag its TileSet.
		/// </summary>
		public void LoadFromXml(string path, TreeView treeView)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			Load(doc.DocumentElement, treeView.Nodes);
		}

		private void Load(XmlElement element, TreeNodeCollection nodes)
		{
			TileSet root = this;
			while (root.m_Parent != null)
				root = root.m_Parent;

			foreach (XmlNode node in element.ChildNodes)
			{
				XmlElement e = node as XmlElement;
				if (e == null)
					continue;

				if (e.Name == "set")
				{
					TileSet set = new TileSet(this);
					set.Name = e.GetAttribute("name");
					set.Image = Art.GetStatic(Convert.ToInt32(e.GetAttribute("image"), 16));
					TreeNode tn = new TreeNode(set.Name);
					tn.Tag = set;
					nodes.Add(tn);
					set.Load(e, tn.Nodes);
					Entries.Add(set);
				}
				else if (e.Name == "entry")
				{
					TileSetEntry entry = new TileSetEntry(Convert.ToInt32(e.GetAttribute("id"), 16));
					if (e.HasAttribute("count"))
						entry.Count = Convert.ToInt32(e.GetAttribute("count"));
					entry.Destroy = e.GetAttribute("destroy") == "true";
					entry.UseAsBack = e.GetAttribute("background") == "true";
					entry.Image = Art.GetStatic(entry.BaseIndex);
					if (entry.UseAsBack)
						root.Backgrounds.Add(entry);
					Entries.Add(entry);
				}
			}
		}
	}

	/// <summary>
	/// One entry of a tile set: the tile it places (BaseIndex), or the destroy or select tool.
	/// </summary>
	public class TileSetEntry
	{
		public int BaseIndex;
		public int Count = 1;
		public bool Destroy;
		public bool Select;
		public bool UseAsBack;
		public Bitmap Image;

		public TileSetEntry(int baseIndex)
		{
			BaseIndex = baseIndex;
		}
	}
}
