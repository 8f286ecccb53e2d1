using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Ultima
{
	/// <summary>
	/// The designer window, an MDI child of Core: draws a design as the client does and places,
	/// selects and removes its pieces with the toolbox's tile cursor, on the current level.
	/// </summary>
	public class HouseDesigner : Form
	{
		private const int Border = 44;

		public HouseDesign m_Design;
		private Core m_Core;
		private ToolBox m_ToolBox;

		private int m_Level;
		public int Level { get { return m_Level; } }
		private int m_CurrentZ;

		public bool DrawVirtualFloor;
		public Color RGBColor = Color.Silver;
		public bool TileBackground;
		public TileSetEntry BackgroundTile;
		private Bitmap m_Background;

		public ArrayList SelectedHC = new ArrayList();
		private TileSetEntry m_TileCursor;
		public TileSetEntry TileCursor
		{
			get { return m_TileCursor; }
			set { m_TileCursor = value; Invalidate(); }
		}

		// The cell under the mouse, at the current Z; (-1, -1) when the mouse is away.
		private Point m_Cell = new Point(-1, -1);
		private Hashtable m_HuedArt = new Hashtable();

		public HouseDesigner(HouseDesign design, Core core, ToolBox toolBox)
		{
			m_Design = design;
			m_Core = core;
			m_ToolBox = toolBox;

			MdiParent = core;
			Text = design.Name;
			ContextMenu = core.DesignerContextMenu;
			AutoScroll = true;
			Size = new Size(640, 480);
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.DoubleBuffer | ControlStyles.ResizeRedraw, true);
			m_CurrentZ = design.LevelZ[0];
		}

		#region Drawing

		// Cell (0, 0) at height 0 has its box's left edge at OriginX and its top at OriginY; the
		// top leaves room for the highest pieces.
		private int OriginX { get { return m_Design.UserHeight * 22 + Border; } }
		private int OriginY { get { return m_Design.LevelZ[m_Design.Levels - 1] * 4 + 2 * Border; } }
		private Size CanvasSize
		{
			get { return new Size((m_Design.UserWidth + m_Design.UserHeight) * 22 + 2 * Border, OriginY + (m_Design.UserWidth + m_Design.UserHeight) * 22 + 2 * Border); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (AutoScrollMinSize != CanvasSize)
			{
				AutoScrollMinSize = CanvasSize;
				ScrollToLevel();
			}

			DrawBackground(e.Graphics, ClientRectangle);
			e.Graphics.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
			DrawDesign(e.Graphics, m_Level, true);
		}

		/// <summary>Scrolls the floor of the current level into view.</summary>
		private void ScrollToLevel()
		{
			AutoScrollPosition = new Point(0, Math.Max(0, OriginY - m_Design.LevelZ[m_Level] * 4 - 2 * Border));
		}

		private void DrawBackground(Graphics g, Rectangle area)
		{
			if (TileBackground && m_Background != null)
			{
				using (TextureBrush brush = new TextureBrush(m_Background))
					g.FillRectangle(brush, area);
			}
			else
			{
				using (SolidBrush brush = new SolidBrush(RGBColor))
					g.FillRectangle(brush, area);
			}
		}

		/// <summary>
		/// Draws the pieces of the levels up to topLevel in the client's order: by x + y, then z.
		/// The view also marks the selected pieces, shows the tile cursor and the virtual floor.
		/// </summary>
		private void DrawDesign(Graphics g, int topLevel, bool view)
		{
			ArrayList pieces = new ArrayList();
			for (int l = 0; l <= topLevel; l++)
				for (int x = 0; x < m_Design.UserWidth; x++)
					for (int y = 0; y < m_Design.UserHeight; y++)
						pieces.AddRange(m_Design.Components[x][y][l]);

			HouseComponent[] sorted = (HouseComponent[])pieces.ToArray(typeof(HouseComponent));
			long[] keys = new long[sorted.Length];
			for (int i = 0; i < sorted.Length; i++)
				keys[i] = ((long)(sorted[i].X + sorted[i].Y) << 40) + ((long)(sorted[i].Z + 1000) << 20) + i;
			Array.Sort(keys, sorted);

			ArrayList marks = new ArrayList();
			foreach (HouseComponent c in sorted)
			{
				Bitmap art = GetArt(c);
				if (art == null)
					continue;
				Rectangle box = GetBox(c.X, c.Y, c.Z, art);
				g.DrawImage(art, box);
				if (c.Selected)
					marks.Add(new Rectangle(box.X, box.Y, box.Width - 1, box.Height - 1));
			}

			if (!view)
				return;

			foreach (Rectangle mark in marks)
				g.DrawRectangle(Pens.Red, mark);

			if (DrawVirtualFloor)
			{
				for (int x = 0; x < m_Design.UserWidth; x++)
					for (int y = 0; y < m_Design.UserHeight; y++)
						g.DrawPolygon(Pens.White, Diamond(x, y, m_Design.LevelZ[m_Level]));
			}

			if (m_TileCursor != null && IsInside(m_Cell))
			{
				if (m_TileCursor.Destroy || m_TileCursor.Select || m_TileCursor.Image == null)
					g.DrawPolygon(m_TileCursor.Destroy ? Pens.Red : Pens.Blue, Diamond(m_Cell.X, m_Cell.Y, m_CurrentZ));
				else
				{
					ColorMatrix matrix = new ColorMatrix();
					matrix.Matrix33 = 0.6f;
					using (ImageAttributes attributes = new ImageAttributes())
					{
						attributes.SetColorMatrix(matrix);
						Rectangle box = GetBox(m_Cell.X, m_Cell.Y, m_CurrentZ, m_TileCursor.Image);
						g.DrawImage(m_TileCursor.Image, box, 0, 0, box.Width, box.Height, GraphicsUnit.Pixel, attributes);
					}
				}
			}
		}

		private Rectangle GetBox(int x, int y, int z, Bitmap art)
		{
			return new Rectangle(OriginX + (x - y) * 22 + 22 - art.Width / 2, OriginY + (x + y) * 22 + 44 - z * 4 - art.Height, art.Width, art.Height);
		}

		private Point[] Diamond(int x, int y, int z)
		{
			int left = OriginX + (x - y) * 22, top = OriginY + (x + y) * 22 - z * 4;
			return new Point[] { new Point(left + 22, top), new Point(left + 44, top + 22), new Point(left + 22, top + 44), new Point(left, top + 22) };
		}

		/// <summary>The piece's art, with its hue: over the whole tile when Hued, else over its grey pixels.</summary>
		private Bitmap GetArt(HouseComponent c)
		{
			Bitmap art = Art.GetStatic(c.Index);
			if (art == null || c.Hue < 0)
				return art;

			string key = String.Format("{0}:{1}:{2}", c.Index, c.Hue, c.Hued);
			if (!m_HuedArt.ContainsKey(key))
				m_HuedArt[key] = Hues.List[c.Hue].ApplyTo(art, !c.Hued);
			return (Bitmap)m_HuedArt[key];
		}

		/// <summary>
		/// Fills the view's background with the entry's tile, laid as the client lays floors.
		/// </summary>
		public void GenerateBackGround(TileSetEntry entry)
		{
			BackgroundTile = entry;
			if (m_Background != null)
				m_Background.Dispose();
			m_Background = new Bitmap(44, 44, PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(m_Background))
			{
				g.Clear(RGBColor);
				g.DrawImage(entry.Image, 0, 0);
				foreach (Point p in new Point[] { new Point(-22, -22), new Point(22, -22), new Point(-22, 22), new Point(22, 22) })
					g.DrawImage(entry.Image, p.X, p.Y);
			}
		}

		/// <summary>
		/// Saves the whole design, every level, drawn as in the view, in the given format.
		/// </summary>
		private void Render(string path, ImageFormat format)
		{
			using (Bitmap bmp = new Bitmap(CanvasSize.Width, CanvasSize.Height))
			{
				using (Graphics g = Graphics.FromImage(bmp))
				{
					DrawBackground(g, new Rectangle(Point.Empty, CanvasSize));
					DrawDesign(g, m_Design.Levels - 2, false);
				}
				bmp.Save(path, format);
			}
		}

		public void RenderPng(string path) { Render(path, ImageFormat.Png); }
		public void RenderJpeg(string path) { Render(path, ImageFormat.Jpeg); }
		public void RenderGif(string path) { Render(path, ImageFormat.Gif); }
		public void RenderBitmap(string path) { Render(path, ImageFormat.Bmp); }

		#endregion

		#region Mouse

		/// <summary>The cell under a point of the window, at the current Z.</summary>
		private Point CellAt(Point p)
		{
			double u = p.X - AutoScrollPosition.X - OriginX - 22;
			double v = p.Y - AutoScrollPosition.Y - OriginY + m_CurrentZ * 4 - 22;
			return new Point((int)Math.Floor((u + v) / 44 + 0.5), (int)Math.Floor((v - u) / 44 + 0.5));
		}

		private bool IsInside(Point cell)
		{
			return cell.X >= 0 && cell.Y >= 0 && cell.X < m_Design.UserWidth && cell.Y < m_Design.UserHeight;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			Point cell = CellAt(e.Location);
			if (cell != m_Cell)
			{
				m_Cell = cell;
				if (IsInside(cell))
					m_Core.SetPosition(cell.X, cell.Y);
				Invalidate();
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			m_Cell = new Point(-1, -1);
			Invalidate();
		}

		/// <summary>
		/// A left click places the cursor's tile on the current level at the current Z, or, with
		/// the select or destroy tool, selects or removes the top piece of that cell and level.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			Point cell = CellAt(e.Location);
			if (e.Button != MouseButtons.Left || m_TileCursor == null || !IsInside(cell))
				return;

			ArrayList list = m_Design.Components[cell.X][cell.Y][m_Level];
			HouseComponent top = list.Count > 0 ? (HouseComponent)list[list.Count - 1] : null;

			if (m_TileCursor.Select)
			{
				if ((ModifierKeys & Keys.Control) == 0)
					Deselect();
				if (top != null && !top.Selected)
				{
					top.Selected = true;
					SelectedHC.Add(top);
				}
				m_ToolBox.UpdateProperties();
				Invalidate();
				return;
			}

			if (m_TileCursor.Destroy)
			{
				if (top == null)
					return;
				list.Remove(top);
				SelectedHC.Remove(top);
				m_ToolBox.UpdateProperties();
			}
			else
				list.Add(new HouseComponent(m_TileCursor.BaseIndex, cell.X, cell.Y, m_CurrentZ));

			Modified();
		}

		#endregion

		private void Deselect()
		{
			foreach (HouseComponent c in SelectedHC)
				c.Selected = false;
			SelectedHC.Clear();
		}

		private void Modified()
		{
			m_Design.isModified = true;
			m_Core.UpdateControls();
			Invalidate();
		}

		/// <summary>Shows and edits this level; new pieces start at its lowest Z.</summary>
		public void ChangeLevel(int level)
		{
			m_Level = level;
			m_CurrentZ = m_Design.LevelZ[level];
			ScrollToLevel();
			Deselect();
			m_ToolBox.UpdateProperties();
			m_Core.UpdateControls();
			Invalidate();
		}

		/// <summary>Moves the Z of new pieces one step, within the level's range.</summary>
		public void ChangeCurrentZ(bool up)
		{
			m_CurrentZ = Math.Max(m_Design.LevelZ[m_Level], Math.Min(m_Design.LevelZ[m_Level + 1], m_CurrentZ + (up ? 1 : -1)));
			m_Core.StartStatusBarTI(String.Format("Z {0}", m_CurrentZ));
			Invalidate();
		}

		public void Clear()
		{
			for (int x = 0; x < m_Design.UserWidth; x++)
				for (int y = 0; y < m_Design.UserHeight; y++)
					foreach (ArrayList list in m_Design.Components[x][y])
						list.Clear();
			SelectedHC.Clear();
			m_ToolBox.UpdateProperties();
			Modified();
		}

		/// <summary>Lets the user change the design's name and its six figures.</summary>
		public void DesignProperties()
		{
			using (NewDesigner dialog = new NewDesigner(m_Core, m_Design))
			{
				if (dialog.ShowDialog() != DialogResult.OK)
					return;

				m_Design.Name = dialog.DesignName;
				m_Design.Cost = dialog.Cost;
				m_Design.Storage = dialog.Storage;
				m_Design.LockDowns = dialog.LockDowns;
				m_Design.CoOwners = dialog.CoOwners;
				m_Design.Friends = dialog.Friends;
				m_Design.Bans = dialog.Bans;
			}
			Text = m_Design.Name;
			Modified();
		}

		#region Files

		/// <summary>Saves to the design's file, asking for one the first time.</summary>
		public void Save()
		{
			string path = m_Design.FilePath;
			if (path == null)
			{
				SaveFileDialog sfd = new SaveFileDialog();
				sfd.Title = "Save Design";
				sfd.DefaultExt = "uoh";
				sfd.Filter = "House Design Files (*.uoh)|*.uoh";
				if (sfd.ShowDialog() != DialogResult.OK)
					return;
				path = sfd.FileName;
			}
			Save(path);
			m_Core.StartStatusBarTI(String.Format("Design saved to {0}", path));
		}

		public void Save(string path)
		{
			m_Design.Save(path);
			m_Core.UpdateControls();
		}

		public void ExportScript(string path) { m_Design.ExportScript(path); }
		public void ExportText(string path) { m_Design.ExportText(path); }

		#endregion

		#region Build

		/// <summary>Asks, saying how many tiles it will send, then builds.</summary>
		public void Build()
		{
			string text = String.Format("Send {0} tiles to the game client?", m_Design.CountTiles);
			if (MessageBox.Show(this, text, "Build", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				BuildQuick();
		}

		/// <summary>
		/// Sends the pieces, level by level, to the running client as server commands that add
		/// each one at its offset from the player.
		/// </summary>
		public void BuildQuick()
		{
			foreach (HouseComponent c in m_Design.AllComponents())
			{
				string text = String.Format("{0}TileRXYZ {1} {2} 1 1 {3} Static 0x{4:X4}", m_Core.ServerPrefix,
					c.X - m_Design.UserWidth / 2, c.Y - m_Design.UserHeight / 2, c.Z, c.Index);
				if (c.Hue > -1)
					text += String.Format(" set Hue {0}", c.Hue);
				Client.SendText(text);
			}
		}

		#endregion

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			if (!e.Cancel)
				m_Core.UpdateChildCount(false);
		}
	}
}
