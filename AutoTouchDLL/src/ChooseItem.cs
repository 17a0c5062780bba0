using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace AutoTouchDLL
{
	/// <summary>
	/// Modal choice list around a TouchListbox: ShowDialog gives OK on the list's Select and
	/// Cancel on its Cancel, and SelectedItems then holds the items ticked.
	/// </summary>
	public class ChooseItem : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label labelCaption;
		private AutoTouchDLL.TouchListbox touchListbox;

		public ChooseItem()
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
			this.labelCaption = new System.Windows.Forms.Label();
			this.touchListbox = new AutoTouchDLL.TouchListbox();
			this.SuspendLayout();
			// 
			// labelCaption
			// 
			this.labelCaption.Font = new System.Drawing.Font("Arial Black", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelCaption.Location = new System.Drawing.Point(8, 8);
			this.labelCaption.Name = "labelCaption";
			this.labelCaption.Size = new System.Drawing.Size(552, 40);
			this.labelCaption.TabIndex = 0;
			this.labelCaption.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// touchListbox
			// 
			this.touchListbox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.touchListbox.Location = new System.Drawing.Point(0, 48);
			this.touchListbox.Name = "touchListbox";
			this.touchListbox.SelectedBackgroundColor = ControllingForm.colorForeground;
			this.touchListbox.SelectedTextColor = ControllingForm.colorBackground;
			this.touchListbox.Size = new System.Drawing.Size(568, 336);
			this.touchListbox.TabIndex = 1;
			this.touchListbox.OnEnterPressed += new System.EventHandler(this.OnSelectClick);
			this.touchListbox.OnCancelPressed += new System.EventHandler(this.OnCancelClick);
			// 
			// ChooseItem
			// 
			this.BackColor = ControllingForm.colorBackground;
			this.ForeColor = ControllingForm.colorForeground;
			this.ClientSize = new System.Drawing.Size(568, 384);
			this.ControlBox = false;
			this.Controls.Add(this.touchListbox);
			this.Controls.Add(this.labelCaption);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChooseItem";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Please choose";
			this.TopMost = true;
			this.ResumeLayout(false);

		}

		private void OnSelectClick(object sender, System.EventArgs e)
		{
			DialogResult = System.Windows.Forms.DialogResult.OK;
			Close();
		}

		private void OnCancelClick(object sender, System.EventArgs e)
		{
			DialogResult = System.Windows.Forms.DialogResult.Cancel;
			Close();
		}

		protected override void OnTextChanged(EventArgs e)
		{
			// The list has no title bar, so the caption label shows the text.
			labelCaption.Text = Text;
			base.OnTextChanged(e);
		}

		/// <summary>
		/// Set before Items: with single select on, setting Items ticks the first item.
		/// </summary>
		public bool SingleSelect
		{
			get
			{
				return touchListbox.SingleSelect;
			}
			set
			{
				touchListbox.SingleSelect = value;
			}
		}

		public string[] Items
		{
			set
			{
				touchListbox.Items = value;
			}
		}

		/// <summary>
		/// The list's live table of ticked items: item text to index.
		/// </summary>
		public Hashtable SelectedItems
		{
			get
			{
				return touchListbox.SelectedItems;
			}
		}
	}
}
