using System;
using System.Windows.Forms;
using AutoTouchDLL;
using Xunit;

namespace AutoTouch.Tests.Dialogs
{
	[Collection("Dialogs")]
	public class TouchKeyboardTests
	{
		private static KeyScreen Places()
		{
			KeyScreen screen = new KeyScreen();
			screen.AutoComplete = true;
			// Sorted by the combo: Leeds 0, London 1, Paris 2.
			screen.AutoCompleteStrings = new string[] { "Paris", "London", "Leeds" };
			return screen;
		}

		[Fact]
		public void KeysTypeAndEnterReturnsTheText()
		{
			KeyScreen screen = new KeyScreen();
			DialogResult result = DialogDriver.Drive(screen, () =>
				DialogDriver.Press(screen, "H", "I", "X", "Back", "Space", "4", "2", "Enter"));
			Assert.Equal(DialogResult.OK, result);
			Assert.Equal("HI 42", screen.EnteredText);
		}

		[Fact]
		public void AutoCompleteRefusesAKeyThatLeavesTheList()
		{
			KeyScreen screen = Places();
			string typed = null;
			DialogResult result = DialogDriver.Drive(screen, () =>
			{
				DialogDriver.Press(screen, "L", "E", "Z", "E");
				typed = DialogDriver.Named(screen, "touchKeyboard").Text;
				DialogDriver.Press(screen, "Enter");
			});
			Assert.Equal(DialogResult.OK, result);
			Assert.Equal("LEE", typed);
			Assert.Equal("Leeds", screen.EnteredText);
		}

		[Fact]
		public void ArrowsMoveThroughTheListAndRestartTheTyping()
		{
			KeyScreen screen = Places();
			DialogResult result = DialogDriver.Drive(screen, () =>
			{
				DialogDriver.Press(screen, "P");
				DialogDriver.Raise(DialogDriver.Named(screen, "pictureBoxUpArrow"), "OnClick", EventArgs.Empty);
				Assert.Equal("London", screen.EnteredText);
				// After an arrow the keys start a new word: "L", not "PL".
				DialogDriver.Press(screen, "L");
				Assert.Equal("Leeds", screen.EnteredText);
				DialogDriver.Raise(DialogDriver.Named(screen, "pictureboxDownArrow"), "OnClick", EventArgs.Empty);
				DialogDriver.Press(screen, "Enter");
			});
			Assert.Equal(DialogResult.OK, result);
			Assert.Equal("London", screen.EnteredText);
		}
	}
}
