using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace AutoTouchDLL
{
	/// <summary>
	/// Base of every page: the main screen, the settings page and the plug-in pages. It holds the
	/// page's hotspots and the skin properties all pages share, and gives the player hooks that a
	/// page with a player overrides.
	/// </summary>
	public class ATBase : System.Windows.Forms.Form
	{
		protected string _strFormName;
		protected System.ComponentModel.IContainer components;
		protected ControllingForm _controlForm;
		protected HotSpots _hotspots = new HotSpots();
		// The hotspot last pressed; it stays set after the finger lifts so that OnMouseUp
		// overrides can read it.
		protected HotSpot _hotspotOn;
		// Drawn over a held hotspot that has no ButtonDownImage of its own.
		protected string strFilePressedImage;

		private string _strFileBackground;
		private Image _imagePressed;
		private bool _bPressed;

		// The main screen is handed the hub this way, as it gets no InitForm.
		public ControllingForm Controlling
		{
			set { _controlForm = value; }
		}

		public virtual void InitForm(ControllingForm control)
		{
			_controlForm = control;
		}

		// Name of this page's section in the skin.
		public virtual string SkinningName
		{
			get { return _strFormName; }
		}

		#region Skinning
		/// <summary>
		/// Takes the shared properties only; pages that read more call this first and end with
		/// their own SkinChange.
		/// </summary>
		public virtual void ParseSkin(XmlNode nodePage)
		{
			for (XmlNode n = nodePage.FirstChild; n != null; n = n.NextSibling)
			{
				ParseBaseFormProps(n);
			}
		}

		/// <summary>
		/// Claims the nodes every page shares: Background (image, color), Foreground (color) and
		/// Pressed (image). Colours take effect at once; images load in SkinChange.
		/// </summary>
		public bool ParseBaseFormProps(XmlNode node)
		{
			XmlAttribute a;
			if (String.Compare(node.Name, "Background", true) == 0)
			{
				if ((a = node.Attributes["image"]) != null)
					_strFileBackground = a.InnerText;
				if ((a = node.Attributes["color"]) != null)
					BackColor = (Color)new ColorConverter().ConvertFromInvariantString(a.InnerText);
			}
			else if (String.Compare(node.Name, "Foreground", true) == 0)
			{
				if ((a = node.Attributes["color"]) != null)
					ForeColor = (Color)new ColorConverter().ConvertFromInvariantString(a.InnerText);
			}
			else if (String.Compare(node.Name, "Pressed", true) == 0)
			{
				if ((a = node.Attributes["image"]) != null)
					strFilePressedImage = a.InnerText;
			}
			else
				return false;
			return true;
		}

		public virtual void SkinChange()
		{
			if (_strFileBackground != null)
				BackgroundImage = Image.FromFile(_strFileBackground);
			if (strFilePressedImage != null)
				_imagePressed = Image.FromFile(strFilePressedImage);
			Invalidate(true);
		}
		#endregion

		#region Touch handling
		protected void OnMouseDown(object sender, MouseEventArgs e)
		{
			_hotspotOn = null;
			for (int i = 0; i < _hotspots.length; i++)
			{
				if (_hotspots[i].Name != null && _hotspots[i].RC.Contains(e.X, e.Y))
				{
					_hotspotOn = _hotspots[i];
					_bPressed = true;
					Invalidate(_hotspotOn.RC);
					break;
				}
			}
		}

		protected void OnMouseUp(object sender, MouseEventArgs e)
		{
			if (_bPressed)
			{
				_bPressed = false;
				Invalidate(_hotspotOn.RC);
				Update();
			}
		}

		// Pages whose designer code does not wire MouseUp still lose the pressed look.
		protected override void OnMouseUp(MouseEventArgs e)
		{
			OnMouseUp(this, e);
			base.OnMouseUp(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (_bPressed)
			{
				Image image = _hotspotOn.ButtonDownImage != null ? _hotspotOn.ButtonDownImage : _imagePressed;
				if (image != null)
					e.Graphics.DrawImage(image, _hotspotOn.RC);
			}
		}

		protected void OnKeyUp(object sender, KeyEventArgs e)
		{
		}

		protected virtual void OnActivate(object sender, EventArgs e)
		{
		}

		protected virtual void OnDeactivate(object sender, EventArgs e)
		{
		}
		#endregion

		#region Player hooks, overridden by a page that has a player
		public virtual void OnPushPause() { }
		public virtual void OnPopPlayState() { }
		public virtual void OnClickPlayPause() { }
		public virtual void OnClickPrevious() { }
		public virtual void OnClickNext() { }
		public virtual void OnClickShuffle() { }
		public virtual void OnClickMute() { }
		public virtual void OnMusicVolumeChange(object sender, int newvolume) { }

		public virtual int Volume
		{
			get { return 0; }
			set { }
		}
		#endregion
	}
} // namespace AutoTouchDLL
