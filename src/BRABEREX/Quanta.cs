using System;

namespace BRABEREX {
	public class QuantumException : Exception {
		public QuantumException(string message) : base(message) {
		}
	}

	/// <summary>
	/// A single quantum bit sent between two parties
	/// </summary>
	class Quanta {

		// The orientation the quanta was read in
		private bool readOrientation;

		// The quanta's value sent from the initiator
		private bool value;
		// The quanta's original orientation
		private bool orientation;
		// The quanta's value sent from the receiver
		private bool antiCorrelatedValue;

		// Randomizer to be passed in
		private Random rand;

		/// <summary>
		/// Quanta constructor with a fresh randomizer.
		/// </summary>
		public Quanta() : this(new Random()) { }

		// Has the quanta been read already?
		private bool isRead = false;

		/// <summary>
		/// Quanta constructor, everything is statistically determined.
		/// </summary>
		/// <param name="rand">Randomizer to be used.</param>
		public Quanta(Random rand) {
			this.rand = rand;

			// 0.5 chance of a true value
			value = rand.NextDouble() > 0.5;

			// 1/sqrt(2) chance of being a correlated value (Same value anticorrelated), 1 - 1/sqrt(2) chance of being an anticorrelated value (orthogonal anticorrelated).
			antiCorrelatedValue = rand.NextDouble() > Math.Sin(Math.PI / 4) ? !value : value;

			orientation = rand.NextDouble() > 0.5;
		}

		/// <summary>
		/// Quantum: Receive a value, as a Receiver (id 1)
		/// </summary>
		/// <param name="orientation">Orientation to read the quanta in</param>
		/// <returns>Read quanta value</returns>
		public bool ReceiveValue(bool orientation) {

			// The point of the one time read: is if the receiver has read this quantum he will read it that orientation forever
			if (isRead) throw new QuantumException("This quanta has already been received!");
			isRead = true;

			readOrientation = orientation;

			// If the orientations are equal, then read the true value; otherwise read the antievalue
			return this.orientation == readOrientation ? value : antiCorrelatedValue;
		}

		/// <summary>
		/// Rereads the value, only if you've correctly received it
		/// </summary>
		public bool ReRead(bool orientation) {
			// Throws until ReceiveValue has set readOrientation, which until then holds its
			// default false.
			if (!isRead) throw new QuantumException("You can't reread a quanta that hasn't been read yet!");

			return orientation == readOrientation ? value : antiCorrelatedValue;
		}

		public bool GetSentOrientation() {
			return orientation;
		}

		public bool GetReadOrientation() {
			return readOrientation;
		}

		/// <summary>
		/// Checks if this bit is valid or not...
		/// </summary>
		public bool Negotiated() {
			// The bit is valid if the orientations are the same (so quantum sender and receiver used the same basis)
			return orientation == readOrientation;
		}
	}
}
