using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Ultima
{
	/// <summary>
	/// A house design: its pieces by cell and level (Components[x][y][level]), the height each
	/// level starts at, and the six house figures. Levels counts the LevelZ entries, one more than
	/// the levels, so LevelZ[level + 1] is the top of a level.
	/// </summary>
	public class HouseDesign
	{
		/// <summary>The tile that fills the foundation; toolbox.xml offers it too.</summary>
		public const int FoundationTile = 0x31F4;

		private static string[] Ordinals = { "1st", "2nd", "3rd", "4th", "5th", "6th" };

		public string Name;
		public string FilePath;
		public bool isModified;
		public bool HasFoundation;
		public int UserWidth;
		public int UserHeight;
		public int Levels;
		public int[] LevelZ;
		public string[] LevelNames;
		public ArrayList[][][] Components;

		public int Cost;
		public int Storage;
		public int LockDowns;
		public int CoOwners;
		public int Friends;
		public int Bans;

		public HouseDesign(string name, int width, int height, bool buildFoundation, bool hasFoundation, int levels)
		{
			Name = name;
			Init(width, height, hasFoundation, levels);

			if (buildFoundation)
				ReBuildFoundation();
		}

		/// <summary>
		/// Opens a design saved by Save.
		/// </summary>
		public HouseDesign(string path)
		{
			using (BinaryReader bin = new BinaryReader(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read)))
			{
				Name = bin.ReadString();
				int width = bin.ReadInt32();
				int height = bin.ReadInt32();
				bool hasFoundation = bin.ReadBoolean();
				Init(width, height, hasFoundation, bin.ReadInt32());

				Cost = bin.ReadInt32();
				Storage = bin.ReadInt32();
				LockDowns = bin.ReadInt32();
				CoOwners = bin.ReadInt32();
				Friends = bin.ReadInt32();
				Bans = bin.ReadInt32();

				int count = bin.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					int level = bin.ReadInt32();
					HouseComponent c = new HouseComponent(bin.ReadInt32(), bin.ReadInt32(), bin.ReadInt32(), bin.ReadInt32());
					c.Hue = bin.ReadInt32();
					c.Hued = bin.ReadBoolean();
					Components[c.X][c.Y][level].Add(c);
				}
			}
			FilePath = path;
		}

		private void Init(int width, int height, bool hasFoundation, int levels)
		{
			UserWidth = width;
			UserHeight = height;
			HasFoundation = hasFoundation;
			Levels = levels + 1;

			// With a foundation the first level is 7 high and the floors above it 20; without one
			// every level is 20 high.
			LevelZ = new int[Levels];
			for (int i = 1; i < Levels; i++)
				LevelZ[i] = hasFoundation ? 7 + (i - 1) * 20 : i * 20;

			LevelNames = new string[levels];
			for (int i = 0; i < levels; i++)
				LevelNames[i] = hasFoundation ? (i == 0 ? "Foundation" : Ordinals[i - 1] + " Floor") : Ordinals[i] + " Floor";

			Components = new ArrayList[width][][];
			for (int x = 0; x < width; x++)
			{
				Components[x] = new ArrayList[height][];
				for (int y = 0; y < height; y++)
				{
					Components[x][y] = new ArrayList[levels];
					for (int l = 0; l < levels; l++)
						Components[x][y][l] = new ArrayList();
				}
			}
		}

		public int CountTiles
		{
			get
			{
				int count = 0;
				foreach (HouseComponent c in AllComponents())
					count++;
				return count;
			}
		}

		/// <summary>Every piece, level by level.</summary>
		public IEnumerable AllComponents()
		{
			for (int l = 0; l < Levels - 1; l++)
				for (int x = 0; x < UserWidth; x++)
					for (int y = 0; y < UserHeight; y++)
						foreach (HouseComponent c in Components[x][y][l])
							yield return c;
		}

		/// <summary>The level a height falls in.</summary>
		public int GetLevel(int z)
		{
			int level = 0;
			while (level < Levels - 2 && z >= LevelZ[level + 1])
				level++;
			return level;
		}

		/// <summary>
		/// Refills level 0 with one foundation tile per cell, when the design has a foundation.
		/// </summary>
		public void ReBuildFoundation()
		{
			if (!HasFoundation)
				return;

			for (int x = 0; x < UserWidth; x++)
			{
				for (int y = 0; y < UserHeight; y++)
				{
					Components[x][y][0].Clear();
					Components[x][y][0].Add(new HouseComponent(FoundationTile, x, y, 0));
				}
			}
			isModified = true;
		}

		public void Save(string path)
		{
			using (BinaryWriter bin = new BinaryWriter(new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None)))
			{
				bin.Write(Name);
				bin.Write(UserWidth);
				bin.Write(UserHeight);
				bin.Write(HasFoundation);
				bin.Write(Levels - 1);

				bin.Write(Cost);
				bin.Write(Storage);
				bin.Write(LockDowns);
				bin.Write(CoOwners);
				bin.Write(Friends);
				bin.Write(Bans);

				bin.Write(CountTiles);
				for (int l = 0; l < Levels - 1; l++)
				{
					for (int x = 0; x < UserWidth; x++)
					{
						for (int y = 0; y < UserHeight; y++)
						{
							foreach (HouseComponent c in Components[x][y][l])
							{
								bin.Write(l);
								bin.Write(c.Index);
								bin.Write(c.X);
								bin.Write(c.Y);
								bin.Write(c.Z);
								bin.Write(c.Hue);
								bin.Write(c.Hued);
							}
						}
					}
				}
			}
			FilePath = path;
			isModified = false;
		}

		/// <summary>
		/// Takes the multi's size and tiles, each on the level its Z falls in. Without the
		/// foundation, the tiles below Z 7 are left out and the design has none.
		/// </summary>
		public void LoadMulti(int id, bool foundation)
		{
			MultiComponentList mcl = Multis.Load(id);

			Init(mcl.Width, mcl.Height, foundation, Levels - 1);

			for (int x = 0; x < mcl.Width; x++)
				for (int y = 0; y < mcl.Height; y++)
					foreach (Tile tile in mcl.Tiles[x][y])
						if (foundation || tile.Z >= 7)
							Components[x][y][GetLevel(tile.Z)].Add(new HouseComponent(tile.ID, x, y, tile.Z));

			Name = String.Format("Multi {0}", id);
			isModified = true;
		}

		/// <summary>
		/// Reads a multi text file: a line a tile, "0xID X Y Z Flags", X and Y offsets from the
		/// centre. A tile at Z 7 marks a foundation, as in MultiForm.
		/// </summary>
		public void LoadMultiText(string path)
		{
			ArrayList tiles = new ArrayList();
			int minX = 0, minY = 0, maxX = 0, maxY = 0;
			bool foundation = false;

			foreach (string line in File.ReadAllLines(path))
			{
				string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length < 4)
					continue;

				int[] t = { Convert.ToInt32(parts[0], 16), Int32.Parse(parts[1]), Int32.Parse(parts[2]), Int32.Parse(parts[3]) };
				if (tiles.Count == 0 || t[1] < minX) minX = t[1];
				if (tiles.Count == 0 || t[2] < minY) minY = t[2];
				if (tiles.Count == 0 || t[1] > maxX) maxX = t[1];
				if (tiles.Count == 0 || t[2] > maxY) maxY = t[2];
				foundation |= t[3] == 7;
				tiles.Add(t);
			}

			Init(maxX - minX + 1, maxY - minY + 1, foundation, Levels - 1);

			foreach (int[] t in tiles)
				Components[t[1] - minX][t[2] - minY][GetLevel(t[3])].Add(new HouseComponent(t[0], t[1] - minX, t[2] - minY, t[3]));

			Name = Path.GetFileNameWithoutExtension(path);
			isModified = true;
		}

		/// <summary>
		/// Writes the pieces as a multi text file, the form LoadMultiText reads.
		/// </summary>
		public void ExportText(string path)
		{
			using (StreamWriter writer = new StreamWriter(path))
			{
				foreach (HouseComponent c in AllComponents())
					writer.WriteLine("0x{0:X4} {1} {2} {3} 1", c.Index, c.X - UserWidth / 2, c.Y - UserHeight / 2, c.Z);
			}
		}

		/// <summary>
		/// Writes a script for the game's server: an item class named after the design that, once
		/// added in the world, places every piece as a static item around itself and removes
		/// itself. It carries the six house figures.
		/// </summary>
		public void ExportScript(string path)
		{
			StringBuilder className = new StringBuilder();
			foreach (char ch in Name)
				if (Char.IsLetterOrDigit(ch))
					className.Append(ch);
			if (className.Length == 0 || Char.IsDigit(className[0]))
				className.Insert(0, "House");

			StringBuilder pieces = new StringBuilder();
			foreach (HouseComponent c in AllComponents())
				pieces.AppendFormat("\t\t\t0x{0:X4}, {1}, {2}, {3}, {4},\r\n", c.Index, c.X - UserWidth / 2, c.Y - UserHeight / 2, c.Z, Math.Max(c.Hue, 0));

			string script =
@"using System;
using Server;
using Server.Items;

namespace Server.Items
{
	// The house design ""{1}"".
	public class {0} : Item
	{
		public const int Cost = {2};
		public const int Storage = {3};
		public const int LockDowns = {4};
		public const int CoOwners = {5};
		public const int Friends = {6};
		public const int Bans = {7};

		// Each piece: tile ID, X and Y offset from the centre, Z, hue.
		private static readonly int[] m_Pieces = new int[]
		{
{8}		};

		[Constructable]
		public {0}() : base(0x1F13)
		{
			Name = ""{1}"";
			Movable = false;
			Timer.DelayCall(TimeSpan.Zero, new TimerCallback(Build));
		}

		public {0}(Serial serial) : base(serial)
		{
		}

		// Places every piece as a static item around this item, then removes it.
		private void Build()
		{
			if (Deleted || Map == null || Map == Map.Internal)
				return;

			for (int i = 0; i < m_Pieces.Length; i += 5)
			{
				Static piece = new Static(m_Pieces[i]);
				piece.Hue = m_Pieces[i + 4];
				piece.MoveToWorld(new Point3D(X + m_Pieces[i + 1], Y + m_Pieces[i + 2], Z + m_Pieces[i + 3]), Map);
			}
			Delete();
		}

		public override void Serialize(GenericWriter writer)
		{
			base.Serialize(writer);
			writer.Write((int)0);
		}

		public override void Deserialize(GenericReader reader)
		{
			base.Deserialize(reader);
			reader.ReadInt();
		}
	}
}
";
			object[] values = { className, Name.Replace("\\", "\\\\").Replace("\"", "\\\""), Cost, Storage, LockDowns, CoOwners, Friends, Bans, pieces };
			for (int i = values.Length - 1; i >= 0; i--)
				script = script.Replace("{" + i + "}", values[i].ToString());

			File.WriteAllText(path, script);
		}
	}
}
