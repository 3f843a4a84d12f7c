using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Automation.Peers;
using Windows.UI.Xaml.Controls;
using Xunit;

namespace BRABEREX.Tests {
	/// <summary>
	/// The app as the host starts it; one test after another, since the window and the console are the process's.
	/// </summary>
	public class AppTests {
		/// <summary>
		/// A page that can't be made.
		/// </summary>
		public class BrokenPage : Page {
			public BrokenPage() {
				throw new InvalidOperationException("Broken on purpose");
			}
		}

		/// <summary>
		/// Starts the app with no input, and gives back the page its window shows.
		/// </summary>
		private static MainPage Start() {
			// Empty input ends Start's console loop at once, so Start returns with the page made
			// and the app suspended.
			Console.SetIn(new StringReader(""));
			Application.Start(p => new App());
			return (MainPage)((Frame)Window.Current.Content).Content;
		}

		private static string Text(Page page, string name) {
			return page.FindName(name) is TextBox box ? box.Text : ((TextBlock)page.FindName(name)).Text;
		}

		private static void Click(Page page, string name) {
			new ButtonAutomationPeer((Button)page.FindName(name)).Invoke();
		}

		/// <summary>
		/// Checks that the page shows only step 0, and gives back T's lines with the private keys.
		/// </summary>
		private static string AssertStepZero(Page page) {
			Assert.Equal("On step 0", Text(page, "txtStatus"));
			Assert.Matches("^[01]{6}$", Text(page, "txtMessage"));
			// 36 bits: six per bit of the six-bit message made at reset.
			var keys = Regex.Match(Text(page, "txtTMessage"), @"^0: .* A \(id 0\): ([01]{36})\r?\n0: .* B \(id 1\): ([01]{36})$");
			Assert.True(keys.Success);
			Assert.Equal("0: (verified assumption) Private key with T (id 0): " + keys.Groups[1].Value, Text(page, "txtAMessage"));
			Assert.Equal("0: (verified assumption) Private key with T (id 1): " + keys.Groups[2].Value, Text(page, "txtBMessage"));
			return keys.Value;
		}

		[Fact]
		public void StartShowsStepZero() {
			AssertStepZero(Start());
		}

		[Fact]
		public void NegotiatesKeyAndSendsTypedMessage() {
			var page = Start();
			string key = "";
			// Step 15 needs four key bits to encrypt the four-bit message rather than stop. Twelve
			// quanta give that in about 93% of runs, and Reset starts a run with fresh quanta.
			for (int tries = 0; tries < 20 && key.Length < 4; tries++) {
				Click(page, "btnReset");
				((TextBox)page.FindName("txtMessage")).Text = "1011";
				try {
					for (int i = 0; i < 14; i++) Click(page, "btnNext");
					key = Regex.Match(Text(page, "txtAMessage"), "Negotiated key, .* with B: ([01]*)$").Groups[1].Value;
				} catch (IndexOutOfRangeException) {
					// Too few pad bits negotiated with T, about one run in seven hundred: go again
				}
			}
			Assert.Matches(@"\n7: \(verified\) Decrypted .*: 01\r?\n", Text(page, "txtTMessage"));
			// The key is B's values where B read in the orientation A sent in
			string[] sent = Regex.Match(Text(page, "txtAMessage"), @"\n2: [^:]*: (.*) \r?\n").Groups[1].Value.Split(' ');
			string[] read = Regex.Match(Text(page, "txtBMessage"), @"\n2: [^:]*: (.*) \r?\n").Groups[1].Value.Split(' ');
			// Keeps B's bit wherever the orientation symbols match; each printed quantum is its
			// symbol followed by its bit.
			Assert.Equal(string.Concat(read.Where((q, j) => q[0] == sent[j][0]).Select(q => q[1])), key);

			Click(page, "btnNext");
			string encrypted = string.Concat("1011".Select((bit, j) => bit == key[j] ? '0' : '1'));
			Assert.EndsWith("ENCRYPT(1011) = " + encrypted, Text(page, "txtAMessage"));
			Assert.EndsWith("DECRYPT(" + encrypted + ") = 1011", Text(page, "txtBMessage"));

			Click(page, "btnNext");
			Assert.Equal("Already done! There is no step 16.", Text(page, "txtStatus"));
		}

		[Fact]
		public void KeyShorterThanMessageIsNotUsed() {
			var page = Start();
			// Twelve bits, so that the pads negotiated with T are ample; the key is read from 36 quanta
			((TextBox)page.FindName("txtMessage")).Text = "101101011010";
			for (int i = 0; i < 14; i++) Click(page, "btnNext");

			((TextBox)page.FindName("txtMessage")).Text = new string('1', 37);
			Click(page, "btnNext");
			Assert.Equal("The negotiated key is shorter than the message! Reset to try again.", Text(page, "txtStatus"));
			Assert.DoesNotContain("\n15: ", Text(page, "txtAMessage"));
		}

		[Fact]
		public void ResetGoesBackToStepZeroWithNewKeys() {
			var page = Start();
			string keys = AssertStepZero(page);
			for (int i = 0; i < 3; i++) Click(page, "btnNext");

			Click(page, "btnReset");
			// Two fresh pairs of 36-bit keys match with a chance of 2^-72.
			Assert.NotEqual(keys, AssertStepZero(page));
		}

		[Fact]
		public void PageThatFailsToLoadEndsTheApp() {
			Start();
			// The stub Frame catches the page's exception and raises NavigationFailed, so this
			// Exception comes from a NavigationFailed handler.
			var e = Assert.Throws<Exception>(() => ((Frame)Window.Current.Content).Navigate(typeof(BrokenPage), null));
			Assert.Equal("Failed to load Page " + typeof(BrokenPage).FullName, e.Message);
		}
	}
}
