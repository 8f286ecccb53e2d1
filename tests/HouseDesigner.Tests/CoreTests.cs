/*
 * Drives the program from its main window, Core, the way a user would: each test starts a fresh
 * Core with no config.cfg, opens designs through the New Design dialog, clicks cells, presses keys
 * and calls the window's private handlers by name through Forms.Call. The lambda given to
 * Forms.Answer fills in a dialog's controls and sets its DialogResult, and it is always set up
 * before the call that opens that dialog. The helpers NewDesign, Middle, Click and Key turn a cell
 * and a height into those calls. Assertions read the design, status bar panels, menus and toolbox.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Reflector.UserInterface;
using Xunit;

namespace Ultima.Tests
{
	/// <summary>The program's jobs, from its main window as a user starts and drives it.</summary>
	public class CoreTests : IDisposable
	{
		Core core;

		/// <summary>
		/// Deleting config.cfg first makes every test start from default options, which the first
		/// test checks (the "[" prefix and a black tile set colour); Dispose deletes it again so
		/// options saved by one test do not reach the next.
		/// </summary>
		public CoreTests()
		{
			File.Delete("config.cfg");
			core = new Core();
			core.Show();
		}

		public void Dispose()
		{
			core.Dispose();
			File.Delete("config.cfg");
		}

		/// <summary>
		/// The designer is the active MDI child, so it is null while no design is open.
		/// </summary>
		ToolBox Toolbox { get { return (ToolBox)core.m_ToolBox; } }
		HouseDesigner Designer { get { return (HouseDesigner)core.ActiveMdiChild; } }
		string Status(string panel) { return Forms.Get<StatusBarPanel>(core, panel).Text; }

		HouseDesigner NewDesign(int width, int height, bool foundation)
		{
			// The lock-down count is always 12 here; later tests rely on it, as the properties
			// test reads it back from the dialog.
			Forms.Answer<NewDesigner>(d =>
			{
				Forms.Get<NumericUpDown>(d, "udWidth").Value = width;
				Forms.Get<NumericUpDown>(d, "udHeight").Value = height;
				Forms.Get<CheckBox>(d, "cbFoundation").Checked = foundation;
				Forms.Get<NumericUpDown>(d, "udLockDowns").Value = 12;
				d.DialogResult = DialogResult.OK;
			});
			Forms.Call(core, "miNewDesign_Click", null, EventArgs.Empty);
			return Designer;
		}

		/// <summary>The middle of a cell at height z, in the designer's window.</summary>
		static Point Middle(HouseDesigner designer, int x, int y, int z)
		{
			// OriginX and OriginY are non-public instance properties, so they are read by
			// reflection.
			System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
			int left = (int)typeof(HouseDesigner).GetProperty("OriginX", flags).GetValue(designer, null);
			int top = (int)typeof(HouseDesigner).GetProperty("OriginY", flags).GetValue(designer, null);
			// Each step of x - y moves 22 pixels sideways, each step of x + y moves 22 down, and
			// each unit of z moves 4 up. For example, cell (1, 2) at z 27 with the origin at (0,
			// 0) gives (0, 66 - 108) = (0, -42).
			return new Point(left + (x - y) * 22 + 22, top + (x + y) * 22 + 22 - z * 4);
		}

		static void Click(HouseDesigner designer, int x, int y, int z)
		{
			Point p = Middle(designer, x, y, z);
			// OnMouseUp is called directly with the left button, so no real mouse input is needed.
			// AutoScrollPosition is zero when the view is unscrolled and negative once it is
			// scrolled.
			Forms.Call(designer, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, p.X + designer.AutoScrollPosition.X, p.Y + designer.AutoScrollPosition.Y, 0));
		}

		static bool Key(Core core, Keys key)
		{
			// 0x100 is WM_KEYDOWN, and the key goes in WParam. ProcessCmdKey returns whether some
			// command took the key, so false means the key did nothing.
			Message msg = Message.Create(IntPtr.Zero, 0x100, (IntPtr)(int)key, IntPtr.Zero);
			return (bool)Forms.Call(core, "ProcessCmdKey", msg, key);
		}

		[Fact]
		public void StartsWithFileAndHelpAndAHiddenToolbox()
		{
			Assert.Null(core.ActiveMdiChild);
			Assert.False(core.designMenu.IsVisible);
			Assert.False(Toolbox.Visible);
			Assert.Equal("[", core.ServerPrefix);
			Assert.Equal(Color.Black.ToArgb(), Toolbox.TileSetColor.ToArgb());
			// Keys of the hidden Design menu do nothing while no design is open.
			Assert.False(Key(core, Keys.F2));
		}

		[Fact]
		public void ANewDesignOpensInADesignerWithItsMenuToolboxAndStatus()
		{
			// A 5 by 4 design with a foundation gives 5 * 4 = 20 tiles.
			HouseDesigner designer = NewDesign(5, 4, true);
			Assert.True(designer.MdiParent == core);
			Assert.Equal(12, designer.m_Design.LockDowns);
			Assert.True(core.designMenu.IsVisible);
			Assert.True(Toolbox.Visible);
			Assert.Same(designer, Toolbox.Designer);
			Assert.Equal("20 Tiles", Status("sbpTiles"));
			Assert.Equal("5 x 4", Status("sbpSize"));
			Assert.Equal("Foundation", ((CommandBarItem)Forms.Get<CommandBarMenu>(core, "levelMenu").Items[0]).Text);

			designer.Close();
			Assert.False(core.designMenu.IsVisible);
			Assert.False(Toolbox.Visible);
		}

		[Fact]
		public void ClicksPlaceSelectAndDestroyPiecesOnTheCurrentLevel()
		{
			HouseDesigner designer = NewDesign(4, 4, true);
			// Saving first leaves the design unmodified, so the check below shows that the clicks
			// themselves mark it modified.
			designer.m_Design.Save(Path.GetTempFileName());
			Assert.True(Key(core, Keys.F3));
			Assert.Equal(2, designer.Level);
			Assert.True(((CommandBarCheckBox)Forms.Get<CommandBarMenu>(core, "levelMenu").Items[2]).IsChecked);

			TileSetEntry wall = new TileSetEntry(0x0006);
			wall.Image = Art.GetStatic(0x0006);
			designer.TileCursor = wall;
			// The second wall is placed after ChangeCurrentZ raises the current height, and both
			// land in cell (1, 2) on level 2 with z 27 and 28. The tile count then becomes 16
			// foundation tiles + 2 walls = 18.
			Click(designer, 1, 2, 27);
			designer.ChangeCurrentZ(true);
			Click(designer, 1, 2, 28);
			Assert.Equal(new[] { 27, 28 }, designer.m_Design.Components[1][2][2].Cast<HouseComponent>().Select(c => c.Z));
			Assert.True(designer.m_Design.isModified);
			Assert.Equal("18 Tiles", Status("sbpTiles"));
			// The toolbar's third item is enabled while the design is modified; the save test
			// checks that it is disabled after saving.
			Assert.True(Forms.Get<CommandBar>(core, "toolBar").Items[2].IsEnabled);

			// Selecting, and showing a selection from a piece of another height and hue flag,
			// changes no piece.
			designer.m_Design.Save(Path.GetTempFileName());
			designer.TileCursor = Toolbox.m_SelectTile;
			Click(designer, 1, 2, 28);
			// A click with the select tool at z 28 picks only the upper wall.
			HouseComponent top = (HouseComponent)designer.SelectedHC.Cast<HouseComponent>().Single();
			Assert.True(top.Selected);
			Assert.Equal(28, top.Z);
			Assert.False(designer.m_Design.isModified);
			// Here the lower wall is marked hued and put first in the selection. The check then
			// makes sure that filling the properties from a mixed selection writes nothing back to
			// either piece.
			HouseComponent bottom = (HouseComponent)designer.m_Design.Components[1][2][2][0];
			bottom.Hued = true;
			designer.SelectedHC.Insert(0, bottom);
			Toolbox.UpdateProperties();
			Assert.Equal(new[] { 27, 28 }, designer.m_Design.Components[1][2][2].Cast<HouseComponent>().Select(c => c.Z));
			Assert.False(top.Hued);
			Assert.False(designer.m_Design.isModified);
			designer.SelectedHC.Remove(bottom);
			Toolbox.UpdateProperties();
			// ID 0x0006 is shown as 6, and the position as "x, y".
			Assert.Equal("6", Forms.Get<TextBox>(Toolbox, "TBID").Text);
			Assert.Equal("1, 2", Forms.Get<TextBox>(Toolbox, "TBPos").Text);
			Assert.Equal(2, Forms.Get<ComboBox>(Toolbox, "cbSelTiles").Items.Count);

			// Editing the toolbox controls writes straight to the selected piece.
			Forms.Get<NumericUpDown>(Toolbox, "UDZLevel").Value = 40;
			Assert.Equal(40, top.Z);
			Forms.Get<ComboBox>(Toolbox, "cbHued").SelectedIndex = 0;
			Assert.True(top.Hued);
			Forms.Answer<HuePickerForm>(h =>
			{
				// A mouse move to (13, 7) on the hue picture, followed by a click, picks hue 61,
				// which Hue then holds.
				Forms.Call(h, "PbHuesMouseMove", null, new MouseEventArgs(MouseButtons.None, 0, 13, 7, 0));
				Forms.Call(h, "PbHuesClick", null, EventArgs.Empty);
				h.DialogResult = DialogResult.OK;
			});
			Forms.Call(Toolbox, "BtHueClick", null, EventArgs.Empty);
			Assert.Equal(61, top.Hue);

			designer.TileCursor = Toolbox.m_DestroyTile;
			// Destroying the selected upper wall also drops it from the selection.
			Click(designer, 1, 2, 28);
			Assert.Equal(new[] { 27 }, designer.m_Design.Components[1][2][2].Cast<HouseComponent>().Select(c => c.Z));
			Assert.Empty(designer.SelectedHC);

			// Clear removes every piece, the foundation included.
			designer.Clear();
			Assert.Equal(0, designer.m_Design.CountTiles);
		}

		[Fact]
		public void TheDrawingShowsEachPieceWithItsHue()
		{
			HouseDesigner designer = NewDesign(2, 2, false);
			string plain = Path.GetTempFileName(), hued = Path.GetTempFileName();
			Point middle = Middle(designer, 1, 1, 0);
			designer.RenderBitmap(plain);
			// With no pieces placed, the middle of cell (1, 1) shows the Silver background.
			Assert.Equal(Color.Silver.ToArgb(), new Bitmap(plain).GetPixel(middle.X, middle.Y).ToArgb());

			HouseComponent floor = new HouseComponent(0x0495, 1, 1, 0);
			designer.m_Design.Components[1][1][0].Add(floor);
			designer.RenderPng(plain);
			floor.Hue = 100;
			designer.RenderPng(hued);
			// The art's grey, then the hue's colour of that shade.
			Color grey = new Bitmap(plain).GetPixel(middle.X, middle.Y);
			Assert.Equal(Art.GetStatic(0x0495).GetPixel(22, 22).ToArgb(), grey.ToArgb());
			// Art pixel (22, 22) is the middle of the 44-pixel tile. For a grey pixel with R =
			// 132, the shade is 132 * 31 / 255 = 16, so the hued pixel must be shade 16 of hue
			// 100.
			Assert.Equal(Hues.List[100].GetColor(grey.R * 31 / 255).ToArgb(), new Bitmap(hued).GetPixel(middle.X, middle.Y).ToArgb());
		}

		[Fact]
		public void SavingMarksTheDesignSavedAndSaysSo()
		{
			HouseDesigner designer = NewDesign(3, 3, true);
			Assert.True(Forms.Get<CommandBar>(core, "toolBar").Items[2].IsEnabled);
			string path = Path.GetTempFileName();
			// The path is set before miSave_Click, and the file is read back through HouseDesign.
			// Its 9 tiles are the 3 x 3 foundation.
			designer.m_Design.FilePath = path;
			Forms.Call(core, "miSave_Click", null, EventArgs.Empty);
			Assert.False(designer.m_Design.isModified);
			Assert.Equal(9, new HouseDesign(path).CountTiles);
			Assert.Equal("Design saved to " + path, Status("sbpFileName"));
			Assert.Equal("", Status("sbpModified"));
			Assert.False(Forms.Get<CommandBar>(core, "toolBar").Items[2].IsEnabled);

			// Autosave saves the designs that have a file and are modified.
			designer.m_Design.Components[0][0][1].Add(new HouseComponent(0x0006, 0, 0, 7));
			designer.m_Design.isModified = true;
			// The autosave handler is called directly with null sender and arguments. One added
			// wall gives 10 tiles in the saved file.
			Forms.Call(core, "TIAutoSaveElapsed", null, null);
			Assert.False(designer.m_Design.isModified);
			Assert.Equal(10, new HouseDesign(path).CountTiles);
		}

		[Fact]
		public void ImportingAMultiOpensItInANewDesigner()
		{
			Forms.Answer<MultiForm>(m =>
			{
				Forms.Get<ListBox>(m, "MultiList").SelectedIndex = 0;
				m.DialogResult = DialogResult.OK;
			});
			// The first item of the Import menu is passed as the sender, so the handler gets the
			// item that was clicked.
			Forms.Call(core, "Import_Click", FileButton(0), EventArgs.Empty);
			Assert.Equal("Multi 0", Designer.Text);
			Assert.Equal(115, Designer.m_Design.CountTiles);
			Assert.Equal("115 Tiles", Status("sbpTiles"));
			Assert.True(core.designMenu.IsVisible);
		}

		CommandBarButton FileButton(int tag)
		{
			CommandBarMenu import = Forms.Get<CommandBarMenu>(core, "ImportMenu");
			return (CommandBarButton)import.Items[tag];
		}

		[Fact]
		public void PropertiesRenameTheDesignAndChangeItsFigures()
		{
			HouseDesigner designer = NewDesign(3, 3, false);
			Forms.Answer<NewDesigner>(d =>
			{
				Assert.False(Forms.Get<NumericUpDown>(d, "udWidth").Enabled);
				Assert.Equal(12, (int)Forms.Get<NumericUpDown>(d, "udLockDowns").Value);
				Forms.Get<TextBox>(d, "tbName").Text = "Tower";
				Forms.Get<NumericUpDown>(d, "udBans").Value = 3;
				d.DialogResult = DialogResult.OK;
			});
			designer.DesignProperties();
			Assert.Equal("Tower", designer.Text);
			Assert.Equal(3, designer.m_Design.Bans);
			Assert.Equal(12, designer.m_Design.LockDowns);
		}

		[Fact]
		public void OptionsAreWrittenAndReadBackAtTheNextStart()
		{
			// The dialog reports Bottom as 2, and setting 3 docks the toolbox Right. An Autosave
			// of -1 is the default shown when autosave is off.
			Toolbox.Dock = DockStyle.Bottom;
			Forms.Answer<ConfigDialog>(d =>
			{
				Assert.Equal(2, d.ToolBoxDock);
				Assert.Equal(-1, d.Autosave);
				d.ServerPrefix = "]";
				d.Autosave = 5;
				d.TileSetColor = Color.Red;
				d.ToolBoxDock = 3;
				d.DialogResult = DialogResult.OK;
			});
			Forms.Call(core, "miConfig_Click", null, EventArgs.Empty);
			Assert.Equal(DockStyle.Right, Toolbox.Dock);

			// A second Core reads the config.cfg written by the dialog, so all three options come
			// back.
			Core next = new Core();
			Assert.Equal("]", next.ServerPrefix);
			Assert.Equal(DockStyle.Right, next.m_ToolBox.Dock);
			Assert.Equal(Color.Red.ToArgb(), ((ToolBox)next.m_ToolBox).TileSetColor.ToArgb());
			next.Dispose();

			// Autosave every 0 minutes, as a file may say, is off.
			core.Dispose();
			// BinaryWriter writes the string with a length prefix and each 0 as a four-byte Int32.
			using (BinaryWriter bin = new BinaryWriter(File.Create("config.cfg")))
			{
				bin.Write("[");
				bin.Write(0);
				bin.Write(0);
				bin.Write(0);
			}
			// core is replaced here, so Dispose disposes this new window.
			core = new Core();
			core.Show();
			NewDesign(1, 1, false);
			Assert.False(Forms.Get<System.Timers.Timer>(core, "TIAutoSave").Enabled);
		}

		[Fact]
		public void BuildSendsEveryPieceWithThePrefixAndHue()
		{
			HouseDesigner designer = NewDesign(3, 2, false);
			designer.m_Design.Components[0][1][1].Add(new HouseComponent(0x0006, 0, 1, 20) { Hue = 7 });
			designer.m_Design.Components[2][0][0].Add(new HouseComponent(0x0495, 2, 0, 0));
			StringWriter output = new StringWriter();
			TextWriter console = Console.Out;
			// Console.Out is swapped so the lines written during BuildQuick can be compared. The
			// finally block restores it even if BuildQuick throws.
			Console.SetOut(output);
			try { designer.BuildQuick(); }
			finally { Console.SetOut(console); }
			// The offsets are relative to cell (1, 1) of the 3 by 2 design: (2, 0) gives 1 -1 and
			// (0, 1) gives -1 0. The level 0 piece comes first although it was added second, and
			// only the hued piece gets "set Hue 7".
			Assert.Equal(new[] { "[TileRXYZ 1 -1 1 1 0 Static 0x0495", "[TileRXYZ -1 0 1 1 20 Static 0x0006 set Hue 7" },
				output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
		}

		[Fact]
		public void ATileBackgroundFillsTheView()
		{
			HouseDesigner designer = NewDesign(1, 1, false);
			CommandBarMenu tiles = Forms.Get<CommandBarMenu>(core, "tileBackGroundMenu");
			// The menu names tiles in decimal: 0x0495 is 1173.
			Assert.Equal("1173", tiles.Items[0].Text);
			// PerformClick is internal, so it is invoked by reflection to run the item's Click
			// handlers.
			tiles.Items[0].GetType().GetMethod("PerformClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(tiles.Items[0], null);
			Assert.True(designer.TileBackground);
			Assert.Equal(0x0495, designer.BackgroundTile.BaseIndex);
			string path = Path.GetTempFileName();
			designer.RenderPng(path);
			// The background's pixel at (22, 22) equals the art's pixel at (22, 22), so a
			// background tile starts at the image's top-left corner.
			Assert.Equal(Art.GetStatic(0x0495).GetPixel(22, 22).ToArgb(), new Bitmap(path).GetPixel(22, 22).ToArgb());
		}

		[Fact]
		public void ASetChosenWhileAnotherIsLaidOutReplacesIt()
		{
			NewDesign(1, 1, false);
			TreeView tree = Forms.Get<TreeView>(Toolbox, "treeView");
			PictureBox thumbnails = Forms.Get<PictureBox>(Toolbox, "picTileSet");
			// These are the second and third top-level sets; each node's Tag is its TileSet.
			TileSet floors = (TileSet)tree.Nodes[1].Tag, doors = (TileSet)tree.Nodes[2].Tag;
			Toolbox.SetTileSet(floors, true);
			Control old = thumbnails.Controls[0];

			// BeginInvoke only queues the doors choice. The test relies on it running while the
			// synchronous floors call below lays out its thumbnails, and expects doors to be what
			// remains.
			Toolbox.BeginInvoke(new MethodInvoker(() => Toolbox.SetTileSet(doors, true)));
			Toolbox.SetTileSet(floors, true);
			Assert.True(old.IsDisposed);
			// Each thumbnail's Tag is its entry, in the set's order.
			Assert.Equal(doors.Entries.Cast<object>(), thumbnails.Controls.Cast<Control>().Select(c => c.Tag));
		}

		[Fact]
		public void AboutShowsTheVersion()
		{
			string version = null;
			// VersionText is read inside the answer, while the dialog is still open.
			Forms.Answer<AboutBox>(a => { version = a.VersionText; a.DialogResult = DialogResult.OK; });
			Forms.Call(core, "miAbout_Click", null, EventArgs.Empty);
			Assert.Equal("Release Candidate 13", version);
		}
	}
}
