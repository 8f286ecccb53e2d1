// Stand-in for the game client's SDK (namespace Ultima), which no registry serves: a small working
// replacement that reads the client's own file formats (art, hues, multis) from the folder that
// ClientFiles.Folder names, and a Client class standing in for the running game client.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Ultima
{
	public static class ClientFiles
	{
		/// <summary>
		/// The folder of the client's files: the ULTIMA_FILES environment variable, else the
		/// "client" folder beside the program.
		/// </summary>
		public static string Folder = Environment.GetEnvironmentVariable("ULTIMA_FILES")
			?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "client");

		internal static string GetPath(string name) { return Path.Combine(Folder, name); }

		/// <summary>A 16-bit 0RRRRRGGGGGBBBBB colour as a Color.</summary>
		internal static Color ToColor(int c)
		{
			return Color.FromArgb(((c >> 10) & 31) * 255 / 31, ((c >> 5) & 31) * 255 / 31, (c & 31) * 255 / 31);
		}
	}

	/// <summary>An index file of 12-byte entries over its data file.</summary>
	public class FileIndex
	{
		private int[] m_Offsets, m_Lengths;
		private BinaryReader m_Reader;
		public Stream Stream { get { return m_Reader.BaseStream; } }

		public FileIndex(string idxFile, string mulFile)
		{
			byte[] idx = File.ReadAllBytes(ClientFiles.GetPath(idxFile));
			m_Offsets = new int[idx.Length / 12];
			m_Lengths = new int[idx.Length / 12];
			for (int i = 0; i < m_Offsets.Length; i++)
			{
				m_Offsets[i] = BitConverter.ToInt32(idx, i * 12);
				m_Lengths[i] = BitConverter.ToInt32(idx, i * 12 + 4);
			}
			m_Reader = new BinaryReader(File.OpenRead(ClientFiles.GetPath(mulFile)));
		}

		/// <summary>The reader placed at the entry's data, or null when the entry is absent.</summary>
		public BinaryReader Seek(int index, out int length)
		{
			length = 0;
			if (index < 0 || index >= m_Offsets.Length || m_Offsets[index] < 0 || m_Lengths[index] <= 0)
				return null;
			length = m_Lengths[index];
			Stream.Seek(m_Offsets[index], SeekOrigin.Begin);
			return m_Reader;
		}
	}

	public static class Art
	{
		private static FileIndex m_Index;
		private static Hashtable m_Cache = new Hashtable();

		/// <summary>The static tile's image, or null when the client has none.</summary>
		public static Bitmap GetStatic(int id)
		{
			if (m_Cache.ContainsKey(id))
				return (Bitmap)m_Cache[id];
			if (m_Index == null)
				m_Index = new FileIndex("artidx.mul", "art.mul");

			int length;
			BinaryReader bin = m_Index.Seek(0x4000 + id, out length);
			Bitmap bmp = null;
			if (bin != null)
			{
				bin.ReadInt32();
				int width = bin.ReadUInt16(), height = bin.ReadUInt16();
				int[] rows = new int[height];
				for (int y = 0; y < height; y++)
					rows[y] = bin.ReadUInt16();
				long start = bin.BaseStream.Position;

				bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
				for (int y = 0; y < height; y++)
				{
					bin.BaseStream.Seek(start + rows[y] * 2, SeekOrigin.Begin);
					int x = 0;
					while (true)
					{
						int skip = bin.ReadUInt16(), run = bin.ReadUInt16();
						if (skip + run == 0)
							break;
						x += skip;
						for (int i = 0; i < run; i++)
							bmp.SetPixel(x++, y, ClientFiles.ToColor(bin.ReadUInt16()));
					}
				}
			}
			m_Cache[id] = bmp;
			return bmp;
		}
	}

	public class Hue
	{
		public int Index;
		public string Name;
		/// <summary>The 32 shades, darkest first, then the table start and end colours.</summary>
		public int[] Colors = new int[34];

		public Color GetColor(int shade) { return ClientFiles.ToColor(Colors[shade]); }

		/// <summary>
		/// A copy of the art with this hue: each pixel takes the hue's colour of its grey level;
		/// with onlyGrey, pixels whose red, green and blue differ keep their colour.
		/// </summary>
		public Bitmap ApplyTo(Bitmap art, bool onlyGrey)
		{
			Bitmap bmp = new Bitmap(art);
			for (int y = 0; y < bmp.Height; y++)
			{
				for (int x = 0; x < bmp.Width; x++)
				{
					Color c = bmp.GetPixel(x, y);
					int r = c.R * 31 / 255, g = c.G * 31 / 255, b = c.B * 31 / 255;
					if (c.A == 0 || (onlyGrey && (r != g || g != b)))
						continue;
					bmp.SetPixel(x, y, GetColor((r + g + b) / 3));
				}
			}
			return bmp;
		}
	}

	public static class Hues
	{
		/// <summary>Every hue of hues.mul, in file order.</summary>
		public static readonly Hue[] List = Load();

		private static Hue[] Load()
		{
			byte[] data = File.ReadAllBytes(ClientFiles.GetPath("hues.mul"));
			ArrayList list = new ArrayList();
			for (int block = 0; block + 708 <= data.Length; block += 708)
			{
				for (int h = 0; h < 8; h++)
				{
					int pos = block + 4 + h * 88;
					Hue hue = new Hue();
					hue.Index = list.Count;
					for (int i = 0; i < 34; i++)
						hue.Colors[i] = BitConverter.ToUInt16(data, pos + i * 2);
					hue.Name = System.Text.Encoding.ASCII.GetString(data, pos + 68, 20).TrimEnd('\0');
					list.Add(hue);
				}
			}
			return (Hue[])list.ToArray(typeof(Hue));
		}
	}

	public struct Tile
	{
		private int m_ID, m_Z;
		public Tile(int id, int z) { m_ID = id; m_Z = z; }
		public int ID { get { return m_ID; } }
		public int Z { get { return m_Z; } }
	}

	public class MultiComponentList
	{
		private Tile[][][] m_Tiles;
		public Tile[][][] Tiles { get { return m_Tiles; } }
		public int Width { get { return m_Tiles.Length; } }
		public int Height { get { return m_Tiles.Length > 0 ? m_Tiles[0].Length : 0; } }

		/// <summary>Reads count records of tile ID, X, Y, Z and flags; X and Y are offsets from the centre.</summary>
		internal MultiComponentList(BinaryReader bin, int count)
		{
			int[] ids = new int[count], xs = new int[count], ys = new int[count], zs = new int[count];
			int minX = 0, minY = 0, maxX = -1, maxY = -1;
			for (int i = 0; i < count; i++)
			{
				ids[i] = bin.ReadUInt16();
				xs[i] = bin.ReadInt16();
				ys[i] = bin.ReadInt16();
				zs[i] = bin.ReadInt16();
				bin.ReadInt32();
				if (i == 0 || xs[i] < minX) minX = xs[i];
				if (i == 0 || ys[i] < minY) minY = ys[i];
				if (i == 0 || xs[i] > maxX) maxX = xs[i];
				if (i == 0 || ys[i] > maxY) maxY = ys[i];
			}

			ArrayList[][] cells = new ArrayList[maxX - minX + 1][];
			for (int x = 0; x < cells.Length; x++)
			{
				cells[x] = new ArrayList[maxY - minY + 1];
				for (int y = 0; y < cells[x].Length; y++)
					cells[x][y] = new ArrayList();
			}
			for (int i = 0; i < count; i++)
				cells[xs[i] - minX][ys[i] - minY].Add(new Tile(ids[i], zs[i]));

			m_Tiles = new Tile[cells.Length][][];
			for (int x = 0; x < cells.Length; x++)
			{
				m_Tiles[x] = new Tile[cells[x].Length][];
				for (int y = 0; y < cells[x].Length; y++)
					m_Tiles[x][y] = (Tile[])cells[x][y].ToArray(typeof(Tile));
			}
		}

		/// <summary>The multi drawn from its tiles' art, as the client draws it, or null when it has no tiles.</summary>
		public Bitmap GetImage()
		{
			ArrayList places = new ArrayList();
			int minLeft = int.MaxValue, minTop = int.MaxValue, maxRight = int.MinValue, maxBottom = int.MinValue;
			for (int x = 0; x < Width; x++)
			{
				for (int y = 0; y < Height; y++)
				{
					foreach (Tile tile in m_Tiles[x][y])
					{
						Bitmap art = Art.GetStatic(tile.ID);
						if (art == null)
							continue;
						int left = (x - y) * 22 + 22 - art.Width / 2;
						int top = (x + y) * 22 + 44 - tile.Z * 4 - art.Height;
						places.Add(new object[] { (x + y) * 1000 + tile.Z, art, new Point(left, top) });
						minLeft = Math.Min(minLeft, left);
						minTop = Math.Min(minTop, top);
						maxRight = Math.Max(maxRight, left + art.Width);
						maxBottom = Math.Max(maxBottom, top + art.Height);
					}
				}
			}
			if (places.Count == 0)
				return null;

			// Stable order by x + y, then z.
			object[][] sorted = (object[][])places.ToArray(typeof(object[]));
			int[] keys = new int[sorted.Length];
			for (int i = 0; i < keys.Length; i++)
				keys[i] = (int)sorted[i][0] * 10000 + i;
			Array.Sort(keys, sorted);

			Bitmap bmp = new Bitmap(maxRight - minLeft, maxBottom - minTop, PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				foreach (object[] place in sorted)
				{
					Point p = (Point)place[2];
					g.DrawImage((Bitmap)place[1], p.X - minLeft, p.Y - minTop);
				}
			}
			return bmp;
		}
	}

	public static class Multis
	{
		private static FileIndex m_FileIndex;
		public static FileIndex FileIndex
		{
			get
			{
				if (m_FileIndex == null)
					m_FileIndex = new FileIndex("multi.idx", "multi.mul");
				return m_FileIndex;
			}
		}

		/// <summary>The multi's tiles; an empty list when the multi is absent.</summary>
		public static MultiComponentList Load(int id)
		{
			int length;
			BinaryReader bin = FileIndex.Seek(id, out length);
			return new MultiComponentList(bin, bin == null ? 0 : length / 12);
		}
	}

	/// <summary>
	/// Stand-in for the running game client, which these machines lack: it prints each line of
	/// text it is given instead of typing it into the game.
	/// </summary>
	public static class Client
	{
		public static void SendText(string text)
		{
			Console.WriteLine(text);
		}
	}
}
