using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace AutoTouchDLL
{
	/// <summary>
	/// User control that draws its own list rows on an inner panel, pages by whole screens with the
	/// arrow images, and toggles selection on tap. Selection is kept by item text, not by position.
	/// </summary>
	public class TouchListbox : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Panel panelListbox;
		private System.Windows.Forms.PictureBox pictureBoxUpArrow;
		private System.Windows.Forms.PictureBox pictureBoxDownArrow;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOK;

		private System.ComponentModel.Container components = null;

		private EventHandler entereventHandler = null;
		public event EventHandler OnEnterPressed
		{
			add{entereventHandler = (EventHandler) Delegate.Combine(entereventHandler, value);}
			remove{entereventHandler = (EventHandler) Delegate.Remove(entereventHandler, value);}
		}

		private EventHandler canceleventHandler = null;
		public event EventHandler OnCancelPressed
		{
			add{canceleventHandler = (EventHandler) Delegate.Combine(canceleventHandler, value);}
			remove{canceleventHandler = (EventHandler) Delegate.Remove(canceleventHandler, value);}
		}

		// Member variables
		private string[]	_items;
		
		// When scrolling, top item displayed
		private int			_iTop;
		
		// Cached brushes for painting
		private Brush		_brushForeground;
		private Brush		_brushBackground;
		private Brush		_brushSelectedBackground;
		private Brush		_brushSelectedText;

		// Cached string format
		private StringFormat _sf;

		// Hashtable to record selected items
		private Hashtable	_hashSelected;
		
		// Color of selection
		Color	_colorSelectedBackground;
		Color	_colorSelectedText;
		
		// Single select boolean
		private bool		_bSingleSelect;

		#region Properties for component designer

		public bool SingleSelect
		{
			get {return this._bSingleSelect;}
			set {this._bSingleSelect = value;}
		}

		public Color SelectedTextColor
		{
			get {return this._colorSelectedText;}
			set 
			{
				this._colorSelectedText = value;
				if (this._brushSelectedText != null)
					this._brushSelectedText.Dispose();
				this._brushSelectedText = new SolidBrush(this._colorSelectedText);
			}
		}

		public Color SelectedBackgroundColor
		{
			get {return this._colorSelectedBackground;}
			set {this._colorSelectedBackground = value;
				if (this._brushSelectedBackground != null)
					this._brushSelectedBackground.Dispose();
				this._brushSelectedBackground = new SolidBrush(this._colorSelectedBackground);
			}	
		}
		#endregion

		public TouchListbox()
		{
			InitializeComponent();

			// Icons for controls
			this.pictureBoxUpArrow.Image	= Image.FromFile(ControllingForm.strFileUpArrow);
			this.pictureBoxDownArrow.Image	= Image.FromFile(ControllingForm.strFileDownArrow);

			// Brushes and string format for owner drawn
			this._brushForeground			= new SolidBrush(this.ForeColor);
			this._brushBackground			= new SolidBrush(this.BackColor);
			this._brushSelectedBackground	= new SolidBrush(this.SelectedBackgroundColor);
			this._brushSelectedText			= new SolidBrush(this.SelectedTextColor);
			this._sf						= new StringFormat();
			this._sf.Alignment				= StringAlignment.Center;
			this._sf.LineAlignment			= StringAlignment.Center;
			
			// Hashtable for selected items
			this._hashSelected				= new Hashtable();
		}

		/// <summary>
		/// Frees the cached GDI brushes and string format, then base.Dispose runs Dispose(true) for
		/// the designer components.
		/// </summary>
		public void Dispose()
		{
			// Dispose of brushes and formats
			if (this._brushBackground != null) 
				this._brushBackground.Dispose();
			if (this._brushForeground != null)
				this._brushForeground.Dispose();
			if (this._brushSelectedBackground != null)
				this._brushSelectedBackground.Dispose();
			if (this._brushSelectedText != null)
				this._brushSelectedText.Dispose();
			if (this._sf != null)
				this._sf.Dispose();

			// Keep a handle of the hashtable to return, but dispose of the rest
			base.Dispose ();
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelListbox = new System.Windows.Forms.Panel();
			this.pictureBoxUpArrow = new System.Windows.Forms.PictureBox();
			this.pictureBoxDownArrow = new System.Windows.Forms.PictureBox();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// panelListbox
			// 
			this.panelListbox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.panelListbox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelListbox.Font = new System.Drawing.Font("Arial Black", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.panelListbox.Location = new System.Drawing.Point(16, 16);
			this.panelListbox.Name = "panelListbox";
			this.panelListbox.Size = new System.Drawing.Size(416, 296);
			this.panelListbox.TabIndex = 0;
			this.panelListbox.ForeColorChanged += new System.EventHandler(this.OnForeColorChanged);
			this.panelListbox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
			this.panelListbox.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaintListbox);
			this.panelListbox.BackColorChanged += new System.EventHandler(this.OnBackColorChanged);
			// 
			// pictureBoxUpArrow
			// 
			this.pictureBoxUpArrow.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.pictureBoxUpArrow.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxUpArrow.Location = new System.Drawing.Point(456, 16);
			this.pictureBoxUpArrow.Name = "pictureBoxUpArrow";
			this.pictureBoxUpArrow.Size = new System.Drawing.Size(100, 88);
			this.pictureBoxUpArrow.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBoxUpArrow.TabIndex = 1;
			this.pictureBoxUpArrow.TabStop = false;
			this.pictureBoxUpArrow.Click += new System.EventHandler(this.pictureBoxUpArrow_Click);
			// 
			// pictureBoxDownArrow
			// 
			this.pictureBoxDownArrow.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.pictureBoxDownArrow.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxDownArrow.Location = new System.Drawing.Point(456, 176);
			this.pictureBoxDownArrow.Name = "pictureBoxDownArrow";
			this.pictureBoxDownArrow.Size = new System.Drawing.Size(100, 88);
			this.pictureBoxDownArrow.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBoxDownArrow.TabIndex = 2;
			this.pictureBoxDownArrow.TabStop = false;
			this.pictureBoxDownArrow.Click += new System.EventHandler(this.pictureBoxDownArrow_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.buttonCancel.Font = new System.Drawing.Font("Arial Black", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonCancel.Location = new System.Drawing.Point(454, 280);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(104, 48);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.OnCancelClick);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.buttonOK.Font = new System.Drawing.Font("Arial Black", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonOK.Location = new System.Drawing.Point(454, 112);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(104, 48);
			this.buttonOK.TabIndex = 4;
			this.buttonOK.Text = "Select";
			this.buttonOK.Click += new System.EventHandler(this.OnEnterClick);
			// 
			// TouchListbox
			// 
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.pictureBoxDownArrow);
			this.Controls.Add(this.pictureBoxUpArrow);
			this.Controls.Add(this.panelListbox);
			this.Font = new System.Drawing.Font("Arial Black", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "TouchListbox";
			this.Size = new System.Drawing.Size(568, 336);
			this.ResumeLayout(false);

		}
		#endregion

		#region Owner drawing control

		private void OnPaintListbox(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (this._items == null || this._items.Length == 0)
			{
				e.Graphics.DrawString("No items", this.Font, this._brushForeground, this.ClientRectangle, StringFormat.GenericDefault);
			}
			else
			{
				// Index one past the last visible row, limited by the items left. Example: 10
				// items, top 8, RowCount 5 gives min(5, 2) + 8 = 10.
				int maxRows = Math.Min(this.RowCount, this._items.Length - this._iTop) + this._iTop;

				Rectangle rItem = this.ClientRectangle;
				rItem.Height = this.FontHeight;
				// Rows are FontHeight tall, the same height OnMouseUp divides by, so taps line up
				// with drawn rows. Items with equal text highlight together.
				for (int i = this._iTop; i < maxRows ; i++) 
				{
					// Highlight any selected items
					if (this._hashSelected.ContainsKey(this._items[i]))
					{
						e.Graphics.FillRectangle(this._brushSelectedBackground, rItem);  
						e.Graphics.DrawString(this._items[i], this.Font, this._brushSelectedText, rItem, StringFormat.GenericDefault);
					}
					else
					{
						e.Graphics.DrawString(this._items[i], this.Font, this._brushForeground, rItem, StringFormat.GenericDefault); 
					}
					rItem.Y += this.FontHeight;
				}
			}
		}
		#endregion

		#region Control events

		/// <summary>
		/// Both events are raised with this control as sender, not the button.
		/// </summary>
		private void OnCancelClick(object sender, System.EventArgs e)
		{
			// Raise the canceled event
			if (this.canceleventHandler != null)
				canceleventHandler(this, e);
		}
		private void OnEnterClick(object sender, System.EventArgs e)
		{
			// Raise the accepted event
			if (this.entereventHandler != null)
				entereventHandler(this, e);
		}

		/// <summary>
		/// The brush is recreated so the next paint uses the new colour. The old one is disposed
		/// first to release its GDI handle.
		/// </summary>
		private void OnForeColorChanged(object sender, System.EventArgs e)
		{
			if (this._brushForeground != null) 
				this._brushForeground.Dispose();
			this._brushForeground = new SolidBrush(this.ForeColor);
		}

		private void OnBackColorChanged(object sender, System.EventArgs e)
		{
			if (this._brushBackground != null)
				this._brushBackground.Dispose();
			this._brushBackground = new SolidBrush(this.BackColor);
		}

		private void OnMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Turns the tap position into an item index. Example: Y 95, font height 30, top 12
			// gives 3 + 12 = 15.
			int iItemtapped = e.Y / this.Font.Height + this._iTop;

			if (this._items != null && iItemtapped < this._items.Length)
			{
				string str = this._items[iItemtapped].ToString();

				if (this._hashSelected.ContainsKey(str))
					this._hashSelected.Remove(str);
				else
				{
					// Clear the selections if single select is on
					if (this._bSingleSelect)
						this._hashSelected.Clear();

					// The key is the item text and the value its index. ContainsKey above keeps
					// Add from meeting a duplicate key.
					this._hashSelected.Add(str, iItemtapped);
				}

				// Painting happens in the child panel's Paint handler, so children must be
				// invalidated too.
				this.Invalidate(true);
			}
		}

		private void pictureBoxDownArrow_Click(object sender, System.EventArgs e)
		{
			// Pages forward only while an item lies past the current page, so the last page may
			// show fewer rows.
			if (this._items != null && this._iTop + this.RowCount < this._items.Length)
			{
				this._iTop += this.RowCount;
				this.Invalidate(true);
			}
		}

		private void pictureBoxUpArrow_Click(object sender, System.EventArgs e)
		{
			if (this._iTop > 0)
			{
				// Clamped at zero, so paging back never leaves a negative top.
				this._iTop -= this.RowCount;
				if (this._iTop < 0)
					this._iTop = 0;
				this.Invalidate(true);
			}
		}
		#endregion

		#region Properties

		public string[] Items
		{
			set 
			{
				this._items = value;
				// A new list starts on its first page.
				this._iTop = 0;

				// Clear the selection, but fill the first record if the form is using single select
				this._hashSelected.Clear();
				// In single select the first item starts selected, with index 0.
				if (this._bSingleSelect && this._items != null && this._items.Length > 0)
					this._hashSelected.Add(this._items[0], 0);

				this.Invalidate(true);
			}
		}

		public Hashtable SelectedItems
		{
			// Returns the live table. Later taps change it, and changes made by callers show in
			// the list.
			get {return this._hashSelected;}
		}

		public int RowCount
		{
			// Whole rows of the panel the rows are drawn on, so paging skips none. Example: panel
			// height 292, font height 30 gives 9.
			get {return this.panelListbox.ClientSize.Height / this.Font.Height;}
		}
		#endregion
	}
}
