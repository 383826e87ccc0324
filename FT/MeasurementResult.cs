/*
 * Extracts force readings from a character queue filled from a serial link, with one parser for
 * each frame format: fixed 15-character frames starting with byte 0x02, memory lines ending in CR
 * LF, and force/displacement frames ending in byte 0x00. Each method takes characters out of the
 * caller's queue only once a whole frame can be there. It builds the frame in _strMeasurement,
 * matches it against its regular expression and then empties the field. Queued data lacking the
 * frame's delimiter is discarded, while a partial frame stays queued for the next call.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Linq;

namespace AddIn
{

    public class MeasurementResult : IMeasurementResult
    {

        #region private members

        /// <summary>
        /// minimum length to analyse the incoming data
        /// </summary>
        private int iMaxDataLength = 15;
        /// <summary>
        /// Queue length that must be reached before NewMeasurementMem looks for a line.
        /// </summary>
        private int iMaxDataLengthMem = 25;
        /// <summary>
        /// NewMeasurementDist parses anyway once a 0x00 terminator is queued; past this length
        /// without one, the queue is discarded.
        /// </summary>
        private int iMaxDataLengthDist = 38;
        /// <summary>
        /// regexp to analyse the incoming serial mesurement data e.g. (stx)(415!)  
        /// </summary>
        private const string _strRegExp = @"\x02415(?<Unit>[5;6;9])(?<Sign>[0;1])2(?<Value1>[0-9]{6})(?<Value2>[0-9]{2})";
        /// <summary>
        /// Same 15-character force part as _strRegExp, followed by a displacement field of one to
        /// eight digits. The pattern is not anchored, so leading text before 0x02 is tolerated.
        /// </summary>
        private const string _strRegExpDist = @"\x02415(?<Unit>[5;6;9])(?<Sign>[0;1])2(?<Value1>[0-9]{6})(?<Value2>[0-9]{2})#{4}@#*(?<SignX>[+-])#*(?<ValueX>[0-9]{1,8})#*@7";
        /// <summary>
        /// One memory line: three-digit index, C or T, colon, signed decimal value and unit N,
        /// ended by CR LF.
        /// </summary>
        private const string _strRegExpMem = @"(?<ValueN>[0-9]{3})[CT]:\s*(?<Sign>[+-])\s*(?<Value>[0-9]*\.[0-9]*)\s+(?<Unit>[N])\r\n";


        /// <summary>
        /// data buffer
        /// </summary>
        private string _strMeasurement = string.Empty;

        #endregion

        #region IMeasurementResult

        /// <summary>
        /// Detect New Measurement Data
        /// </summary>
        /// <param name="data">received bytes</param>
        /// <param name="dValue">force</param>
        /// <param name="strUnit">unit</param>
        /// <returns>True new measurement found</returns>
        public bool NewMeasurement(ref Queue<char> data, out double dValue, out string strUnit)
        {
            // The count must exceed 15; exactly 15 queued characters wait for one more.
            if (data.Count > iMaxDataLength)
            {
                // Counts the characters from the first 0x02 onward, so the full frame must already
                // be queued before anything is consumed.
                if (data.SkipWhile(ch => ch != 0x02).Count() >= iMaxDataLength)
                {
                    char c;
                    do
                    {
                        c = data.Dequeue();
                    } while (c != 0x02);
                    // Everything before the 0x02 is dropped, and the 0x02 itself is kept as the
                    // frame's first character.
                    _strMeasurement += c;

                    // Takes the remaining 14 characters, giving exactly the 15 the pattern needs:
                    // 0x02, 415, unit, sign, 2, six digits and two digits.
                    for (int i = 0; i < iMaxDataLength - 1; i++)
                    {
                        _strMeasurement += data.Dequeue();
                    }
                    Regex re = new Regex(_strRegExp);
                    Match ma = re.Match(_strMeasurement);
                    // The frame has already been dequeued, so a failed match loses it and the
                    // method returns false.
                    _strMeasurement = string.Empty;
                    if (ma.Success)
                    {
                        var sign = ma.Groups[re.GroupNumberFromName("Sign")];
                        var value1 = ma.Groups[re.GroupNumberFromName("Value1")];
                        var value2 = ma.Groups[re.GroupNumberFromName("Value2")];
                        var unit = ma.Groups[re.GroupNumberFromName("Unit")];

                        string strFloat = value1.Value + value2.Value;
                        // The two digit groups form a fixed-point number with two decimals, e.g.
                        // 001234 and 56 give 123456 / 100 = 1234.56.
                        dValue = double.Parse(strFloat, CultureInfo.InvariantCulture) / 100;
                        if (sign.Value == "1") dValue *= -1;

                        //check unit
                        switch (unit.Value[0])
                        {
                            case '9': strUnit = "N"; break;
                            case '6': strUnit = "lb"; break;
                            case '5': strUnit = "kg"; break;
                            default: strUnit = ""; break;
                        }

                        return true;
                    }
                }
                else if (!data.Contains((char)0x02))
                {
                    // Discard Data
                    data.Clear();
                }
            }
            strUnit = "";
            dValue = 0;
            return false;
        }
        /// <summary>
        /// Detect memory data frame
        /// </summary>
        public bool NewMeasurementMem(ref Queue<char> data, out double dValue, out string strUnit, out int nValue)
        {
            // Runs only with at least 25 characters queued, even if a shorter line is already
            // complete.
            if(data.Count>=iMaxDataLengthMem)
            {
                // Needs the CR plus at least one character after it, so the following LF can be
                // dequeued.
                if(data.SkipWhile(ch => ch != '\r').Count() > 1)
                {
                    char c;
                    do
                    {
                        c = data.Dequeue();
                        _strMeasurement += c;
                    } while (c != '\r');
                    // Appends the character after CR, which the pattern requires to be LF.
                    _strMeasurement += data.Dequeue();

                    Regex re = new Regex(_strRegExpMem);
                    Match ma = re.Match(_strMeasurement);
                    _strMeasurement = string.Empty;
                    if(ma.Success)
                    {
                        var sign = ma.Groups[re.GroupNumberFromName("Sign")];
                        var value = ma.Groups[re.GroupNumberFromName("Value")];
                        var valueN = ma.Groups[re.GroupNumberFromName("ValueN")];

                        // Example: 012T: - 12.50 N followed by CR LF gives -12.5 with index 12;
                        // this format carries no unit text.
                        dValue = double.Parse(value.Value, CultureInfo.InvariantCulture);
                        if (sign.Value == "-") dValue *= -1;

                        strUnit = "";

                        nValue = int.Parse(valueN.Value, CultureInfo.InvariantCulture);

                        return true;
                    }
                }
                else if (!data.Contains('\r'))
                {
                    data.Clear();
                }
            }

            strUnit = ""; dValue = 0; nValue = 0;
            return false;
        }

        public bool NewMeasurementDist(ref Queue<char> data, out double dValue, out string strUnit,out double dDisplacement, out string strUnitDist)
        {
            // A 0x00 terminator triggers parsing at any length. Without one, only a queue longer
            // than 38 characters is examined, and it is then cleared.
            if(data.Count>iMaxDataLengthDist || data.Contains((char)0x00))
            {
                if(data.Contains((char)0x00))
                {
                    char c;
                    // Collects up to the 0x00, which is consumed but not stored.
                    while ((c = data.Dequeue()) != 0x00)
                    {
                        _strMeasurement += c;
                    }
                    Regex re = new Regex(_strRegExpDist);
                    Match ma = re.Match(_strMeasurement);
                    _strMeasurement = string.Empty;

                    if(ma.Success)
                    {
                        var sign = ma.Groups[re.GroupNumberFromName("Sign")];
                        var value1 = ma.Groups[re.GroupNumberFromName("Value1")];
                        var value2 = ma.Groups[re.GroupNumberFromName("Value2")];
                        var unit = ma.Groups[re.GroupNumberFromName("Unit")];

                        var signx = ma.Groups[re.GroupNumberFromName("SignX")];
                        var valuex = ma.Groups[re.GroupNumberFromName("ValueX")];

                        string strFloat = value1.Value + value2.Value;
                        dValue = double.Parse(strFloat, CultureInfo.InvariantCulture) / 100;
                        if (sign.Value == "1") dValue *= -1;

                        //check unit
                        switch (unit.Value[0])
                        {
                            case '9': strUnit = "N"; break;
                            case '6': strUnit = "lb"; break;
                            case '5': strUnit = "kg"; break;
                            default: strUnit = ""; break;
                        }

                        // Displacement also carries two implied decimals, e.g. sign - and digits
                        // 1250 give -12.5 mm.
                        dDisplacement = double.Parse(valuex.Value, CultureInfo.InvariantCulture) / 100;
                        if (signx.Value == "-") dDisplacement *= -1;
                        strUnitDist = "mm";
                        return true;
                    }
                }
                else
                {
                    // Over the length limit with no terminator, all queued data is dropped.
                    data.Clear();
                }
            }

            dValue = 0;
            strUnit = "";
            dDisplacement = 0;
            strUnitDist = "";

            return false;
        }
        #endregion

    }

}
