using System;

namespace AutoTouchDLL
{
	public class HotSpots
	{
		private int _count;

		private HotSpot[] _rgHotSpot;

		public HotSpots()
		{
			_count = 0;
			_rgHotSpot = new HotSpot[10];
		}

		public int length
		{
			get { return _count; }
		}

		/// <summary>
		/// Only indexes below length hold added hotspots.
		/// </summary>
		public HotSpot this[int n]
		{
			get { return _rgHotSpot[n]; }
		}

		/// <summary>
		/// Case-insensitive, like Pages; no match yields null.
		/// </summary>
		public HotSpot this[string str]
		{
			get
			{
				for (int i = 0; i < _count; i++)
				{
					if (String.Compare(_rgHotSpot[i].Name, str, true) == 0)
					{ return _rgHotSpot[i]; }
				}
				return null;
			}
		}

		/// <summary>
		/// Grows ten slots at a time: the eleventh Add copies into a 20-slot array. Returns the
		/// index the hotspot was stored at.
		/// </summary>
		public int Add(HotSpot hs)
		{
			if (_count >= _rgHotSpot.Length)
			{
				HotSpot[] rgNew = new HotSpot[_rgHotSpot.Length + 10];
				_rgHotSpot.CopyTo(rgNew, 0);
				_rgHotSpot = rgNew;
			}
			_rgHotSpot[_count] = hs;

			return _count++;
		}
	}
} // namespace AutoTouchDLL
