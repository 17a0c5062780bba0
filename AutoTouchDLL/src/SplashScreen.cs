using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;


namespace AutoTouchDLL
{
	/// <summary>
	/// Runs on its own STA thread with its own message loop; other threads reach it only through
	/// the static methods, which Invoke onto that thread.
	/// </summary>
	class SplashScreen : System.Windows.Forms.Form
	{
		/// <summary>
		/// At 50 ms per tick, fading in by .05 takes 20 ticks (about 1 s); fading out by .1 takes
		/// 10 ticks (about 0.5 s).
		/// </summary>
		private const int TIMER_INTERVAL = 50;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer timer;
		private System.Windows.Forms.Label txtStatus;
		private System.Windows.Forms.Label labelVersion;
		static SplashScreen _splash = null;
		static Thread _thread = null;
		private static String _status;
		private UIThreadDelegate UpdateStatusString;
		private UIThreadDelegate CloseWindow;

		public delegate void UIThreadDelegate();

		private double m_dblOpacityIncrement = .05;
		private double m_dblOpacityDecrement = .1;

		public SplashScreen()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Set the window size to the size of the background image (bitmap)
			this.ClientSize = this.BackgroundImage.Size;

			// Fade in the form

			Opacity = 0;
			timer.Start();

			labelVersion.Left = 0;
			labelVersion.Width = this.BackgroundImage.Width;
			txtStatus.Left = 0;
			txtStatus.Width = this.BackgroundImage.Width;

			// Version of the executing assembly, which replaces the designer text.
			labelVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			// Ticks copy _status to the label, so it starts as the designer's loading text.
			_status = txtStatus.Text;

			UpdateStatusString = new UIThreadDelegate(InnerSetStatusString);
			CloseWindow = new UIThreadDelegate(InnerCloseWindow);
		}

		static private void ShowScreen()
		{
			SplashScreen splash = new SplashScreen();
			// Reading Handle makes the window before other threads can see the form and Invoke on it.
			IntPtr handle = splash.Handle;
			_splash = splash;
			// Blocks this thread until the splash form closes.
			System.Windows.Forms.Application.Run(_splash);
		}

		public static void Done()
		{
			if (_splash != null)
			{
				// Fade out
				_splash.m_dblOpacityIncrement = -_splash.m_dblOpacityDecrement;
				// Invoke blocks the caller until the splash thread has run the close.
				_splash.Invoke(_splash.CloseWindow);
			}
		}

		public static void ShowSplash()
		{
			if (_splash != null)
				return;

			_thread = new Thread(new ThreadStart(SplashScreen.ShowScreen));
			// A background thread does not keep the process alive, and Windows Forms needs STA.
			_thread.IsBackground = true; 
			_thread.SetApartmentState(ApartmentState.STA);
			_thread.Start();
		}

		public void InnerSetStatusString()
		{
			txtStatus.Text = _status;
			this.Refresh();
		}

		public void InnerCloseWindow()
		{
			this.Close();
			// Clearing _splash makes later SetStatusString and Done calls no-ops and lets
			// ShowSplash start again.
			_splash = null;
		}

		public static void SetStatusString(String status)
		{
			// Status sent before the form exists or after it closes is dropped.
			if (_splash == null)
				return;

			// Stored statically so the splash thread reads it both here and on every tick.
			_status = status;
			_splash.Invoke(_splash.UpdateStatusString);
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SplashScreen));
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.txtStatus = new System.Windows.Forms.Label();
			this.labelVersion = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// timer
			// 
			this.timer.Interval = TIMER_INTERVAL;
			this.timer.Tick += new System.EventHandler(this.OnTick);
			// 
			// txtStatus
			// 
			this.txtStatus.BackColor = System.Drawing.Color.Transparent;
			this.txtStatus.ForeColor = System.Drawing.Color.White;
			this.txtStatus.Location = new System.Drawing.Point(120, 265);
			this.txtStatus.Name = "txtStatus";
			this.txtStatus.Size = new System.Drawing.Size(400, 23);
			this.txtStatus.TabIndex = 0;
			this.txtStatus.Text = "loading AutoTouch...";
			this.txtStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// labelVersion
			// 
			this.labelVersion.BackColor = System.Drawing.Color.Transparent;
			this.labelVersion.ForeColor = System.Drawing.Color.White;
			this.labelVersion.Location = new System.Drawing.Point(120, 297);
			this.labelVersion.Name = "labelVersion";
			this.labelVersion.Size = new System.Drawing.Size(400, 24);
			this.labelVersion.TabIndex = 1;
			this.labelVersion.Text = "2.0.0";
			this.labelVersion.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// SplashScreen
			// 
			this.BackgroundImage = ((System.Drawing.Image) (resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = new System.Drawing.Size(640, 480);
			this.Controls.Add(this.labelVersion);
			this.Controls.Add(this.txtStatus);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
			this.Name = "SplashScreen";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SplashScreen";
			this.ResumeLayout(false);
		}

		void OnTick(object sender, System.EventArgs e)
		{
			// Apply the increment to the opacity to fade the form in or out
			if (m_dblOpacityIncrement > 0)
			{
				if (Opacity < 1) Opacity += m_dblOpacityIncrement;
			}
			else
			{
				// Once fading out, the form closes when opacity reaches 0.
				if (Opacity > 0) 
				{
					// Decrement & apply
					Opacity += m_dblOpacityIncrement;
				}
				else
				{
					// Close the window once it has faded out

					this.Invoke(CloseWindow);
				}
			}
			txtStatus.Text = _status;
		}
	}
}
