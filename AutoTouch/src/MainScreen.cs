/*
 * MainScreen is a borderless, topmost touch form built on ATBase that reacts to hotspot taps. Main
 * creates it and hands it to a ControllingForm, which runs the message loop only if it reports
 * Initialised. ParseSkin fills m_htApps and the shared static look settings on ControllingForm
 * from skin XML. OnMouseUp then dispatches each tapped hotspot by name to day/night skins, media
 * controls, the system menu, a mapped program or a screen switch. The system menu leads to an exit
 * confirmation or to hibernation. A timer forces a garbage collection every 10 seconds.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using AutoTouchDLL;

namespace AutoTouch
{
	/// <summary>
	/// Main touch screen of the application.
	/// </summary>
	public class MainScreen : AutoTouchDLL.ATBase
	{
		/// <summary>
		/// Pack=1 puts Luid straight after Count with no padding, giving the 16-byte layout of a
		/// token privileges block with exactly one LUID-and-attributes entry.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack =1)]
			internal struct TokPriv1Luid
		{
			public int Count;
			public long  Luid;
			public int Attr;
		}
		internal const int SE_PRIVILEGE_ENABLED = 0x00000002;
		internal const int TOKEN_QUERY = 0x00000008;
		internal const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
		internal const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
		internal const int EWX_LOGOFF = 0x00000000;
		internal const int EWX_SHUTDOWN = 0x00000001;
		internal const int EWX_REBOOT = 0x00000002;
		internal const int EWX_FORCE = 0x00000004;
		internal const int EWX_POWEROFF = 0x00000008;
		internal const int EWX_FORCEIFHUNG = 0x00000010;
		private System.Windows.Forms.Timer timerGC;

		/// <summary>
		/// Maps a hotspot name to a command string. ParseSkin fills it from the attributes of an
		/// Applications element, and OnMouseUp reads it, so no program can launch until a skin has
		/// been parsed.
		/// </summary>
		private System.Collections.Hashtable m_htApps;

        /// <summary>
        /// bSuspend false asks for hibernation rather than suspend, and bForce true does not wait
        /// for applications to agree.
        /// </summary>
        [DllImport("kernel32", SetLastError=true)]
        public static extern bool SetSystemPowerState(bool bSuspend, bool bForce);

		[DllImport("kernel32.dll", ExactSpelling=true)]
			internal static  extern IntPtr GetCurrentProcess();

		[DllImport("advapi32.dll", ExactSpelling=true, SetLastError=true)]
			internal static extern bool OpenProcessToken(IntPtr h,int acc, ref IntPtr phtok);

		[DllImport("advapi32.dll", SetLastError=true)]
			internal static  extern bool LookupPrivilegeValue( string host, string name, ref long pluid);

		[DllImport("advapi32.dll", ExactSpelling=true, SetLastError=true)]
			internal static  extern bool AdjustTokenPrivileges( IntPtr htok, bool disall, ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

		[DllImport("kernel32.dll", ExactSpelling=true, SetLastError=true)]
			internal static extern bool CloseHandle(IntPtr h);

		public MainScreen()
		{
			_strFormName="MainForm";
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			m_htApps = new System.Collections.Hashtable();

			// Overwrite some settings from Designer
			this.Location = new Point(0,0);
			// The designer sets a Fixed3D border and a Maximized window state; these lines replace
			// the border with none and add an 800x600 topmost layout at the origin, while
			// WindowState stays Maximized.
			this.Size = new Size(800,600);
			this.TopMost = true;
			this.FormBorderStyle = FormBorderStyle.None;
		}

		public override String SkinningName
		{
			get { return "Main"; }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
   this.components = new System.ComponentModel.Container();
   System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainScreen));
   this.timerGC = new System.Windows.Forms.Timer(this.components);
   //
   // timerGC
   //
   this.timerGC.Enabled = true;
   this.timerGC.Interval = 10000;
   this.timerGC.Tick += new System.EventHandler(this.OnTickGC);
   //
   // MainScreen
   //
   this.AutoScaleDimensions = new System.Drawing.SizeF(13F, 30F);
   this.BackColor = System.Drawing.SystemColors.Control;
   this.ClientSize = new System.Drawing.Size(794, 594);
   this.ControlBox = false;
   this.Font = new System.Drawing.Font("Arial Black", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
   this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
   this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
   this.MinimizeBox = false;
   this.Name = "MainScreen";
   this.ShowInTaskbar = false;
   this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
   this.Text = "CoachPC";
   this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
   this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
   this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
   this.Activated += new System.EventHandler(this.OnActivate);
   this.Deactivate += new System.EventHandler(this.OnDeactivate);
}
#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// We need to create a MainScreen object in order to call the LoadSkin from it
			MainScreen frmMain = new MainScreen();

			//Create our controlling form, tell the form about the MainScreen object
			ControllingForm ctrlForm = new ControllingForm(frmMain);

			// Start the application if the form handle was created okay
			if(ctrlForm.Initialised)
				Application.Run(ctrlForm);
			else Application.Exit();
		}


		#region Event Handlers
		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}
		#endregion


		#region Private Functions

		/// <summary>
		/// Steps run in order: open this process's token for adjust and query, look up the shutdown
		/// privilege's LUID into tp.Luid, enable it, close the token, then request hibernation.
		/// </summary>
		private void OnHibernate()
		{
			MainScreen.TokPriv1Luid tp;

			IntPtr hproc = GetCurrentProcess();
			IntPtr htok = IntPtr.Zero;
			OpenProcessToken( hproc, TOKEN_ADJUST_PRIVILEGES|TOKEN_QUERY, ref htok);
			tp.Count = 1;
			tp.Luid = 0;
			tp.Attr = SE_PRIVILEGE_ENABLED;
			LookupPrivilegeValue( null, MainScreen.SE_SHUTDOWN_NAME, ref tp.Luid);
			// A zero length and null pointers mean the previous privilege state is not returned.
			AdjustTokenPrivileges( htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
			CloseHandle(htok);

			// Default Hibernate:
			if(! SetSystemPowerState(false, true))
			{
				int lastError = Marshal.GetLastWin32Error();
			}
		}


		/// <summary>
		/// ClickedItem is an index into MenuItems, so 0 is Exit and 1 is Hibernate. Any result
		/// other than OK does nothing.
		/// </summary>
		private void Click_MiddleLogo()
		{
			TouchMenu form = new TouchMenu();
			form.Text = "Settings Menu";
			form.MenuItems = new string[] {"Exit","Hibernate"};
			bool[] enabledItems = {true, true};
			form.EnableItems = enabledItems;
			DialogResult result = form.ShowDialog();
			if(result==DialogResult.OK)
			{
				switch(form.ClickedItem)
				{
					case 0:
						OnExit();
						break;

					case 1:
						OnHibernate();
						break;
				}
			}
			
		}

		/// <summary>
		/// Nothing happens when _hotspotOn is null. The built-in names are matched in lower case,
		/// so "Day" and "DAY" both hit the day case. The default branch uses the name as written,
		/// and Hashtable keys are case-sensitive. For example, a hotspot "Notepad" with
		/// Applications attribute Notepad="notepad.exe" launches that program, while an attribute
		/// spelled "notepad" would not match and the tap would switch to a screen named "Notepad"
		/// instead.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);

			if(_hotspotOn!=null)
			{
				switch(_hotspotOn.Name.ToLower())
				{
					case "day":
						_controlForm.UseDaySkin = true;
						_controlForm.SkinRefresh();
						break;

					case "night":
						_controlForm.UseDaySkin = false;
						_controlForm.SkinRefresh();
						break;

					case "system":
						Click_MiddleLogo();
						break;

					case "settings":
						_controlForm.SwitchTo("settings");
						break;

					case "volumeup":
						_controlForm.VolumeUp();
						break;

					case "volumedown":
						_controlForm.VolumeDown();
						break;

					case "mute":
						_controlForm.Mute();
						break;

					case "next":
						_controlForm.NextTrack();
						break;

					case "prev":
						_controlForm.PrevTrack();
						break;

					case "shuffle":
						_controlForm.Shuffle();
						break;

					case "playpause":
						_controlForm.PlayPause();
						break;

					default:
						if(m_htApps.ContainsKey(_hotspotOn.Name))
						{
							try
							{
								// Any exception from starting the process is swallowed, so a bad
								// command string leaves the form running with no message.
								System.Diagnostics.Process.Start(m_htApps[_hotspotOn.Name].ToString());
							}
							catch(Exception)
							{
							}
						}
						else
						{
							// Switch screen by name
							_controlForm.SwitchTo(_hotspotOn.Name);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Only item 0 exists, and choosing it closes the controlling form rather than this one.
		/// </summary>
		private void OnExit()
		{
			// Popup an exit dialog
			TouchMenu form = new TouchMenu();
			form.Text = "Do you really want to exit";
			form.MenuItems = new string[] {"Exit Application"};
			bool[] enabledItems = {true, true};
			form.EnableItems = enabledItems;
			DialogResult result = form.ShowDialog();
			if(result==DialogResult.OK)
			{
				switch(form.ClickedItem)
				{
					case 0:
						_controlForm.Close();
						break;
				}
			}
		}

		#endregion

		#region Skinning
		/// <summary>
		/// Only direct children are walked. Each is offered to ParseBaseFormProps first, and
		/// element names are compared case-insensitively only when that returns false. A missing
		/// image or font attribute leaves the earlier static value in place.
		/// </summary>
		public override void ParseSkin(XmlNode nodeMain)
		{
			XmlNode nodeItem;

			for(nodeItem=nodeMain.FirstChild;nodeItem!=null;nodeItem=nodeItem.NextSibling)
			{
				if(!ParseBaseFormProps(nodeItem))
				{
					if(String.Compare(nodeItem.Name, "UpArrow", true)==0)
					{
						if(nodeItem.Attributes["image"]!=null)
							AutoTouchDLL.ControllingForm.strFileUpArrow = nodeItem.Attributes["image"].InnerText;
					}
					else if(String.Compare(nodeItem.Name, "DownArrow", true)==0)
					{
						if(nodeItem.Attributes["image"]!=null)
							AutoTouchDLL.ControllingForm.strFileDownArrow = nodeItem.Attributes["image"].InnerText;
					}
					else if(String.Compare(nodeItem.Name, "HotSpots", true)==0)
					{
						_controlForm.ParseHotSpots(nodeItem, _hotspots);
					}
					else if(String.Compare(nodeItem.Name, "Keyboard", true)==0)
					{
						XmlAttribute attr = nodeItem.Attributes["FontSmall"];
						if(attr!=null)
						{
							FontConverter fc = new FontConverter();
							// The attribute must be an invariant-culture font string such as
							// "Arial, 12pt". Text that cannot be parsed throws and stops the rest
							// of ParseSkin.
							AutoTouchDLL.ControllingForm.fontKeyboardSmall = (Font) fc.ConvertFromInvariantString(attr.InnerText);
						}
						attr = nodeItem.Attributes["FontLarge"];
						if(attr!=null)
						{
							FontConverter fc = new FontConverter();
							AutoTouchDLL.ControllingForm.fontKeyboardLarge = (Font) fc.ConvertFromInvariantString(attr.InnerText);
						}
					}
					else if(String.Compare(nodeItem.Name, "Applications", true)==0)
					{
						// Every attribute becomes a name-to-command entry. A repeated name
						// overwrites the earlier value, and entries are never removed, so parsing
						// another skin keeps mappings from earlier skins.
						foreach(XmlAttribute attr in nodeItem.Attributes)
						{
							if(!m_htApps.Contains(attr.Name))
								m_htApps.Add(attr.Name, attr.Value);
							else
								m_htApps[attr.Name]=attr.Value;
						}
					}
				}
			}
			// The colours are copied only after all children have been processed, and SkinChange
			// is then called.
			AutoTouchDLL.ControllingForm.colorBackground = this.BackColor;
			AutoTouchDLL.ControllingForm.colorForeground = this.ForeColor;
			SkinChange();
		}

		#endregion Skinning


		/// <summary>
		/// timerGC is enabled by InitializeComponent with a 10000 ms interval, so this full
		/// collection runs on the UI thread every 10 seconds for the life of the form.
		/// </summary>
		private void OnTickGC(object sender, System.EventArgs e)
		{
			GC.Collect();
		}
	}
}
