using System;
using System.Drawing;

namespace AutoTouchDLL
{
	// a touch area of a page, named in the skin
	public class HotSpot
	{
		// constructor
		public HotSpot() { }

		public HotSpot(string name, Rectangle rc)
		{
			_name = name;
			_rc = rc;
		}

		private string _name;
		private Rectangle _rc;
		private Image _imageButtonDown;

		// the hotspot name, as the page's OnMouseUp switches on it
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		// the area of the page that the hotspot covers
		public Rectangle RC
		{
			get { return _rc; }
			set { _rc = value; }
		}

		/// <summary>
		/// Drawn over RC while the hotspot is held; null falls back to the page's pressed image.
		/// </summary>
		public Image ButtonDownImage
		{
			get { return _imageButtonDown; }
			set { _imageButtonDown = value; }
		}
	} // class HotSpot
} // namespace AutoTouchDLL
