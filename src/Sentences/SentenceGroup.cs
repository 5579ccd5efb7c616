using System;

namespace GnssTool.NMEA.Sentences
{
	/// <summary>
	/// Base type for defining paramaterized sentences. 
	/// </summary>
	/// <typeparam name="T">The type of sentence parameter.</typeparam>
	public abstract class SentenceGroup<T> : Sentence where T : SingleSentence
	{
		/// <summary>
		/// Both values are set only in the constructor and never change after that.
		/// </summary>
		private string _startDelimiter;
		private string _address;
		/// <summary>
		/// Gets the contained child sentences (individual NMEA sentences).
		/// </summary>
		public abstract T[] Children { get; }

		/// <summary>
		/// Gets a value indicating whether this instance is complete.
		/// </summary>
		public abstract bool IsComplete { get; }

		/// <summary>
		/// Adds the specified sentence to this instance.
		/// </summary>
		/// <param name="sentence">The sentence.</param>
		public abstract void Add(T sentence);

		/// <summary>
		/// Determines whether the specified sentence can be added to this instance.
		/// </summary>
		/// <param name="sentence">The sentence.</param>
		/// <param name="throwException">if true, this method will throw an exception instead of returning false.</param>
		public abstract bool CanAdd(T sentence, Boolean throwException = false);

		/// <summary>
		/// The group keeps the address and start delimiter it is given, and these are reported for
		/// the whole group whatever children it holds.
		/// </summary>
		public SentenceGroup(String startDelimiter, String address)
		{
			_startDelimiter = startDelimiter;
			_address = address;
		}
		/// <summary>
		/// Reports the stored group address, not one taken from a child sentence.
		/// </summary>
		public override string Address => _address;

		public override string StartDelimiter => _startDelimiter;
	}
}
