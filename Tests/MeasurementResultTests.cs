/*
 * Runs the same xUnit checks against six gauge add-ins, each reached through its own extern alias
 * because every assembly declares the same type AddIn.MeasurementResult. For each read mode a
 * theory feeds a stream of two frames, checks both values and units through direct calls, then
 * feeds the same stream one character at a time and expects the same values and nothing more. Two
 * further theories fix how a short partial frame and frameless noise must leave the queue.
 */
extern alias DA;
extern alias FH200;
extern alias FH2K;
extern alias DCELL;
extern alias FS;
extern alias FT;

using System.Collections.Generic;
using Xunit;

namespace AddIn
{
    public class MeasurementResultTests
    {
        // memory record frames that DA, FH200, FH2K and FT read alike
        private const string _strMem = "001C: +    1.194      N\r\n002T: -    2.500      N\r\n";
        /// <summary>
        /// Distance frames shared by the DCELL and FS rows, expected to read as 15.22 with 12.345
        /// mm and as -0.5 with -254 mm.
        /// </summary>
        private const string _strFsDist = "1015.22########@+1234.5M@07\r\n0000.50########@-1000.00I@07\r\n";

        /// <summary>
        /// Any name not listed falls to FT; each call builds a fresh instance, so the
        /// character-by-character pass does not reuse the object that already read the stream.
        /// </summary>
        private static IMeasurementResult AddIn(string strAddIn) => strAddIn switch
        {
            "DA" => new DA::AddIn.MeasurementResult(),
            "FH200" => new FH200::AddIn.MeasurementResult(),
            "FH2K" => new FH2K::AddIn.MeasurementResult(),
            "DCELL" => new DCELL::AddIn.MeasurementResult(),
            "FS" => new FS::AddIn.MeasurementResult(),
            _ => new FT::AddIn.MeasurementResult(),
        };

        // each stream holds a negative frame and, where the gauge sends inch, a frame in inch;
        // a stream that starts with stray bytes, as when the port opens mid-frame, is read too
        [Theory]
        [InlineData("DA", "CW : +  1.234 N-m\r\nCCW: -  0.567 N-m\r\n", 1.234, "", -0.567, "")]
        [InlineData("FH200", "10022.600012.4", 22.6, "", -12.4, "")]
        [InlineData("FH2K", "100503001234", 503, "", -1234, "")]
        [InlineData("DCELL", "12.34 N\r-5.6 N\r", 12.34, "", -5.6, "")]
        [InlineData("FS", "S S    12.34 N\r\nS D    -1.5 kN\r\n", 12.34, "", -1.5, "")]
        [InlineData("FT", "\u000241590200012345\u000241551200000050\u0002", 123.45, "N", -0.5, "kg")]
        [InlineData("DA", "xCW : +  1.234 N-m\r\nCCW: -  0.567 N-m\r\n", 1.234, "", -0.567, "")]
        [InlineData("FH200", "x10022.600012.4", 22.6, "", -12.4, "")]
        [InlineData("FS", "xS S    12.34 N\r\nS D    -1.5 kN\r\n", 12.34, "", -1.5, "")]
        [InlineData("FT", "xx\u000241590200012345\u000241551200000050\u0002", 123.45, "N", -0.5, "kg")]
        public void NewMeasurementReadsTwoFrames(string strAddIn, string strStream, double dFirst, string strFirstUnit, double dSecond, string strSecondUnit)
        {
            IMeasurementResult result = AddIn(strAddIn);
            var data = new Queue<char>(strStream);

            Assert.True(result.NewMeasurement(ref data, out double dValue, out string strUnit));
            // Precision 9 compares both doubles rounded to nine decimals, so a value parsed from
            // text need not equal the literal bit for bit.
            Assert.Equal(dFirst, dValue, 9);
            Assert.Equal(strFirstUnit, strUnit);
            Assert.True(result.NewMeasurement(ref data, out dValue, out strUnit));
            Assert.Equal(dSecond, dValue, 9);
            Assert.Equal(strSecondUnit, strUnit);
            // The same stream split into single characters must give exactly these two values in
            // order; a stray leading byte must not add a third.
            Assert.Equal(new[] { dFirst, dSecond }, ReadByCharacter(AddIn(strAddIn), "value", strStream));
        }

        [Theory]
        [InlineData("DA", _strMem)]
        [InlineData("FH200", _strMem)]
        [InlineData("FH2K", _strMem)]
        [InlineData("DCELL", _strMem)]
        [InlineData("FS", "S S 001 C: +   1.194 N Pass\r\nS S 002 T: -   2.5 kN \r\n")]
        [InlineData("FT", _strMem)]
        [InlineData("DA", "x" + _strMem)]
        [InlineData("FH200", "x" + _strMem)]
        [InlineData("FH2K", "x" + _strMem)]
        [InlineData("FT", "x" + _strMem)]
        public void NewMeasurementMemReadsTwoRecords(string strAddIn, string strStream)
        {
            IMeasurementResult result = AddIn(strAddIn);
            var data = new Queue<char>(strStream);

            Assert.True(result.NewMeasurementMem(ref data, out double dValue, out _, out int nValue));
            // Record number and signed value come from each record, e.g. the second record gives
            // (2, -2.5); the unit is not checked here.
            Assert.Equal((1, 1.194), (nValue, dValue));
            Assert.True(result.NewMeasurementMem(ref data, out dValue, out _, out nValue));
            Assert.Equal((2, -2.5), (nValue, dValue));
            Assert.Equal(new[] { 1.194, -2.5 }, ReadByCharacter(AddIn(strAddIn), "mem", strStream));
        }

