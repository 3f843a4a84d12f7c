/*
 * Checks a quantum's rules: rereading before it is received or receiving it twice throws
 * QuantumException, and it counts as negotiated only when read in the orientation it was sent in.
 */
using System;
using Xunit;

namespace BRABEREX.Tests {
	public class QuantaTests {
		[Fact]
		public void IsReceivedOnceAndRereadOnlyAfter() {
			var quanta = new Quanta();
			Assert.Throws<QuantumException>(() => quanta.ReRead(true));
			quanta.ReceiveValue(true);
			Assert.Throws<QuantumException>(() => quanta.ReceiveValue(true));
		}

		[Fact]
		public void IsNegotiatedOnlyInTheOrientationItWasSentIn() {
			// A fixed seed gives the same random sequence on every run.
			var rand = new Random(84);
			for (int i = 0; i < 20; i++) {
				var quanta = new Quanta(rand);
				Assert.Equal(quanta.ReceiveValue(quanta.GetSentOrientation()), quanta.ReRead(quanta.GetSentOrientation()));
				Assert.True(quanta.Negotiated());

				var other = new Quanta(rand);
				// Reading in the opposite orientation must leave it not negotiated.
				other.ReceiveValue(!other.GetSentOrientation());
				Assert.False(other.Negotiated());
			}
		}
	}
}
