using System;

namespace Ultima
{
	/// <summary>
	/// One placed piece of a design: its tile ID (Index), cell, height and hue. A Hue of -1 is
	/// none; otherwise it is an index into Hues.List.
	/// </summary>
	public class HouseComponent
	{
		public int Index;
		public int X;
		public int Y;
		public int Z;
		public int Hue = -1;
		public bool Hued;
		public bool Selected;

		public HouseComponent(int index, int x, int y, int z)
		{
			Index = index;
			X = x;
			Y = y;
			Z = z;
		}
	}
}
