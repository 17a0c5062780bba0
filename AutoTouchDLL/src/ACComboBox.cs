using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace AutoTouchDLL
{
	/// <summary>
	/// standard combo class that allows auto-complete upon key input
	/// </summary>
	public class ACComboBox : ComboBox
	{
		private bool autoComplete;
		private System.ComponentModel.Container components = null;
		
		[Category("Behavior"),
		DefaultValue(true),
		Description("Auto-completes text if a match is found in the items collection.")]
		public bool AutoComplete
		{
			get { return autoComplete; }
			set { autoComplete = value; }
		}
		
		#region Construction and Destruction
		public ACComboBox()
		{
			InitializeComponent();
			// Matches the DefaultValue(true) given to the designer.
			autoComplete = true;

			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(OnKeyPress);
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
		#endregion
		
		#region Events
		
		#region OnKeyPress
		private void OnKeyPress(object sender, KeyPressEventArgs e)
		{
			// auto-complete mode
			if (autoComplete)
			{
				ACComboBox cb = (ACComboBox)sender;
				
				// if backspace is pressed then we do not want any auto-complete-suggestion
				if (e.KeyChar.Equals((char)Keys.Back))
				{
					e.Handled = false;
				}
				else
				{
					SearchItems(cb, ref e);
				}
			}
			// non-auto-complete-mode
			else
			{
				e.Handled = false;
			}
		}
		#endregion
		#endregion
		
		/// <summary>
		/// matches strText within this combobox
		/// </summary>
		/// <param name="strText">text to search for</param>
		/// <returns>true if match found, otherwise false</returns>
		public bool MatchString(string strText)
		{
			// search for the matching text
			int index = this.FindString(strText);

			// found
			if (index != -1)
			{
				this.SelectedIndex = index;
				// Highlights the matched prefix from the start of the text.
				this.Select(0, strText.Length);
				return true;
			}
			
			// not found
			return false;
		}
		
		#region SearchItems
		/// <summary>
		/// checks against the items collection if this text already exists
		/// </summary>
		/// <param name="acComboBox">ACComboBox object</param>
		/// <param name="e">KeyPressEventArgs object</param>
		private void SearchItems(ACComboBox acComboBox, ref KeyPressEventArgs e)
		{
			// position where the currently selected text begins
			int start_selection = acComboBox.SelectionStart;
			
			// length of the currently selected text
			int selection_length = acComboBox.SelectionLength;
			
			// position where the currently selected text ends
			int end_selection = start_selection + selection_length;
			
			// local variables
			int index;
			System.Text.StringBuilder new_text = new System.Text.StringBuilder();
			
			// Builds the text as it would be after the key replaces the current selection.
			// Example: "Apple" with "ple" selected and 'r' typed gives "Ap" + "r" + "" = "Apr".
			new_text.Append(acComboBox.Text.Substring(0, start_selection));
			new_text.Append(e.KeyChar.ToString());
			new_text.Append(acComboBox.Text.Substring(end_selection));
			
			// FindString returns the first item starting with this text, ignoring case, or -1.
			index = acComboBox.FindString(new_text.ToString());
			
			if (index.Equals(-1))
			{
				// No match: the key is handled by the box as normal typing.
				e.Handled = false;
			}
			else
			{
				acComboBox.SelectedIndex = index;
				// Selects the completed tail after the typed character, so the next key overwrites
				// it. Example: "Apr" matching "April" selects from 3 for 2 characters.
				acComboBox.Select(start_selection + 1, acComboBox.Text.Length - (start_selection + 1));
				// The text was already set through SelectedIndex, so letting the key through would
				// insert the character a second time.
				e.Handled = true;
			}
		}
		#endregion
		
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		} 
		#endregion
	}
}
