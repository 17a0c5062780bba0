using System.Collections;
using System.Linq;
using System.Windows.Forms;
using AutoTouchDLL;
using Xunit;

namespace AutoTouch.Tests.Dialogs
{
	[Collection("Dialogs")]
	public class ChooseItemTests
	{
		private static ChooseItem Albums(bool singleSelect)
		{
			ChooseItem choose = new ChooseItem();
			choose.SingleSelect = singleSelect;
			choose.Items = new string[] { "All", "Blue", "Red" };
			return choose;
		}

		/// <summary>Taps a row of the list, as a finger would.</summary>
		private static void Tap(Form form, int row)
		{
			Control panel = DialogDriver.Named(form, "panelListbox");
			DialogDriver.Raise(panel, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 20, row * panel.Parent.Font.Height + 2, 0));
		}

		private static string[] Keys(Hashtable table)
		{
			return table.Keys.Cast<string>().OrderBy(k => k).ToArray();
		}

		[Fact]
		public void SelectGivesOkWithTheTickedItems()
		{
			ChooseItem choose = Albums(false);
			DialogResult result = DialogDriver.Drive(choose, () =>
			{
				Tap(choose, 0);
				Tap(choose, 2);
				DialogDriver.Press(choose, "Select");
			});
			Assert.Equal(DialogResult.OK, result);
			Assert.Equal(new[] { "All", "Red" }, Keys(choose.SelectedItems));
		}

		[Fact]
		public void CancelGivesCancel()
		{
			ChooseItem choose = Albums(false);
			Assert.Equal(DialogResult.Cancel, DialogDriver.Drive(choose, () =>
			{
				Tap(choose, 1);
				DialogDriver.Press(choose, "Cancel");
			}));
		}

		[Fact]
		public void SingleSelectKeepsOnlyTheLastTap()
		{
			ChooseItem choose = Albums(true);
			DialogResult result = DialogDriver.Drive(choose, () =>
			{
				Tap(choose, 1);
				Tap(choose, 2);
				DialogDriver.Press(choose, "Select");
			});
			Assert.Equal(DialogResult.OK, result);
			Assert.Equal(new[] { "Red" }, Keys(choose.SelectedItems));
		}

		[Fact]
		public void PagingShowsEveryRowAndNewItemsStartAtTheTop()
		{
			ChooseItem choose = new ChooseItem();
			choose.Items = Enumerable.Range(0, 40).Select(i => i.ToString()).ToArray();
			Control panel = DialogDriver.Named(choose, "panelListbox");
			int top = -1;
			DialogDriver.Drive(choose, () =>
			{
				DialogDriver.Raise(DialogDriver.Named(choose, "pictureBoxDownArrow"), "OnClick", System.EventArgs.Empty);
				Tap(choose, 0);
				top = int.Parse(Keys(choose.SelectedItems).Single());
				choose.Items = new string[] { "All", "Blue", "Red" };
				Tap(choose, 0);
				DialogDriver.Press(choose, "Select");
			});
			// The first row of the second page is the one just below the first page's last whole row.
			Assert.Equal(panel.ClientSize.Height / panel.Parent.Font.Height, top);
			Assert.Equal(new[] { "All" }, Keys(choose.SelectedItems));
		}
	}
}
