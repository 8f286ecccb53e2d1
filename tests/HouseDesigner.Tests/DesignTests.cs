/*
 * Tests HouseDesign end to end: level heights and names, saving and reopening, importing multis
 * from game data and from exported text, exporting a server script, and loading the toolbox XML
 * into a tree view. Each test builds a design, runs one operation and compares results. Pieces
 * gives a design an order-free fingerprint, so two designs can be compared. The multi and toolbox
 * counts hold only for the multi 0 and 2 data and Internal/toolbox.xml these tests read.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Ultima.Tests
{
	public class DesignTests
	{
		/// <summary>
		/// A fresh GUID in front of the name keeps runs from colliding; the name is a suffix, so
		/// Temp("house.txt") gives "&lt;guid&gt;house.txt", whose name without extension is
		/// "&lt;guid&gt;house".
		/// </summary>
		static string Temp(string name) { return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + name); }

		static string Pieces(HouseDesign d)
		{
			return string.Join(";", d.AllComponents().Cast<HouseComponent>()
				.Select(c => string.Format("{0}:{1},{2},{3}@{4} h{5}{6}", c.Index, c.X, c.Y, c.Z, d.GetLevel(c.Z), c.Hue, c.Hued)).OrderBy(s => s));
		}

		[Fact]
		public void LevelsFollowTheFoundation()
		{
			// With a foundation, five floors give six heights: 0, then 7, then steps of 20. The
			// foundation fills 3×2 = 6 tiles. GetLevel gives 0 below 7 and 1 from 7 to 26, and it
			// caps at 4, so both 87 and 200 map to 4.
			HouseDesign with = new HouseDesign("a", 3, 2, true, true, 5);
			Assert.Equal(6, with.Levels);
			Assert.Equal(new[] { 0, 7, 27, 47, 67, 87 }, with.LevelZ);
			Assert.Equal(new[] { "Foundation", "1st Floor", "2nd Floor", "3rd Floor", "4th Floor" }, with.LevelNames);
			Assert.Equal(6, with.CountTiles);
			Assert.All(with.AllComponents().Cast<HouseComponent>(), c => Assert.Equal(HouseDesign.FoundationTile, c.Index));
			Assert.Equal(new[] { 0, 0, 1, 1, 4, 4 }, new[] { 0, 6, 7, 26, 87, 200 }.Select(with.GetLevel));

			// Without a foundation, heights step by 20 from 0, names start at the 1st floor so
			// index 4 is "5th Floor", and no tiles are placed.
			HouseDesign without = new HouseDesign("b", 3, 2, true, false, 5);
			Assert.Equal(new[] { 0, 20, 40, 60, 80, 100 }, without.LevelZ);
			Assert.Equal("5th Floor", without.LevelNames[4]);
			Assert.Equal(0, without.CountTiles);
		}

		[Fact]
		public void ASavedDesignOpensAsItWas()
		{
			HouseDesign d = new HouseDesign("My House", 4, 3, true, true, 5);
			HouseComponent wall = new HouseComponent(0x0006, 3, 2, 9) { Hue = 12, Hued = true };
			// Components is indexed [x][y][level]; Z 9 is level 1, matching the wall's own X and
			// Y.
			d.Components[3][2][1].Add(wall);
			d.Cost = 1; d.Storage = 2; d.LockDowns = 3; d.CoOwners = 4; d.Friends = 5; d.Bans = 6;
			string path = Temp(".uoh");
			// Saving records the path and clears the modified flag.
			d.Save(path);
			Assert.Equal(path, d.FilePath);
			Assert.False(d.isModified);

			HouseDesign opened = new HouseDesign(path);
			Assert.Equal(Pieces(d), Pieces(opened));
			Assert.Contains(wall.Index, opened.Components[3][2][1].Cast<HouseComponent>().Select(c => c.Index));
			Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, new[] { opened.Cost, opened.Storage, opened.LockDowns, opened.CoOwners, opened.Friends, opened.Bans });
			Assert.Equal(new object[] { "My House", 4, 3, true, path }, new object[] { opened.Name, opened.UserWidth, opened.UserHeight, opened.HasFoundation, opened.FilePath });
		}

		[Fact]
		public void MultisImportOnTheirLevelsWithAndWithoutFoundation()
		{
			HouseDesign d = new HouseDesign("", 1, 1, false, false, 5);
			// Loading a multi replaces the name, size and foundation flag. Multi 0 holds 115
			// tiles, split 49/41/25 across levels 0 to 2.
			d.LoadMulti(0, true);
			Assert.Equal("Multi 0", d.Name);
			Assert.Equal(7, d.UserWidth);
			Assert.True(d.HasFoundation);
			Assert.Equal(115, d.CountTiles);
			Assert.Equal(49, d.Components.SelectMany(c => c).Sum(cell => cell[0].Count));
			Assert.Equal(41, d.Components.SelectMany(c => c).Sum(cell => cell[1].Count));
			Assert.Equal(25, d.Components.SelectMany(c => c).Sum(cell => cell[2].Count));
			Assert.Equal(0x0675, ((HouseComponent)d.Components[3][5][1][1]).Index);

			// Without a foundation the 49 level-0 pieces go, and the rest move down one level: 41
			// + 25 = 66.
			d.LoadMulti(0, false);
			Assert.False(d.HasFoundation);
			Assert.Equal(66, d.CountTiles);
			Assert.Equal(41, d.Components.SelectMany(c => c).Sum(cell => cell[0].Count));
			Assert.Equal(25, d.Components.SelectMany(c => c).Sum(cell => cell[1].Count));

			d.LoadMulti(2, false);
			Assert.Equal(4, d.UserHeight);
			Assert.Equal(16, d.CountTiles);
			Assert.Equal(16, d.Components.SelectMany(c => c).Sum(cell => cell[1].Count));
		}

		[Fact]
		public void AnExportedMultiTextImportsBackToTheSamePieces()
		{
			// Each exported line holds a hex index, then offsets from the centre; on the 7-wide
			// house the corner is -3.
			HouseDesign d = new HouseDesign("", 1, 1, false, false, 5);
			d.LoadMulti(0, true);
			string path = Temp("house.txt");
			d.ExportText(path);
			Assert.Contains("0x31F4 -3 -3 0 1", File.ReadAllLines(path));

			HouseDesign back = new HouseDesign("", 1, 1, false, false, 5);
			// Text import takes the design name from the file name.
			back.LoadMultiText(path);
			Assert.Equal(Path.GetFileNameWithoutExtension(path), back.Name);
			Assert.Equal(7, back.UserWidth);
			Assert.True(back.HasFoundation);
			Assert.Equal(Pieces(d), Pieces(back));
		}

		[Fact]
		public void TheScriptNamesTheClassAndPlacesEachPiece()
		{
			// The class name keeps only the letters and digits of the name behind "House", while
			// the Name literal escapes the quotes.
			HouseDesign d = new HouseDesign("1 Big \"House\"!", 3, 3, false, false, 5);
			d.Components[0][2][1].Add(new HouseComponent(0x0006, 0, 2, 20) { Hue = 5 });
			d.Components[1][1][0].Add(new HouseComponent(0x0495, 1, 1, 0));
			d.Bans = 9;
			string path = Temp(".cs");
			d.ExportScript(path);
			string script = File.ReadAllText(path);
			Assert.Contains("public class House1BigHouse : Item", script);
			Assert.Contains("Name = \"1 Big \\\"House\\\"!\";", script);
			// Positions are written relative to the centre of the 3×3 design, so cell 0,2 becomes
			// -1,1 and cell 1,1 becomes 0,0, followed by Z and hue.
			Assert.Contains("0x0006, -1, 1, 20, 5,", script);
			Assert.Contains("0x0495, 0, 0, 0, 0,", script);
			Assert.Contains("public const int Bans = 9;", script);
			Assert.Contains("new Static(m_Pieces[i])", script);
		}

		[Fact]
		public void TheToolboxFileLoadsIntoATreeOfSetsWithTheirEntries()
		{
			// Each root entry becomes a top node whose Tag is its TileSet. Every top set and its
			// entries must have an image, and every background entry must be marked UseAsBack.
			TileSet root = new TileSet(null);
			TreeView tree = new TreeView();
			root.LoadFromXml("Internal/toolbox.xml", tree);
			Assert.Equal(root.Entries.Count, tree.Nodes.Count);
			TileSet walls = (TileSet)tree.Nodes[0].Tag;
			Assert.Equal("Walls", walls.Name);
			Assert.Equal("Stone Walls", ((TileSet)tree.Nodes[0].Nodes[0].Tag).Name);
			Assert.Equal(0x0006, ((TileSetEntry)((TileSet)walls.Entries[0]).Entries[0]).BaseIndex);
			foreach (TreeNode node in tree.Nodes)
			{
				TileSet set = (TileSet)node.Tag;
				Assert.NotNull(set.Image);
				Assert.All(set.Entries.OfType<TileSetEntry>(), e => Assert.NotNull(e.Image));
			}
			Assert.True(((TileSetEntry)((TileSet)tree.Nodes[tree.Nodes.Count - 1].Tag).Entries[0]).Destroy);
			Assert.Contains(HouseDesign.FoundationTile, root.Backgrounds.Cast<TileSetEntry>().Select(e => e.BaseIndex));
			Assert.All(root.Backgrounds.Cast<TileSetEntry>(), e => Assert.True(e.UseAsBack));
		}
	}
}
