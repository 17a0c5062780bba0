/*
 * Stores Page objects in insertion order in an array that grows by ten slots when full, and finds
 * them by position or by case-insensitive name.
 */
using System;
using System.Collections.Generic;

namespace AutoTouchDLL
{
	public class Pages
	{
		private int _count;

		private Page[] _rgPage;

		public Pages()
		{
			_count = 0;
			_rgPage = new Page[10];
		}

		public int length
		{
			get { return _count; }
		}

		public Page this[int n]
		{
			get { return _rgPage[n]; }
		}

		public Page this[string str]
		{
			get
			{
				for (int i = 0; i < _count; i++)
				{
					// With duplicate names, the earliest-added page wins; no match returns null.
					if (String.Compare(_rgPage[i].Name, str, true) == 0)
					{ return _rgPage[i]; }
				}
				return null;
			}
		}

		public int Add(Page page)
		{
			if (_count >= _rgPage.Length)
			{
				Page[] rgNew = new Page[_rgPage.Length + 10];
				_rgPage.CopyTo(rgNew, 0);
				_rgPage = rgNew;
			}
			_rgPage[_count] = page;

			// Returns the new page's index, then increments the count.
			return _count++;
		}
	}
} // namespace AutoTouchDLL
