using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using AutoTouchDLL;
using Xunit;

namespace AutoTouch.Tests.Dialogs
{
	/// <summary>
	/// The dialogs' tests run one at a time, with blank arrow images in a temporary folder for
	/// TouchListbox and KeyScreen to load. The image names are pointed there, as a skin would,
	/// rather than changing the process-wide current folder under other collections' feet.
	/// </summary>
	[CollectionDefinition("Dialogs")]
	public class DialogsCollection : ICollectionFixture<ArrowImagesFolder>
	{
	}

	public class ArrowImagesFolder : IDisposable
	{
		private readonly string _up = ControllingForm.strFileUpArrow;
		private readonly string _down = ControllingForm.strFileDownArrow;
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "dialogs-" + Guid.NewGuid().ToString("N"));

		public ArrowImagesFolder()
		{
			Directory.CreateDirectory(_folder);
			ControllingForm.strFileUpArrow = Blank(_up);
			ControllingForm.strFileDownArrow = Blank(_down);
		}

		private string Blank(string name)
		{
			string path = Path.Combine(_folder, name);
			using (Bitmap bitmap = new Bitmap(8, 8))
				bitmap.Save(path, ImageFormat.Bmp);
			return path;
		}

		public void Dispose()
		{
			ControllingForm.strFileUpArrow = _up;
			ControllingForm.strFileDownArrow = _down;
			Directory.Delete(_folder, true);
		}
	}

	internal static class DialogDriver
	{
		/// <summary>
		/// Shows the dialog modally and runs the steps once it is on screen. A dialog the steps
		/// leave open is ended with Abort, so a broken dialog fails the test instead of hanging it.
		/// </summary>
		public static DialogResult Drive(Form form, Action steps)
		{
			Exception error = null;
			form.Shown += delegate
			{
				form.BeginInvoke((MethodInvoker) delegate
				{
					try
					{
						steps();
					}
					catch (Exception e)
					{
						error = e;
					}
					if (form.DialogResult == DialogResult.None)
						form.DialogResult = DialogResult.Abort;
				});
			};
			DialogResult result = form.ShowDialog();
			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
			return result;
		}

		public static Button Key(Control root, string text)
		{
			foreach (Control child in root.Controls)
			{
				Button button = child as Button;
				if (button != null && button.Text == text)
					return button;
				button = Key(child, text);
				if (button != null)
					return button;
			}
			return null;
		}

		/// <summary>Clicks the buttons with these texts, as a finger would.</summary>
		public static void Press(Control root, params string[] texts)
		{
			foreach (string text in texts)
			{
				Button button = Key(root, text);
				Assert.True(button != null, "no button " + text);
				button.PerformClick();
			}
		}

		public static Control Named(Control root, string name)
		{
			return root.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// Runs the steps on the next dialog of type T that the code under test shows, once it is
		/// on screen; a dialog the steps leave open is ended with Abort. The caller disposes the
		/// timer.
		/// </summary>
		public static Timer Answer<T>(Action<T> steps) where T : Form
		{
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				T dialog = null;
				foreach (Form f in Application.OpenForms)
					if (f is T && f.Visible && !f.InvokeRequired)
						dialog = (T) f;
				if (dialog == null)
					return;
				timer.Stop();
				steps(dialog);
				if (dialog.DialogResult == DialogResult.None)
					dialog.DialogResult = DialogResult.Abort;
			};
			timer.Start();
			return timer;
		}

		/// <summary>
		/// Builds the hub and waits until its splash thread has closed its form and ended, so that no
		/// second UI thread still paints while the test goes on. A splash form that its thread makes
		/// only after the hub's Done is closed here.
		/// </summary>
		public static ControllingForm StartHub(ATBase main)
		{
			ControllingForm hub = new ControllingForm(main);
			System.Threading.Thread splash = (System.Threading.Thread) typeof(SplashScreen).GetField("_thread", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			for (int i = 0; splash != null && splash.IsAlive && i < 1000; i++)
			{
				SplashScreen.Done();
				System.Threading.Thread.Sleep(10);
			}
			return hub;
		}

		/// <summary>
		/// Saves settings where SettingsForm reads them, with its own writer:
		/// GetAppDataPath() + "\\Settings.xml".
		/// </summary>
		public static void SaveSettings(SettingsData data)
		{
			string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\AutoTouch";
			Directory.CreateDirectory(appData);
			SettingsForm saver = new SettingsForm();
			typeof(SettingsForm).GetField("_settingsData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(saver, data);
			typeof(SettingsForm).GetMethod("SaveFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(saver, new object[] { appData + "\\Settings.xml" });
			saver.Dispose();
		}

		/// <summary>Raises a protected Control event method, such as OnClick or OnMouseUp.</summary>
		public static void Raise(Control control, string method, EventArgs e)
		{
			typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
		}
	}
}
