/*
 * Checks Sentence.Create for each sentence form: which type it gives, the fields it reads, what it
 * refuses, and that ToString gives the input back.
 */
using GnssTool.NMEA.Sentences;
using Xunit;

namespace GnssTool.NMEA.Tests
{
    public class SentenceTests
    {
        #region Parse one sentence
        [Fact]
        public void CreateGivesEachKindWithItsFields()
        {
            var gga = Assert.IsType<ParametricSentence>(Sentence.Create("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n"));
            Assert.Equal("GP", gga.Talker);
            Assert.Equal("GGA", gga.Formatter);
            // Fields counts the two empty fields before "*", 14 in all; index 0 is the first field
            // after the formatter.
            Assert.Equal(14, gga.Fields.Length);
            Assert.Equal("4807.038", gga.Fields[1]);

            var vdm = Assert.IsType<EncapsulationSentence>(Sentence.Create("!AIVDM,2,1,3,B,55P5TL01VIaAL@7WKO@mBplU@<PDhh000000001S;AJ::4A80?4i@E53,0*3E\r\n"));
            Assert.Equal("AIVDM", vdm.Address);
            // Total 2, part Number 1, Identifier 3 and FillBits 0 come from the comma fields; Data
            // keeps only ",B" with its comma, and the payload is in EncapsulatedData.
            Assert.Equal(new[] { 2, 1, 3, 0 }, new[] { vdm.Total, vdm.Number, vdm.Identifier, vdm.FillBits });
            Assert.Equal(",B", vdm.Data);
            Assert.Equal("55P5TL01VIaAL@7WKO@mBplU@<PDhh000000001S;AJ::4A80?4i@E53", vdm.EncapsulatedData);

            var grm = Assert.IsType<ProprietarySentence>(Sentence.Create("$PGRME,15.0,M,45.0,M,25.0,M*1C\r\n"));
            Assert.Equal("GRM", grm.Code);
            // Code is the three characters after "P", so from "PGRME" the "E" opens Data and
            // Address is "P" plus Code.
            Assert.Equal("PGRM", grm.Address);
            Assert.Equal("E,15.0,M,45.0,M,25.0,M", grm.Data);
            var ubx = Assert.IsType<ProprietarySentence>(Sentence.Create("$PUBX,00*33\r\n"));
            Assert.Equal("UBX", ubx.Code);
            // With "PUBX" Code is "UBX" and Data starts at the comma.
            Assert.Equal(",00", ubx.Data);

            var query = Assert.IsType<QuerySentence>(Sentence.Create("$CCGPQ,GGA*2B\r\n"));
            Assert.Equal("CC", query.SourceTalker);
            Assert.Equal("GP", query.TargetTalker);
            Assert.Equal("GGA", query.Data);
            // Address is rebuilt as asker, asked and "Q".
            Assert.Equal("CCGPQ", query.Address);
        }

        [Fact]
        public void CreateRefusesWrongChecksumAndUnknownForm()
        {
            // Only the checksum differs from the valid GGA above, and that alone makes Create
            // throw.
            Assert.Throws<NMEAException>(() => Sentence.Create("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*48\r\n"));
            // Text without a start delimiter has no known form; Assert.Throws checks for the exact
            // subclass.
            Assert.Throws<ValidSentenseException>(() => Sentence.Create("GPGGA,123519*47\r\n"));
        }

        [Fact]
        public void CreateWithChecksumOffParsesSentenceWithoutOne()
        {
            // With the checksum check off, a sentence with no "*" field parses, and its fields are
            // read up to the CR LF.
            var rmc = Assert.IsType<ParametricSentence>(Sentence.Create("$GPRMC,123519,A\r\n", false));
            Assert.Equal(new[] { "123519", "A" }, rmc.Fields);
        }
        #endregion

        #region Write a sentence back
        [Theory]
        [InlineData("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n")]
        [InlineData("!AIVDM,2,1,3,B,55P5TL01VIaAL@7WKO@mBplU@<PDhh000000001S;AJ::4A80?4i@E53,0*3E\r\n")]
        [InlineData("!AIVDM,1,1,,B,177KQJ5000G?tO`K>RA1wUbN0TKH,0*5C\r\n")]
        [InlineData("$PGRME,15.0,M,45.0,M,25.0,M*1C\r\n")]
        [InlineData("$CCGPQ,GGA*2B\r\n")]
        public void ToStringGivesTheSentenceBack(string text)
        {
            // Each case must come back character for character, CR LF included, as in the AIVDM
            // case with an empty identifier field.
            Assert.Equal(text, Sentence.Create(text).ToString());
        }
        #endregion
    }
}
