using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace BRABEREX {

	/// <summary>
	/// Quantum key negotiator demo!
	/// </summary>
	public sealed partial class MainPage : Page {

		// Quantum-necessity randomness
		private Random r = new Random();

		// Which step of the emulation we are in, and randomly generated private keys
		private int onStep = 0;
		private string Ka = "", Kb = "";

		// Transmitted quanta between A and B, A and T, and B and T.
		private List<Quanta> AB = new List<Quanta>(), AT = new List<Quanta>(), BT = new List<Quanta>();

		// Pads negotiated with T by A and B (printed form, orientations and values).
		private string Pa = "", PaO = "", PaV = "";
		private string Pb = "", PbO = "", PbV = "";

		// Generic crypted variables
		private string Ma = "", Mb = "";
		/// <summary>
		/// Mb carries each step's result into the next, from step 10's padded bases to step 14's
		/// key, so the steps only work in order. MbPermanent keeps step 11's result for step 14.
		/// </summary>
		private string MbPermanent = "";

		public MainPage() {
			// InitializeComponent must come first: the reset writes to the text boxes it sets up.
			// The reset ignores its sender and arguments, hence the nulls.
			this.InitializeComponent();

			// For ease of use, when the application is launched, it should be reset.
			btnReset_Click(null, null);
		}

		/// <summary>
		/// Adds a new message to the text box provided, including indication as to which step the message is happening.
		/// </summary>
		/// <param name="t">Text box to add message to.</param>
		/// <param name="message">Message to add.</param>
		private void AddMessage(TextBox t, string message) {

			// Add a new line to the beginning of the message if already messages in the text box
			if (t.Text.Length > 0) t.Text += Environment.NewLine;

			// Insert our new message from off the bat
			t.Text += onStep + ": " + message;

			// Scroll to the bottom of the text box
			DependencyObject parent = VisualTreeHelper.GetChildrenCount(t) > 0 ? VisualTreeHelper.GetChild(t, 0) : null;
			if (parent != null) {
				for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(parent) - 1; i++) {
					var child = VisualTreeHelper.GetChild(parent, i);
					if (child is ScrollViewer) {
						((ScrollViewer)child).ChangeView(0, ((ScrollViewer)child).ExtentHeight, 1);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Step 0: Pseudo-channel communications.
		/// </summary>
		public void AssumptionsStep() {

			// Generate the private keys
			int l = 6 * txtMessage.Text.Length;

			Ka = RandomBits(l);
			Kb = RandomBits(l);

			// Send messages out
			AddMessage(txtTMessage, "(verified assumption) Private key with A (id 0): " + Ka);
			AddMessage(txtTMessage, "(verified assumption) Private key with B (id 1): " + Kb);
			AddMessage(txtAMessage, "(verified assumption) Private key with T (id 0): " + Ka);
			AddMessage(txtBMessage, "(verified assumption) Private key with T (id 1): " + Kb);
		}

		/// <summary>
		/// Generates a random sequence of bits (y'know, for the bases and what not later)
		/// </summary>
		/// <param name="i">Length of the sequence</param>
		/// <returns>Pseudorandom sequence of bits.</returns>
		public string RandomBits(int i) {
			string returnValue = "";
			for (int j = 0; j < i; j++) {
				returnValue += (r.Next() % 2).ToString();
			}
			return returnValue;
		}

		/// <summary>
		/// Generates a brand new message.
		/// </summary>
		public void ResetMessage() {
			txtMessage.Text = RandomBits(6);
			txtStatus.Text = "On step " + onStep;
		}

		private char PrintOrientation(string s) {
			if (s.Length > 0) return PrintOrientation(s[0]);
			return '\0';
		}
		private char PrintOrientation(char c) {
			switch (c) {
				case '1':
					return '⊕';
				case '0':
					return '⊗';
				default:
					return c;
			}
		}
		private string PrintOrientation(bool orientation) {
			return orientation ? "⊕" : "⊗";
		}
		private string PrintValue(bool val) {
			return val ? "1" : "0";
		}

		/// <summary>
		/// Prints a list of quanta as a string.
		/// </summary>
		private string PrintQuanta(bool sender, List<Quanta> quanta) {
			string returnValue = "";

			// Uses the sent orientation if you're sending and the read orientation if you're receiving
			foreach (var q in quanta) {
				bool orientation = sender ? q.GetSentOrientation() : q.GetReadOrientation();
				returnValue += PrintOrientation(orientation) + PrintValue(q.ReRead(orientation)) + " ";
			}
			return returnValue;
		}
		/// <summary>
		/// You can reverse engineer the orientations by looking at which qbits were in valid negotiation.
		/// This function prints them out, and also sets the variable values to them. Unfortunately, it modifies a lot of variables
		/// across one process, so using ref parameters is handy.
		/// </summary>
		private string PrintNegotiatedQuanta(ref string values, ref string orientations, List<Quanta> quanta) {
			string returnValue = "";
			values = "";
			orientations = "";

			foreach (var q in quanta) {
				if (q.Negotiated()) {
					values += PrintValue(q.ReRead(q.GetReadOrientation()));
					orientations += PrintOrientation(q.GetReadOrientation());
					returnValue += PrintOrientation(q.GetReadOrientation()) + PrintValue(q.ReRead(q.GetReadOrientation())) + " ";
				}
			}

			return returnValue;
		}
		/// <summary>
		/// The quantum version of a one-time-pad. Have to use bit-twiddling.
		/// All OTP functions are in the form of f(x, y) = (x + y) % 2, so they all make padding().
		/// Note the way Padding is done: ^, where the bits which are xor'ed are aligned to their respective orienttions
		/// </summary>
		private char Padding(char a, char b) {
			// Orientation symbols become bits first (⊕ as 1, ⊗ as 0), so symbol text and bit text
			// can be mixed: Padding('⊕', '0') is '1'. Any other character is compared as it is.
			if (a.Equals('⊕')) a = '1';
			if (a.Equals('⊗')) a = '0';
			if (b.Equals('⊕')) b = '1';
			if (b.Equals('⊗')) b = '0';

			return a.Equals(b) ? '0' : '1';
		}
		/// <summary>
		/// XOR undoes itself, so all four are one function, and the same key applied twice gives
		/// the bit back.
		/// </summary>
		private char Encryption(char a, char key) {
			return Padding(a, key);
		}
		private char Unpadding(char a, char b) {
			return Padding(a, b);
		}
		private char Decryption(char a, char key) {
			return Padding(a, key);
		}

		/// <summary>
		/// The gist of the program: goes through step by step each process to negotiate public bases and exchange a message.
		/// All the quantum-related steps are quite complicated, so they have these huge wrapper functions.
		/// Also if you are Trent you should really stop looking at Alice (id 0)s and Bob's (id 1) secrets
		/// </summary>
		private void btnNext_Click(object sender, RoutedEventArgs e) {
			// onStep advances before the step runs, so a step that throws is not run again by the
			// next click.
			onStep++;
			txtStatus.Text = "On step " + onStep;

			// Generic readers
			string reader = "", writer = "", nopad = "", basesForT = "", bases = "", basesForA = "", pa3ForB = "", pa3 = "", pa3ForA = "", pb2 = "", verifiedBases = "", key = "", encrypted = "", decrypted = "";

			switch (onStep) {
				// ID 0 wants to communicate with ID 1
				case 1:
					AddMessage(txtAMessage, "Sent B a message requesting secure key.");
					AddMessage(txtBMessage, "(unverified) Received message from A requesting secure key.");
					break;

				// ID 0 tries to send Quantum keys to ID 1. This is just a set of qbits sent between
				case 2:
					for (int k = 0; k < 3 * txtMessage.Text.Length; k++) {
						Quanta q1 = new Quanta(r);
						// B reads each quantum once, in a random orientation. The value is
						// dropped, later reads go through ReRead, and a second ReceiveValue would
						// throw.
						q1.ReceiveValue(r.NextDouble() > 0.5);
						AB.Add(q1);
					}

					AddMessage(txtAMessage, "Sent to B the following quanta: " + PrintQuanta(true, AB));
					AddMessage(txtBMessage, "(unverified) Received the following quanta allegedly from A: " + PrintQuanta(false, AB));
					break;

				// ID 0 requests a secure key from Trent
				case 3:
					AddMessage(txtAMessage, "Sent T a message requesting secure key.");
					AddMessage(txtTMessage, "(unverified) Received message from A requesting secure key.");
					break;

				// Trent sends a set of qbits to ID 0
				case 4:
					// About half of the 18 quanta per message bit negotiate. Later steps need at
					// least 3 pad bits per message bit plus 2 from PaV, and 6 per message bit from
					// PbV.
					for (int k = 0; k < 18 * txtMessage.Text.Length; k++) {
						Quanta q1 = new Quanta(r);
						q1.ReceiveValue(r.NextDouble() > 0.5);
						AT.Add(q1);
					}

					AddMessage(txtTMessage, "Sent to A the following quanta: " + PrintQuanta(true, AT));
					AddMessage(txtAMessage, "(unverified) Received the following quanta from T: " + PrintQuanta(false, AT));
					break;

				// Data from Step 4 is given as an input and used here, understand what values ID 0 can use
				case 5:
					Pa = PrintNegotiatedQuanta(ref PaV, ref PaO, AT);
					AddMessage(txtTMessage, "Negotiated Pa with alleged A: " + Pa);
					AddMessage(txtAMessage, "Negotiated Pa with alleged T: " + Pa);
					break;

				// ID 0 sends a confirmation of its identity to Trent, in the form of a message.
				case 6:
					// Pad(Encrypt(01), Pa1, Pa2)
					nopad = "01";
					reader = "";

					// Encryption
					for (int j = 0; j < nopad.Length; j++) {
						// Only Ka[0..1] and PaV[0..1] are used for the two-bit identity; step 11
						// starts A's pad at index 2, past them.
						reader += Encryption(nopad[j], Ka[j]).ToString();
					}
					nopad = reader;
					reader = "";

					// Padding
					for (int j = 0; j < nopad.Length; j++) {
						reader += Padding(nopad[j], PaV[j]).ToString();
					}

					Ma = reader;

					// Sender relays a message to Trent with identity '01' and says 'I want to talk to 1, hey Trent let 'em know'
					AddMessage(txtAMessage, "Sending T the message \"id 0 wants to comm with id 1\": PAD(ENCRYPT(01)) = " + Ma);
					AddMessage(txtTMessage, "(unverified) Supposed communication initiation message from A: " + Ma);
					break;

				// Trent receives the message from ID 0 and now knows
				case 7:
					// Unpad(Ma, Pa1, Pa2)
					reader = "";
					for (int j = 0; j < Ma.Length; j++) {
						reader += Unpadding(Ma[j], PaV[j]).ToString();
					}

					// Decryption
					nopad = reader;
					writer = "";
					for (int j = 0; j < nopad.Length; j++) {
						writer += Decryption(nopad[j], Ka[j]).ToString();
					}
					Ma = writer;
					AddMessage(txtTMessage, "(verified) Decrypted and depadded confirmed message from A to comm with B: " + Ma);

					// Ask B to check for the same and it should pass
					AddMessage(txtTMessage, "Sent B a message notifying of incoming secure key.");
					AddMessage(txtBMessage, "(unverified) Received message from T about incoming secure key.");
					break;

				// Send a set of qbits from T to B
				case 8:
					for (int k = 0; k < 18 * txtMessage.Text.Length; k++) {
						Quanta q1 = new Quanta(r);
						q1.ReceiveValue(r.NextDouble() > 0.5);
						BT.Add(q1);
					}

					AddMessage(txtTMessage, "Sent to B the following quanta: " + PrintQuanta(true, BT));
					AddMessage(txtBMessage, "(unverified) Received the following quanta allegedly from T: " + PrintQuanta(false, BT));
					break;

				// Data from Step 8 is given as an input, understand what values ID 1 can use
				case 9:
					Pb = PrintNegotiatedQuanta(ref PbV, ref PbO, BT);
					AddMessage(txtTMessage, "Negotiated Pb with alleged B: " + Pb);
					AddMessage(txtBMessage, "Negotiated Pb with alleged T: " + Pb);
					break;

				// Pass the readings of the orientation over to T
				case 10:
					// Assign the values and convert them into a ⊕, ⊗ notated string
					Mb = "";
					foreach (var k in AB) Mb += PrintOrientation(k.GetReadOrientation());

					// Print it out...
					basesForT = "";
					// Kb[j] must exist for each of the n quanta. Kb has six bits per message bit
					// at reset, and n is three per message bit at step 2, so the message may at
					// most double in between.
					for (int j = 0; j < Mb.Length; j++) {
						char c = Mb[j];
						// PrintOrientation(char) turns Padding's '0'/'1' back into ⊗/⊕, so the
						// text stays in orientation notation at each stage.
						c = PrintOrientation(Encryption(c, Kb[j]));
						c = PrintOrientation(Padding(c, PbV[j]));
						basesForT += c;
					}
					AddMessage(txtBMessage, "Sending encrypted, padded, read orientation from A to T: PAD(ENCRYPT(" + Mb + ")) = " + basesForT);
					Mb = basesForT;

					// Confirmation of the message read as a string character array
					AddMessage(txtTMessage, "Received alleged orientations from B: " + basesForT);
					break;

				// Trent orientation message confirmation
				case 11:
					bases = "";
					for (int j = 0; j < Mb.Length; j++) {
						char c = Mb[j];
						c = Unpadding(c, PbV[j]);
						c = Decryption(c, Kb[j]);
						// '1' becomes ⊕ and '0' becomes ⊗, the reverse of Padding's mapping, so
						// B's bases come out as sent in step 10.
						bases += PrintOrientation(c.Equals('1'));
					}
					AddMessage(txtTMessage, "(verified) Measurement bases from B: " + bases);

					// Pass the confirmation back to B.
					basesForA = "";
					for (int j = 0; j < bases.Length; j++) {
						char c = bases[j];
						// B's pad is used in halves of n = bases.Length bits. The first half hid
						// the bases in step 10; the second (Pb2) stays on them for A. A's pad
						// starts at index 2, past the two bits step 6 used. A pad too short for
						// these indices throws IndexOutOfRangeException.
						c = PrintOrientation(Padding(c, PbV[j + bases.Length]));
						c = PrintOrientation(Encryption(c, Kb[j]));
						c = PrintOrientation(Padding(c, PaV[j + 2]));
						basesForA += c;
					}
					AddMessage(txtTMessage, "Sending B's orientations to A: PAD(ENCRYPT(PAD(" + bases + "))) = " + basesForA);
					bases = "";

					// Pass the decryption and unpadding back to print out
					for (int j = 0; j < basesForA.Length; j++) {
						char c = basesForA[j];
						c = PrintOrientation(Unpadding(c, PaV[j + 2]));
						c = PrintOrientation(Decryption(c, Kb[j]));
						bases += c;
					}
					AddMessage(txtAMessage, "Received confirmed B's measurement bases: PAD(?) = " + bases);

					MbPermanent = Mb = bases;
					break;

				// Send to B, PaV3
				case 12:
					pa3ForB = "";
					for (int j = 0; j < Mb.Length; j++) {
						// Pa3 is PaV[len - n - 1 .. len - 2], leaving out the last bit, so PaV
						// needs at least n + 1 bits. With 60 bits and n = 18 this reads indices 41
						// to 58.
						char c = PaV[PaV.Length - Mb.Length + j - 1];
						c = Encryption(c, Kb[j]);
						c = Padding(c, PbV[PbV.Length - Mb.Length + j - 1]);
						pa3ForB = pa3ForB + c;
					}
					AddMessage(txtTMessage, "Sending PaV3 to B: PAD(ENCRYPT(" + PaV.Substring(PaV.Length - Mb.Length - 1, pa3ForB.Length) + ")) = " + pa3ForB);

					// Pass the confirmation back to B.
					pa3 = "";
					for (int j = 0; j < pa3ForB.Length; j++) {
						char c = pa3ForB[j];
						c = Unpadding(c, PbV[PbV.Length - pa3ForB.Length + j - 1]);
						c = Decryption(c, Kb[j]);
						pa3 += c;
					}
					AddMessage(txtBMessage, "Received verified Pa3: DECRYPT(UNPAD(" + pa3ForB + ")) = " + pa3);

					Mb = pa3;
					break;
				// Send to A, Mb
				case 13:
					pa3ForA = "";

					// Send A the 0s and 1s of the bases padded with Pb2
					for (int j = 0; j < Mb.Length; j++) {
						// Pb2 is PbV[n .. 2n - 1], the same bits as in step 11, which is what lets
						// A take them back out in step 14.
						pa3ForA += Padding(Mb[j], PbV[Mb.Length + j]);
					}
					AddMessage(txtBMessage, "Sending A Pa3 padded with Pb2: PAD(" + Mb + ") = " + pa3ForA);

					Mb = pa3ForA;
					break;

				// Confirm and verify via Trent
				case 14:
					pb2 = "";

					for (int j = 0; j < Mb.Length; j++) {
						// pa3ForA is Pa3 XOR Pb2, and Mb is as long as in step 12. So these PaV
						// indices are Pa3's, and what remains is Pb2.
						pb2 += Unpadding(Mb[j], PaV[PaV.Length - Mb.Length + j - 1]);
					}
					AddMessage(txtAMessage, "Received Pa3 padded with Pb2: UNPAD(" + Mb + ") => Pb2 = " + pb2);

					verifiedBases = "";
					for (int j = 0; j < pb2.Length; j++) {
						// Unpadding step 11's result with Pb2 gives B's bases back. For example,
						// bases ⊕⊗ with Pb2 10 were kept as ⊗⊗ and come back as ⊕⊗.
						verifiedBases += PrintOrientation(Unpadding(MbPermanent[j], pb2[j]));
					}
					AddMessage(txtAMessage, "(verified) Unpadding measurement bases from Step 11 (" + MbPermanent + ") with Pb3: " + verifiedBases);

					// Check qbits that were read were read right
					key = "";
					for (int j = 0; j < AB.Count(); j++) {
						// The exception leaves onStep at 14 and Mb holding step 13's output; Reset
						// starts again.
						if (!PrintOrientation(AB[j].GetReadOrientation()).StartsWith(verifiedBases[j].ToString())) {
							throw new QuantumException("ERROR: The quantum bases received from B is not correct: an eavesdropper is detected!");
						}
						// Only quanta B read in the orientation A sent give key bits, so the key
						// is about n / 2 long: a six-bit message gives 18 quanta and about 9 key
						// bits.
						if (AB[j].Negotiated()) key += PrintValue(AB[j].ReRead(AB[j].GetReadOrientation()));
					}

					// Set to the field, to be used in the next process
					Mb = key;

					// Verify and authenticate
					AddMessage(txtAMessage, "(verified) Negotiated key, verified and authenticated through Trent, using BB84 with B: " + key);
					AddMessage(txtBMessage, "(verified) Negotiated key, verified and authenticated through Trent, using BB84 with A: " + key);
					break;

				// If it works, encrypt the message with the negotiated key, and then decrypt it
				case 15:
					// Too few quanta may have been read in A's orientation for a key as long as the message
					if (Mb.Length < txtMessage.Text.Length) {
						// onStep is already 15, so a further click goes to the default case; only
						// Reset gives another try.
						txtStatus.Text = "The negotiated key is shorter than the message! Reset to try again.";
						break;
					}
					encrypted = "";
					for (int j = 0; j < txtMessage.Text.Length; j++) {
						encrypted += Encryption(txtMessage.Text[j], Mb[j]);
					}
					AddMessage(txtAMessage, "(verified) Sending encrypted message ENCRYPT(" + txtMessage.Text + ") = " + encrypted);

					decrypted = "";
					for (int j = 0; j < encrypted.Length; j++) {
						decrypted += Decryption(encrypted[j], Mb[j]);
					}
					AddMessage(txtBMessage, "(verified) Received encrypted message DECRYPT(" + encrypted + ") = " + decrypted);
					break;

				default:
					txtStatus.Text = "Already done! There is no step " + onStep + ".";
					break;
			}
		}

		/// <summary>
		/// Resets the entire program
		/// </summary>
		private void btnReset_Click(object sender, RoutedEventArgs e) {
			// Empty all cached messages
			txtAMessage.Text = "";
			txtBMessage.Text = "";
			txtTMessage.Text = "";

			// And empty all qbits
			AB.Clear();
			AT.Clear();
			BT.Clear();

			// Reset variables
			onStep = 0;
			Ma = "";
			Mb = "";

			ResetMessage();
			AssumptionsStep(); // Step 0: private keys shared
		}
	}
}
