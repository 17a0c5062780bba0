using System;
using System.Windows.Forms;

namespace AutoTouchDLL
{
	// a Page in the user interface
	public class Page
	{
		// constructor
		public Page() { }

		/// <summary>
		/// Leaves Dll and Type null until set.
		/// </summary>
		public Page(string name, ATBase form)
		{
			_name = name;
			_form = form;
		}

		private string _name;
		private ATBase _form;

		private string _dll;

		/// <summary>
		/// Type and Dll are plain stored strings; this class never reads them.
		/// </summary>
		private string _strType;

		public string Type
		{
			get { return _strType; }
			set { _strType = value; }
		}

		public string Dll
		{
			get { return _dll; }
			set { _dll = value; }
		}


		// the page name
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		// the form for the page
		public ATBase Form
		{
			get { return _form; }
			set { _form = value; }
		}


	} // class Page
} // namespace AutoTouchDLL
