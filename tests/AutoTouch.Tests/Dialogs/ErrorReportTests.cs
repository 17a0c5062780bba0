using System.Windows.Forms;
using AutoTouchDLL;
using Xunit;

namespace AutoTouch.Tests.Dialogs
{
	[Collection("Dialogs")]
	public class ErrorReportTests
	{
		[Fact]
		public void ShowsTheTextReadOnlyUntilOk()
		{
			string text = "Failed to load skin file.\r\nSystem.Xml.XmlException: bad\r\n\r\nStack Trace";
			ErrorReport report = new ErrorReport();
			report.MessageText = text;
			TextBox box = null;
			DialogResult result = DialogDriver.Drive(report, () =>
			{
				box = (TextBox) DialogDriver.Named(report, "textBoxMessage");
				Assert.True(box.Visible);
				DialogDriver.Press(report, "OK");
			});
			Assert.Equal(DialogResult.OK, result);
			Assert.Equal(text, box.Text);
			Assert.True(box.ReadOnly);
		}
	}
}
