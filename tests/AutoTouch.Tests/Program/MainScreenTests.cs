using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using AutoTouch.Tests.Dialogs;
using AutoTouchDLL;
using Xunit;

namespace AutoTouch.Tests.Program
{
	/// <summary>
	/// The program as MainScreen.Main starts it, run from the test's output folder, which holds the
	/// program folder's files (the BlackMetal skin and the plug-in pages), with the settings in a
	/// fresh application data folder.
	/// </summary>
	[Collection("Dialogs")]
	public class MainScreenTests : IDisposable
	{
		readonly string _root = Path.Combine(Path.GetTempPath(), "main-" + Guid.NewGuid().ToString("N"));
		readonly string _config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
		readonly string _folder = Directory.GetCurrentDirectory();
		/// <summary>
		/// Kept because the program can overwrite these statics, and they would otherwise leak into
		/// later tests.
		/// </summary>
		readonly string _up = ControllingForm.strFileUpArrow, _down = ControllingForm.strFileDownArrow;
		readonly MainScreen _main;
		ControllingForm _hub;

		public MainScreenTests()
		{
			Directory.CreateDirectory(_root);
			// Settings go to _root/AutoTouch/Settings.xml, so no run reads or writes the user's
			// real settings.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _root);
			// Relative paths such as "BlackMetal/Pressed.png" resolve against the program's
			// folder, not the test runner's.
			Directory.SetCurrentDirectory(Path.GetDirectoryName(typeof(MainScreen).Assembly.Location));
			_main = new MainScreen();
		}

		public void Dispose()
		{
			if (_hub != null)
				_hub.Close();
			_main.Dispose();
			ControllingForm.strFileUpArrow = _up;
			ControllingForm.strFileDownArrow = _down;
			// The current folder and config variable are put back so later tests in the collection
			// start from the runner's state.
			Directory.SetCurrentDirectory(_folder);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
			Directory.Delete(_root, true);
		}

		ControllingForm Start()
		{
			_hub = DialogDriver.StartHub(_main);
			Assert.True(_hub.Initialised);
			return _hub;
		}

		static ATBase Showing(ControllingForm hub)
		{
			return (ATBase) typeof(ControllingForm).GetField("_showingform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hub);
		}

		static Point Centre(ATBase page, string hotspot)
		{
			HotSpots spots = (HotSpots) typeof(ATBase).GetField("_hotspots", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
			Rectangle rc = spots[hotspot].RC;
			// For a hotspot at (10, 20) sized 100 by 40 this gives (60, 40).
			return new Point(rc.X + rc.Width / 2, rc.Y + rc.Height / 2);
		}

		static void Down(ATBase page, Point p)
		{
			// The parameter types pick the (object, MouseEventArgs) overload; a lookup by name
			// alone would be ambiguous if ATBase also had the one-argument override.
			typeof(ATBase).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(object), typeof(MouseEventArgs) }, null)
				.Invoke(page, new object[] { page, new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0) });
		}

		/// <summary>Taps a hotspot of the page, as a finger would.</summary>
		static void Tap(ATBase page, string hotspot)
		{
			Point p = Centre(page, hotspot);
			Down(page, p);
			DialogDriver.Raise(page, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
		}

		static void Activate(Form form)
		{
			typeof(Form).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { EventArgs.Empty });
		}

