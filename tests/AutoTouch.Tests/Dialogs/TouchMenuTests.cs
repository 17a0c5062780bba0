using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using AutoTouchDLL;
using Xunit;

namespace AutoTouch.Tests.Dialogs
{
	[Collection("Dialogs")]
	public class TouchMenuTests
	{
		private static TouchMenu SystemMenu()
		{
			TouchMenu menu = new TouchMenu();
			menu.Text = "Settings Menu";
			menu.MenuItems = new string[] { "Exit", "Hibernate" };
			menu.EnableItems = new bool[] { true, true };
			return menu;
		}

		[Fact]
		public void PressingAnItemGivesOkAndItsIndex()
		{
			TouchMenu menu = SystemMenu();
			Assert.Equal(DialogResult.OK, DialogDriver.Drive(menu, () => DialogDriver.Press(menu, "Hibernate")));
			Assert.Equal(1, menu.ClickedItem);
		}

		[Fact]
		public void CancelGivesCancelAndNoItem()
		{
			TouchMenu menu = SystemMenu();
			Assert.Equal(DialogResult.Cancel, DialogDriver.Drive(menu, () => DialogDriver.Press(menu, "Cancel")));
			Assert.Equal(-1, menu.ClickedItem);
		}

		[Fact]
		public void DisabledItemCannotBePressed()
		{
			TouchMenu menu = SystemMenu();
			menu.EnableItems = new bool[] { false, true };
			DialogResult result = DialogDriver.Drive(menu, () => DialogDriver.Press(menu, "Exit"));
			Assert.Equal(DialogResult.Abort, result);
			Assert.Equal(-1, menu.ClickedItem);
		}

		[Fact]
		public void MoreFlagsThanItemsIsFine()
		{
			// The exit confirmation passes two flags for its one item.
			TouchMenu menu = new TouchMenu();
			menu.MenuItems = new string[] { "Exit Application" };
			menu.EnableItems = new bool[] { true, true };
			Assert.Equal(DialogResult.OK, DialogDriver.Drive(menu, () => DialogDriver.Press(menu, "Exit Application")));
			Assert.Equal(0, menu.ClickedItem);
		}

		[Fact]
		public void SlideUpStartsBelowAndEndsWhereThePlainMenuRests()
		{
			TouchMenu plain = SystemMenu();
			Point rest = Point.Empty;
			DialogDriver.Drive(plain, () => rest = plain.Location);

			TouchMenu sliding = SystemMenu();
			sliding.ShowFlags = 0x00040008u;
			int firstTop = 0;
			Point end = Point.Empty;
			DialogDriver.Drive(sliding, () =>
			{
				firstTop = sliding.Top;
				Stopwatch watch = Stopwatch.StartNew();
				while (sliding.Top != rest.Y && watch.ElapsedMilliseconds < 3000)
				{
					Application.DoEvents();
					Thread.Sleep(10);
				}
				end = sliding.Location;
			});
			Assert.True(firstTop > rest.Y + 20, "started at " + firstTop + ", rests at " + rest.Y);
			Assert.Equal(rest, end);
		}
	}
}
