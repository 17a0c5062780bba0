using System;
using System.Drawing;
using System.Windows.Forms;

namespace AutoTouchDLL
{
	/// <summary>
	/// On-screen keyboard of touch buttons: digits, letters, Space, Back and Enter. Each key that
	/// changes the text raises TextChange with the whole new text; Enter raises OnEnterPressed.
	/// </summary>
	public class TouchKeyboard : System.Windows.Forms.UserControl
	{
		public delegate void TextChangedEvent(object sender, string newText);

		public event TextChangedEvent TextChange;
		public event EventHandler OnEnterPressed;

		// Character keys, one string per row; each key types its own label.
		private static readonly string[] _rgstrRows = {"1234567890", "QWERTYUIOP", "ASDFGHJKL", "ZXCVBNM"};

		// Keys are 62 x 66 on a pitch of 67 x 72: ten keys across, clear of KeyScreen's arrows, and
		// five rows down.
		private const int KEY_PITCH_X = 67;
		private const int KEY_PITCH_Y = 72;
		private const int KEY_GAP = 5;
		private const int KEY_GAP_Y = 6;

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button buttonBack;
		private System.Windows.Forms.Button buttonSpace;
		private System.Windows.Forms.Button buttonEnter;

		private string _strText = "";

		public TouchKeyboard()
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
			this.buttonBack = new System.Windows.Forms.Button();
			this.buttonSpace = new System.Windows.Forms.Button();
			this.buttonEnter = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// character keys; rows after the first two are indented by half a key
			// 
			for (int iRow = 0; iRow < _rgstrRows.Length; iRow++)
			{
				int x = (iRow < 2) ? 0 : (iRow - 1) * KEY_PITCH_X / 2;
				foreach (char c in _rgstrRows[iRow])
				{
					System.Windows.Forms.Button buttonKey = new System.Windows.Forms.Button();
					buttonKey.Font = ControllingForm.fontKeyboardLarge;
					buttonKey.Location = new System.Drawing.Point(x, iRow * KEY_PITCH_Y);
					buttonKey.Name = "buttonKey" + c;
					buttonKey.Size = new System.Drawing.Size(KEY_PITCH_X - KEY_GAP, KEY_PITCH_Y - KEY_GAP_Y);
					buttonKey.TabStop = false;
					buttonKey.Text = c.ToString();
					buttonKey.Click += new System.EventHandler(this.OnCharacterClick);
					this.Controls.Add(buttonKey);
					x += KEY_PITCH_X;
				}
			}
			// 
			// buttonBack
			// 
			this.buttonBack.Font = ControllingForm.fontKeyboardSmall;
			this.buttonBack.Location = new System.Drawing.Point(8 * KEY_PITCH_X, 3 * KEY_PITCH_Y);
			this.buttonBack.Name = "buttonBack";
			this.buttonBack.Size = new System.Drawing.Size(10 * KEY_PITCH_X - KEY_GAP - this.buttonBack.Left, KEY_PITCH_Y - KEY_GAP_Y);
			this.buttonBack.TabStop = false;
			this.buttonBack.Text = "Back";
			this.buttonBack.Click += new System.EventHandler(this.OnBackClick);
			// 
			// buttonSpace
			// 
			this.buttonSpace.Font = ControllingForm.fontKeyboardSmall;
			this.buttonSpace.Location = new System.Drawing.Point(2 * KEY_PITCH_X, 4 * KEY_PITCH_Y);
			this.buttonSpace.Name = "buttonSpace";
			this.buttonSpace.Size = new System.Drawing.Size(5 * KEY_PITCH_X - KEY_GAP, KEY_PITCH_Y - KEY_GAP_Y);
			this.buttonSpace.TabStop = false;
			this.buttonSpace.Text = "Space";
			this.buttonSpace.Click += new System.EventHandler(this.OnSpaceClick);
			// 
			// buttonEnter
			// 
			this.buttonEnter.Font = ControllingForm.fontKeyboardSmall;
			this.buttonEnter.Location = new System.Drawing.Point(7 * KEY_PITCH_X, 4 * KEY_PITCH_Y);
			this.buttonEnter.Name = "buttonEnter";
			this.buttonEnter.Size = new System.Drawing.Size(3 * KEY_PITCH_X - KEY_GAP, KEY_PITCH_Y - KEY_GAP_Y);
			this.buttonEnter.TabStop = false;
			this.buttonEnter.Text = "Enter";
			this.buttonEnter.Click += new System.EventHandler(this.OnEnterClick);
			// 
			// TouchKeyboard
			// 
			this.Controls.Add(this.buttonEnter);
			this.Controls.Add(this.buttonSpace);
			this.Controls.Add(this.buttonBack);
			this.Name = "TouchKeyboard";
			this.Size = new System.Drawing.Size(696, 360);
			this.ResumeLayout(false);

		}

		private void OnCharacterClick(object sender, System.EventArgs e)
		{
			TypeText(_strText + ((Button) sender).Text);
		}

		private void OnSpaceClick(object sender, System.EventArgs e)
		{
			TypeText(_strText + " ");
		}

		private void OnBackClick(object sender, System.EventArgs e)
		{
			// Back on empty text changes nothing and raises nothing.
			if (_strText.Length > 0)
				TypeText(_strText.Substring(0, _strText.Length - 1));
		}

		private void OnEnterClick(object sender, System.EventArgs e)
		{
			if (OnEnterPressed != null)
				OnEnterPressed(this, e);
		}

		private void TypeText(string strNewText)
		{
			_strText = strNewText;
			if (TextChange != null)
				TextChange(this, _strText);
		}

		/// <summary>
		/// The text typed so far. Setting it replaces that text (null gives empty) without raising
		/// TextChange, so a handler may set it to undo a key.
		/// </summary>
		public override string Text
		{
			get
			{
				return _strText;
			}
			set
			{
				_strText = (value == null) ? "" : value;
			}
		}
	}
}