		static Color Painted(ATBase page, Point p)
		{
			using (Bitmap bitmap = new Bitmap(page.Width, page.Height))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
					typeof(ATBase).GetMethod("OnPaint", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { new PaintEventArgs(g, page.ClientRectangle) });
				return bitmap.GetPixel(p.X, p.Y);
			}
		}

		[Fact]
		public void StartShowsTheMainScreenInTheSkinsColours()
		{
			ControllingForm hub = Start();

			Assert.Same(_main, Showing(hub));
			Assert.True(_main.Visible);
			Assert.Equal("BlackMetal", ControllingForm.strSkinName);
			Assert.Equal(Color.FromArgb(32, 32, 32).ToArgb(), ControllingForm.colorBackground.ToArgb());
			Assert.NotNull(_main.BackgroundImage);
		}

		[Fact]
		public void PageHotspotsSwitchPagesAndHomeReturns()
		{
			ControllingForm hub = Start();

			foreach (string page in new[] { "Music", "Navigation" })
			{
				Tap(_main, page);
				ATBase shown = Showing(hub);
				Assert.Equal(page + "Form", shown.GetType().Name);
				Assert.True(shown.Visible);
				Assert.False(_main.Visible);

				Tap(shown, "home");
				Assert.Same(_main, Showing(hub));
				Assert.True(_main.Visible);
			}
		}

		[Fact]
		public void DayAndNightHotspotsReloadTheSkin()
		{
			ControllingForm hub = Start();
			// Red is not a skin colour, so seeing the skin's background again proves the skin was
			// reloaded.
			ControllingForm.colorBackground = Color.Red;

			Tap(_main, "night");
			Assert.False(hub.UseDaySkin);
			Assert.Equal(Color.FromArgb(32, 32, 32).ToArgb(), ControllingForm.colorBackground.ToArgb());

			Tap(_main, "day");
			Assert.True(hub.UseDaySkin);
		}

		[Fact]
		public void SettingsPageSavesOnDoneAndRestoresOnCancel()
		{
			ControllingForm hub = Start();
			SettingsForm settings = hub.formSettings;
			Tap(_main, "settings");
			Assert.Same(settings, Showing(hub));
			// The settings page is activated by hand because no real window activation happens
			// here.
			Activate(settings); Assert.Equal(80, ((TrackBar) DialogDriver.Named(settings, "volumeMusic")).Value);

			((CheckBox) DialogDriver.Named(settings, "checkBoxVoice")).Checked = true;
			ControllingForm.colorBackground = Color.Red;
			DialogDriver.Press(settings, "Done");
			Assert.True(settings.UseVoiceNavigation);
			Assert.Equal(Color.FromArgb(32, 32, 32).ToArgb(), ControllingForm.colorBackground.ToArgb());
			Assert.True(File.Exists(Path.Combine(_root, "AutoTouch", "Settings.xml")));
			Assert.Same(_main, Showing(hub));

			Tap(_main, "settings");
			Activate(settings);
			((CheckBox) DialogDriver.Named(settings, "checkBoxVoice")).Checked = false;
			DialogDriver.Press(settings, "Cancel");
			// Cancel drops the unchecked box and keeps the value saved by Done.
			Assert.True(settings.UseVoiceNavigation);
			Assert.Same(_main, Showing(hub));
		}

		[Fact]
		public void ApplicationHotspotStartsItsProgram()
		{
			Start();
			string mark = Path.Combine(_root, "started");
			string script = Path.Combine(_root, "start.sh");
			File.WriteAllText(script, "#!/bin/sh\ntouch '" + mark + "'\n");
			System.Diagnostics.Process.Start("chmod", "+x '" + script + "'").WaitForExit();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<Main><Applications clock='" + script + "' /></Main>");
			_main.ParseSkin(doc.DocumentElement);

			Tap(_main, "clock");
			// The program starts on its own process, so this waits up to 100 × 50 ms = 5 seconds
			// for the mark file.
			for (int i = 0; i < 100 && !File.Exists(mark); i++)
				System.Threading.Thread.Sleep(50);
			Assert.True(File.Exists(mark));
		}

		[Fact]
		public void SystemMenuExitAndItsConfirmationEndTheProgram()
		{
			ControllingForm hub = Start();
			hub.Show();
			bool closed = false;
			hub.FormClosed += delegate { closed = true; };

			// The confirmation menu opens only after Exit is pressed in the first menu, so its
			// answer is registered from inside the first one.
			using (DialogDriver.Answer<TouchMenu>(menu => { DialogDriver.Press(menu, "Exit"); DialogDriver.Answer<TouchMenu>(sure => DialogDriver.Press(sure, "Exit Application")); }))
				Tap(_main, "system");

			Assert.True(closed);
		}

		[Fact]
		public void PressedLookShowsOnlyWhileAHotspotIsHeld()
		{
			Start();
			Point p = Centre(_main, "prev");
			Color pressed = ((Bitmap) Image.FromFile("BlackMetal/Pressed.png")).GetPixel(0, 0);

			Down(_main, p);
			Assert.Equal(pressed.ToArgb(), Painted(_main, p).ToArgb());
			DialogDriver.Raise(_main, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
			Assert.NotEqual(pressed.ToArgb(), Painted(_main, p).ToArgb());

			// A press away from the prev hotspot must not make it look pressed.
			Down(_main, new Point(790, 590));
			Assert.NotEqual(pressed.ToArgb(), Painted(_main, p).ToArgb());
		}

		[Fact]
		public void BrokenSkinShowsTheErrorReportAndStopsTheStart()
		{
			string skin = Path.Combine(_root, "broken.xml");
			// The unclosed XML makes loading fail, and both day and night skins point to it, so
			// there is no skin to fall back to.
			File.WriteAllText(skin, "<AutoTouchSkin><Main>");
			DialogDriver.SaveSettings(new SettingsData { strSkin = skin, strNightSkin = skin });

			string report = null;
			using (DialogDriver.Answer<ErrorReport>(f => { report = f.MessageText; DialogDriver.Press(f, "OK"); }))
				_hub = DialogDriver.StartHub(_main);

			Assert.False(_hub.Initialised);
			Assert.StartsWith("Failed to load skin file.", report);
		}
	}
}
