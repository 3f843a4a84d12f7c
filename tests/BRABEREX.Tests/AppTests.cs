using System.IO;
using System.Text.RegularExpressions;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Xunit;

namespace BRABEREX.Tests {
	/// <summary>
	/// The app as the host starts it; one test after another, since the window and the console are the process's.
	/// </summary>
	public class AppTests {
		/// <summary>
		/// Starts the app with no input, and gives back the page its window shows.
		/// </summary>
		private static MainPage Start() {
			System.Console.SetIn(new StringReader(""));
			Application.Start(p => new App());
			return (MainPage)((Frame)Window.Current.Content).Content;
		}

		private static string Text(Page page, string name) {
			return ((TextBox)page.FindName(name)).Text;
		}

		[Fact]
		public void StartShowsStepZero() {
			var page = Start();

			Assert.Matches("^[01]{6}$", Text(page, "txtMessage"));
			var keys = Regex.Match(Text(page, "txtTMessage"), @"^0: .* A \(id 0\): ([01]{36})\r?\n0: .* B \(id 1\): ([01]{36})$");
			Assert.True(keys.Success);
			Assert.Equal("0: (verified assumption) Private key with T (id 0): " + keys.Groups[1].Value, Text(page, "txtAMessage"));
			Assert.Equal("0: (verified assumption) Private key with T (id 1): " + keys.Groups[2].Value, Text(page, "txtBMessage"));
			Assert.Equal("On step 0", ((TextBlock)page.FindName("txtStatus")).Text);
		}
	}
}