        [Theory]
        [InlineData("DA", "1015.22########@###+###12345###@7\0" + "0123.45########@###-#####1234@7\0", 15.22, "", 123.45, -123.45, "", -12.34)]
        [InlineData("FH200", "00152.2########@+0000.500M@07\r\n10020.0########@-0001.000I@07\r\n", -152.2, "", 0.5, 20, "", -25.4)]
        [InlineData("FH2K", "100503#########@+0015.48M@06\r\n000020#########@-0001.00I@06\r\n", 503, "", 0.1548, -20, "", -0.254)]
        [InlineData("DCELL", _strFsDist, 15.22, "", 12.345, -0.5, "", -254)]
        [InlineData("FS", _strFsDist, 15.22, "", 12.345, -0.5, "", -254)]
        [InlineData("FT", "\u000241590200012345####@###+###12345###@7\0" + "\u000241561200000050####@-00000007@7\0", 123.45, "N", 123.45, -0.5, "lb", -0.07)]
        public void NewMeasurementDistReadsForceAndDisplacementInMm(string strAddIn, string strStream,
            double dFirst, string strFirstUnit, double dFirstDisplacement, double dSecond, string strSecondUnit, double dSecondDisplacement)
        {
            IMeasurementResult result = AddIn(strAddIn);
            var data = new Queue<char>(strStream);

            Assert.True(result.NewMeasurementDist(ref data, out double dValue, out string strUnit, out double dDisplacement, out string strUnitDist));
            Assert.Equal(dFirst, dValue, 9);
            Assert.Equal(strFirstUnit, strUnit);
            Assert.Equal(dFirstDisplacement, dDisplacement, 9);
            Assert.Equal("mm", strUnitDist);
            Assert.True(result.NewMeasurementDist(ref data, out dValue, out strUnit, out dDisplacement, out strUnitDist));
            Assert.Equal(dSecond, dValue, 9);
            Assert.Equal(strSecondUnit, strUnit);
            Assert.Equal(dSecondDisplacement, dDisplacement, 9);
            Assert.Equal("mm", strUnitDist);
            // Only the force values are collected in the per-character pass; displacement is
            // checked by the direct calls above.
            Assert.Equal(new[] { dFirst, dSecond }, ReadByCharacter(AddIn(strAddIn), "dist", strStream));
        }

        private static bool Call(IMeasurementResult result, string strCall, Queue<char> data) => Call(result, strCall, data, out _);

        /// <summary>
        /// The queue is taken by value and then passed by ref, so if an add-in assigned a new queue
        /// the caller would still hold its own; the checks on data see only changes made in place.
        /// </summary>
        private static bool Call(IMeasurementResult result, string strCall, Queue<char> data, out double dValue) => strCall switch
        {
            "value" => result.NewMeasurement(ref data, out dValue, out _),
            "mem" => result.NewMeasurementMem(ref data, out dValue, out _, out _),
            _ => result.NewMeasurementDist(ref data, out dValue, out _, out _, out _),
        };

        // a real port hands the stream on in pieces: feed it one character at a time, as Host feeds each piece
        private static List<double> ReadByCharacter(IMeasurementResult result, string strCall, string strStream)
        {
            var data = new Queue<char>();
            var values = new List<double>();
            // Mirrors Host: after each character the add-in is called until a call removes
            // nothing, so one character can complete a frame and trigger several calls, while a
            // partial frame waits for the next character.
            foreach (char c in strStream)
            {
                data.Enqueue(c);
                int iCount;
                do
                {
                    iCount = data.Count;
                    if (Call(result, strCall, data, out double dValue))
                        values.Add(dValue);
                } while (data.Count != iCount);
            }
            return values;
        }

        [Theory]
        [InlineData("DA")]
        [InlineData("FH200")]
        [InlineData("FH2K")]
        [InlineData("DCELL")]
        [InlineData("FS")]
        [InlineData("FT")]
        public void TooFewCharactersReturnFalseAndStayQueued(string strAddIn)
        {
            IMeasurementResult result = AddIn(strAddIn);
            foreach (string strCall in new[] { "value", "mem", "dist" })
            {
                // "10" is shorter than every frame above: in each mode the call must return false
                // and leave both characters queued in order, so Host can complete the frame from
                // the next block.
                var data = new Queue<char>("10");
                Assert.False(Call(result, strCall, data));
                Assert.Equal("10", new string(data.ToArray()));
            }
        }

        [Theory]
        [InlineData("FH2K", "value", "x12345")]
        [InlineData("DCELL", "value", "noise noise")]
        [InlineData("FT", "value", "noise without stx at all")]
        [InlineData("DA", "mem", "noise longer than a record without a line end")]
        [InlineData("FT", "dist", "noise longer than a distance frame without a NUL at its end")]
        public void NoiseWithoutFrameEndIsDiscarded(string strAddIn, string strCall, string strNoise)
        {
            // Noise with no frame end must be dropped entirely and yield no value; the emptied
            // queue also changes the count, so Host's loop calls once more and then stops.
            var data = new Queue<char>(strNoise);
            Assert.False(Call(AddIn(strAddIn), strCall, data));
            Assert.Empty(data);
        }
    }
}
