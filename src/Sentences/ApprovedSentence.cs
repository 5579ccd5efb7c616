using System;
using System.Collections.Generic;
using System.Linq;

namespace GnssTool.NMEA.Sentences
{
	/// <summary>
	/// Base type for NMEA sentences which are defined in the NMEA 0183
	/// approved sentence list.
	/// </summary>
	public abstract class ApprovedSentence : SingleSentence, IApprovedSentenceFields
	{
		/// <summary>
		/// Sentence "address" fields.
		/// </summary>
		public String Talker { get; set; }

		/// <summary>
		///  Sentence "address" field.
		/// </summary>
		public String Formatter { get; set; }

		/// <summary>
		/// Data fields.
		/// </summary>
		public String[] Fields
		{
			get
			{
				// Returns a copy, so callers cannot change the stored fields through the array
				// they get back.
				return this._fields.ToArray();
			}

			protected set
			{
				if (value == null)
					throw new ArgumentNullException("Fields");
				this._fields.Clear();
				this._fields.AddRange(value);
			}
		}
		private List<String> _fields = new List<String>();

		/// <summary>
		/// Initializes a new instance of the <see cref="ApprovedSentence"/> class.
		/// </summary>
		/// <param name="sentence">The NMEA sentence.</param>
		/// <param name="checksum">if set to <c>true</c> verify the checksum.</param>
		internal ApprovedSentence(String sentence, bool checksum)
			: base(sentence, checksum) { /* Do nothing */ }

		/// <summary>
		/// Gets the sentence "address" (Talker/Formatter).
		/// </summary>
		public override string Address
		{
			get
			{
				// The talker and formatter are joined with no separator, e.g. "GP" + "GGA" gives
				// "GPGGA".
				return this.Talker + this.Formatter;
			}
		}

		/// <summary>
		/// Gets or sets the data fields.
		/// </summary>
		public override String Data
		{
			get
			{
				String[] fields = this.Fields;
				// Each field is prefixed by a comma, so fields "A" and "B" give ",A,B" and no
				// fields give "", which the setter reads back the same way.
				return fields.Length == 0 ? "" : "," + String.Join(",", fields);
			}

			protected set
			{
				if (value == null)
					throw new ArgumentNullException("Data");
				this._fields.Clear();
				// An empty string clears all fields; otherwise the first character is dropped as
				// the leading separator, so ",A,B" gives fields "A" and "B".
				if (value.Length > 0)
					this._fields.AddRange(value.Substring(1).Split(','));
			}
		}
	}
}
