using System;
using System.Drawing;
using System.Windows.Forms;

namespace AutoTouchDLL
{
	/// <summary>
	/// Modal menu of large touch buttons, one per entry of MenuItems, with a Cancel button under
	/// them. ShowDialog gives OK with ClickedItem set when an item is pressed, and Cancel otherwise.
	/// </summary>
	public class TouchMenu : System.Windows.Forms.Form
	{
		// The AnimateWindow flags honoured in ShowFlags: slide, from bottom to top.
		private const uint AW_VER_NEGATIVE = 0x00000008;
		private const uint AW_SLIDE = 0x00040000;

		// Ten ticks of 20 ms slide the menu into place in about 200 ms.
		private const int SLIDE_STEPS = 10;

		private const int ITEM_HEIGHT = 56;
		private const int ITEM_GAP = 8;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelCaption;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Timer timerSlide;

		private string[] _rgstrItems;
		private bool[] _rgbEnabled;
		private uint _uShowFlags;
		private int _iClickedItem = -1;

		// Slide from _iSlideFrom to _iSlideTo, _iSlideStep of SLIDE_STEPS done.
		private int _iSlideFrom;
		private int _iSlideTo;
		private int _iSlideStep;

		public TouchMenu()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.labelCaption = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.timerSlide = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// labelCaption
			// 
			this.labelCaption.Font = new System.Drawing.Font("Arial Black", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelCaption.Location = new System.Drawing.Point(8, 8);
			this.labelCaption.Name = "labelCaption";
			this.labelCaption.Size = new System.Drawing.Size(400, 40);
			this.labelCaption.TabIndex = 0;
			this.labelCaption.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Font = new System.Drawing.Font("Arial Black", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonCancel.Location = new System.Drawing.Point(8, 56);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(400, 56);
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Cancel";
			// 
			// timerSlide
			// 
			this.timerSlide.Interval = 20;
			this.timerSlide.Tick += new System.EventHandler(this.OnSlideTick);
			// 
			// TouchMenu
			// 
			this.BackColor = ControllingForm.colorBackground;
			this.ForeColor = ControllingForm.colorForeground;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(416, 120);
			this.ControlBox = false;
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.labelCaption);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TouchMenu";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Menu";
			this.TopMost = true;
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Builds the item buttons, sizes the menu to them and centres it on the screen; with
		/// slide and bottom-to-top in ShowFlags it starts below the screen and moves up into place.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			int y = labelCaption.Bottom + ITEM_GAP;
			if (_rgstrItems != null)
			{
				for (int i = 0; i < _rgstrItems.Length; i++)
				{
					Button button = new Button();
					button.Font = buttonCancel.Font;
					button.Location = new Point(buttonCancel.Left, y);
					button.Size = buttonCancel.Size;
					button.TabIndex = i + 2;
					button.Tag = i;
					button.Text = _rgstrItems[i];
					// Items without a flag of their own stay enabled; extra flags are ignored.
					button.Enabled = _rgbEnabled == null || i >= _rgbEnabled.Length || _rgbEnabled[i];
					button.Click += new System.EventHandler(this.OnItemClick);
					Controls.Add(button);
					y += ITEM_HEIGHT + ITEM_GAP;
				}
			}
			buttonCancel.Top = y;
			ClientSize = new Size(ClientSize.Width, buttonCancel.Bottom + ITEM_GAP);

			Rectangle rectScreen = Screen.PrimaryScreen.WorkingArea;
			Location = new Point(rectScreen.Left + (rectScreen.Width - Width) / 2, rectScreen.Top + (rectScreen.Height - Height) / 2);
			if ((_uShowFlags & AW_SLIDE) != 0 && (_uShowFlags & AW_VER_NEGATIVE) != 0)
			{
				_iSlideTo = Top;
				_iSlideFrom = rectScreen.Bottom;
				_iSlideStep = 0;
				Top = _iSlideFrom;
				timerSlide.Start();
			}

			base.OnLoad(e);
		}

		private void OnSlideTick(object sender, System.EventArgs e)
		{
			// The last step lands exactly on the resting place.
			_iSlideStep++;
			Top = _iSlideFrom + (_iSlideTo - _iSlideFrom) * _iSlideStep / SLIDE_STEPS;
			if (_iSlideStep >= SLIDE_STEPS)
				timerSlide.Stop();
		}

		private void OnItemClick(object sender, System.EventArgs e)
		{
			_iClickedItem = (int) ((Button) sender).Tag;
			DialogResult = System.Windows.Forms.DialogResult.OK;
			Close();
		}

		protected override void OnTextChanged(EventArgs e)
		{
			// The menu has no title bar, so the caption label shows the text.
			labelCaption.Text = Text;
			base.OnTextChanged(e);
		}

		public string[] MenuItems
		{
			get
			{
				return _rgstrItems;
			}
			set
			{
				_rgstrItems = value;
			}
		}

		/// <summary>
		/// One flag per entry of MenuItems, read when the menu is shown.
		/// </summary>
		public bool[] EnableItems
		{
			get
			{
				return _rgbEnabled;
			}
			set
			{
				_rgbEnabled = value;
			}
		}

		/// <summary>
		/// Win32 AnimateWindow flags; only slide (0x00040000) with bottom to top (0x00000008) is
		/// acted on, without calling Win32.
		/// </summary>
		public uint ShowFlags
		{
			get
			{
				return _uShowFlags;
			}
			set
			{
				_uShowFlags = value;
			}
		}

		/// <summary>
		/// Index into MenuItems of the item pressed, or -1 when none was.
		/// </summary>
		public int ClickedItem
		{
			get
			{
				return _iClickedItem;
			}
		}
	}
}
