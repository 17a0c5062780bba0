/*
 * Shows a topmost touch-keyboard dialog whose typing is echoed into a combo box. Each keyboard
 * text change goes through OnTextChange. With auto-complete on and strings supplied, text the
 * combo cannot match is reverted to the last accepted text. The arrow pictures step through the
 * sorted list. Enter sets OK and closes, after which callers read EnteredText or SelectedIndex.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace AutoTouchDLL
{
	public class KeyScreen : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components;
		private bool _bAutoComplete;
		private string[] _rgstrAutoComplete;
		private ACComboBox comboBox;
		TouchKeyboard touchKeyboard;
		private System.Windows.Forms.PictureBox pictureBoxUpArrow;
		private System.Windows.Forms.PictureBox pictureboxDownArrow;
		/// <summary>
		/// Last keyboard text the combo matched; restored when a later keystroke fails to match.
		/// </summary>
		private string _strCurrentCombo;

		public KeyScreen()
		{
			InitializeComponent();

			// Force topmost.
			TopMost = true;
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			// Image.FromFile keeps each file locked until its image is disposed, which Dispose
			// does.
			pictureBoxUpArrow.Image = Image.FromFile(ControllingForm.strFileUpArrow);
			pictureboxDownArrow.Image = Image.FromFile(ControllingForm.strFileDownArrow);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				// The arrow images that the constructor loaded.
				if (pictureBoxUpArrow.Image != null)
					pictureBoxUpArrow.Image.Dispose();
				if (pictureboxDownArrow.Image != null)
					pictureboxDownArrow.Image.Dispose();
			}
			base.Dispose( disposing );
		}

		void InitializeComponent()
		{
			this.touchKeyboard = new TouchKeyboard();
			this.comboBox = new ACComboBox();
			this.pictureBoxUpArrow = new System.Windows.Forms.PictureBox();
			this.pictureboxDownArrow = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// touchKeyboard
			// 
			this.touchKeyboard.Location = new System.Drawing.Point(16, 56);
			this.touchKeyboard.Name = "touchKeyboard";
			this.touchKeyboard.Size = new System.Drawing.Size(696, 360);
			this.touchKeyboard.TabIndex = 0;
			this.touchKeyboard.TextChange += new AutoTouchDLL.TouchKeyboard.TextChangedEvent(this.OnTextChange);
			this.touchKeyboard.OnEnterPressed += new System.EventHandler(this.OnEnterClick);
			// 
			// comboBox
			// 
			this.comboBox.Font = new System.Drawing.Font("Gill Sans MT", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.comboBox.Location = new System.Drawing.Point(32, 8);
			this.comboBox.Name = "comboBox";
			this.comboBox.Size = new System.Drawing.Size(650, 46);
			this.comboBox.Sorted = true;
			this.comboBox.TabIndex = 24;
			// 
			// pictureBoxUpArrow
			// 
			this.pictureBoxUpArrow.Anchor = (System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.pictureBoxUpArrow.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxUpArrow.Location = new System.Drawing.Point(688, 56);
			this.pictureBoxUpArrow.Name = "pictureBoxUpArrow";
			this.pictureBoxUpArrow.Size = new System.Drawing.Size(90, 90);
			this.pictureBoxUpArrow.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBoxUpArrow.TabIndex = 25;
			this.pictureBoxUpArrow.TabStop = false;
			this.pictureBoxUpArrow.Click += new System.EventHandler(this.OnSelectedUp);
			// 
			// pictureboxDownArrow
			// 
			this.pictureboxDownArrow.Anchor = (System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.pictureboxDownArrow.BackColor = System.Drawing.Color.Transparent;
			this.pictureboxDownArrow.Location = new System.Drawing.Point(688, 160);
			this.pictureboxDownArrow.Name = "pictureboxDownArrow";
			this.pictureboxDownArrow.Size = new System.Drawing.Size(90, 90);
			this.pictureboxDownArrow.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureboxDownArrow.TabIndex = 26;
			this.pictureboxDownArrow.TabStop = false;
			this.pictureboxDownArrow.Click += new System.EventHandler(this.OnSelectDown);
			// 
			// KeyScreen
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(5F, 13F);
			this.ClientSize = new System.Drawing.Size(792, 436);
			this.ControlBox = false;
			this.Controls.Add(this.pictureboxDownArrow);
			this.Controls.Add(this.pictureBoxUpArrow);
			this.Controls.Add(this.comboBox);
			this.Controls.Add(this.touchKeyboard);
			this.BackColor = ControllingForm.colorBackground;
			this.ForeColor = ControllingForm.colorForeground;			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "KeyScreen";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "KeyScreen";
			this.TopMost = true;
			this.ResumeLayout(false);

		}

		private void OnTextChange(object sender, string strNewText)
		{
			// Auto-complete on with a null string list falls through to plain mirroring.
			if (_bAutoComplete && _rgstrAutoComplete != null)
			{
				// Auto Complete
				if (comboBox.MatchString(strNewText))
				{
					_strCurrentCombo = strNewText;
				}
				else
				{
					// Don't allow changes if not in the AC list.
					touchKeyboard.Text = _strCurrentCombo;
				}
			}
			else
				comboBox.Text = strNewText;
		}

		private void OnEnterClick(object sender, System.EventArgs e)
		{
			DialogResult = System.Windows.Forms.DialogResult.OK;
			Close();
		}

		public string EnteredText
		{
			get
			{
				return comboBox.Text;
			}
		}

		public bool AutoComplete
		{
			get
			{
				return _bAutoComplete;
			}
			set
			{
				_bAutoComplete = value;
				pictureBoxUpArrow.Visible = _bAutoComplete;
				pictureboxDownArrow.Visible = _bAutoComplete;
				// The list is emptied, so re-enabling needs AutoCompleteStrings assigned again to
				// refill it.
				if (!_bAutoComplete)
					comboBox.Items.Clear();
			}
		}

		public string[] AutoCompleteStrings
		{
			get
			{
				return _rgstrAutoComplete;
			}
			set
			{
				// Clear the list.
				comboBox.Items.Clear();
				
				_rgstrAutoComplete = value;
				// Null is allowed and leaves the list empty.
				if (_rgstrAutoComplete != null)
					comboBox.Items.AddRange(_rgstrAutoComplete);

				comboBox.Text = "";
			}
		}

		public int SelectedIndex
		{
			get
			{
				return comboBox.SelectedIndex;
			}
		}

		private void OnSelectDown(object sender, System.EventArgs e)
		{
			// With 3 items this stops at index 2; with nothing selected (-1) it selects index 0,
			// while Up does nothing.
			if (comboBox.SelectedIndex < comboBox.Items.Count - 1)
			{
				// Typed text is cleared so matching restarts from the newly selected entry.
				_strCurrentCombo = "";
				touchKeyboard.Text = "";
				comboBox.SelectedIndex = comboBox.SelectedIndex + 1;
			}
		}

		private void OnSelectedUp(object sender, System.EventArgs e)
		{
			if (comboBox.SelectedIndex > 0)
			{
				_strCurrentCombo = "";
				touchKeyboard.Text = "";
				comboBox.SelectedIndex = comboBox.SelectedIndex - 1;
			}
		}
	}
}
