using System;
using System.Drawing;
using System.Windows.Forms;

namespace AutoTouchDLL
{
	/// <summary>
	/// Shows a long error text, such as an exception with its stack trace, in a read-only scrolling
	/// box with an OK button.
	/// </summary>
	public class ErrorReport : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.TextBox textBoxMessage;
		private System.Windows.Forms.Button buttonOK;

		public ErrorReport()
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

		/// <summary>
		/// OK is both the accept and the cancel button, so Enter and Esc each close the dialog with
		/// DialogResult.OK.
		/// </summary>
		private void InitializeComponent()
		{
			this.textBoxMessage = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// textBoxMessage
			// 
			this.textBoxMessage.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.textBoxMessage.BackColor = ControllingForm.colorBackground;
			this.textBoxMessage.ForeColor = ControllingForm.colorForeground;
			this.textBoxMessage.Location = new System.Drawing.Point(8, 8);
			this.textBoxMessage.Multiline = true;
			this.textBoxMessage.Name = "textBoxMessage";
			this.textBoxMessage.ReadOnly = true;
			this.textBoxMessage.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxMessage.Size = new System.Drawing.Size(576, 328);
			this.textBoxMessage.TabIndex = 1;
			this.textBoxMessage.WordWrap = false;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Font = new System.Drawing.Font("Arial Black", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonOK.Location = new System.Drawing.Point(480, 344);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(104, 48);
			this.buttonOK.TabIndex = 0;
			this.buttonOK.Text = "OK";
			// 
			// ErrorReport
			// 
			this.AcceptButton = this.buttonOK;
			this.BackColor = ControllingForm.colorBackground;
			this.ForeColor = ControllingForm.colorForeground;
			this.CancelButton = this.buttonOK;
			this.ClientSize = new System.Drawing.Size(592, 400);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.textBoxMessage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ErrorReport";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Error Report";
			this.TopMost = true;
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Lines are not wrapped and the box scrolls both ways, so stack trace lines keep their
		/// layout.
		/// </summary>
		public string MessageText
		{
			get
			{
				return textBoxMessage.Text;
			}
			set
			{
				textBoxMessage.Text = value;
			}
		}
	}
}
