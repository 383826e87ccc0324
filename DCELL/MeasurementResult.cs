/*
 * Extracts force readings from a character queue in three frame formats: a single force line
 * ending in carriage return, an indexed memory line ending in CR LF, and a combined force and
 * displacement frame ending in line feed. Each method dequeues characters up to its terminator
 * into the shared _strMeasurement field, matches that text against its pattern, resets the field
 * and parses the captured groups with invariant culture. Any characters after the terminator stay
 * queued for the next call. When no frame is parsed, every output is zeroed or empty and false is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace AddIn
{
    public class MeasurementResult : IMeasurementResult
    {
        // - NEWTON measurement regexp
        private const string _strRegExp = @"(?<Sign>[-]?)(?<Value>[0-9]+\.?[0-9]*)\s(?<Unit>[N])\r";
        /// <summary>
        /// ValueY is three digits, any one character, then two digits. SignY is 0 or 1, and UnitX
        /// is M or I.
        /// </summary>
        private const string _strRegExpDist = @"(?<SignY>[01])(?<ValueY>[0-9]{3}.[0-9]{2})#{8}@(?<SignX>[+-])(?<ValueX>[0-9]+\.?[0-9]*)(?<UnitX>[MI])@07";
        /// <summary>
        /// Example: "012C: -  3.50 N\r\n" yields ValueN "012", Sign "-" and Value "3.50".
        /// </summary>
        private const string _strRegExpMem = @"(?<ValueN>[0-9]{3})[CT]:\s*(?<Sign>[+-])\s*(?<Value>[0-9]*\.[0-9]*)\s+(?<Unit>[N])\r\n";

        /// <summary>
        /// Gets a new measurement from data
        /// </summary>
        /// <param name="data">Data represents a string with measurement value</param>
        /// <param name="dValue">Measurement value</param>
        /// <param name="strUnit">Measurement unit</param>
        /// <returns>True is success; otherwise false</returns>
        public bool NewMeasurement(ref Queue<char> data, out double dValue, out string strUnit)
        {
            // Only works if a whole reading or more than iMaxDataLength elements are in the buffer
            if (data.Count >= iMaxDataLength || data.Contains('\r'))
            {
                // A queue that reaches 11 characters without a '\r' is cleared in the else branch.
                // A shorter partial reading is left in place until more characters arrive.
                if (data.Contains('\r'))
                {
                    char ch;

                    // Builds the whole measurement string
                    while ((ch = data.Dequeue()) != '\r')
                    {
                        _strMeasurement += ch;
                    }
                    // The '\r' that ended the loop is appended because the pattern ends with \r.
                    _strMeasurement += ch;

                    Regex rxMeasurement = new Regex(_strRegExp);

                    Match m = rxMeasurement.Match(_strMeasurement);
                    // The field is reset whether or not the match succeeds, so a rejected line is
                    // dropped rather than carried into the next reading.
                    _strMeasurement = string.Empty;

                    if (m.Success)
                    {
                        Group groupSign = m.Groups[rxMeasurement.GroupNumberFromName("Sign")];
                        Group groupValue = m.Groups[rxMeasurement.GroupNumberFromName("Value")];

                        dValue = Double.Parse(groupValue.Value, System.Globalization.CultureInfo.InvariantCulture);
                        if (groupSign.Value == "-")
                            dValue = dValue * -1;
                        strUnit = "";

                        return true;
                    }
                }
                else   // No \r in buffer
                {
                    data.Clear();
                }
            }
            // Reached when the queue is too short, after it was cleared, or when the dequeued line
            // did not match.
            strUnit = "";
            dValue = 0;
            return false;
        }

        /// <summary>
        /// Unlike the other two methods, this one has no length limit and never clears the queue.
        /// It waits until a '\n' is present, and the loop keeps the preceding '\r' that the pattern
        /// requires.
        /// </summary>
        public bool NewMeasurementMem(ref Queue<char> data, out double dValue, out string strUnit, out int nValue)
        {
            if (data.Contains('\n'))
            {
                char ch;

                // Builds the whole measurement string
                while ((ch = data.Dequeue()) != '\n')
                {
                    _strMeasurement += ch;
                }
                _strMeasurement += ch;

                Regex rxMeasurement = new Regex(_strRegExpMem);

                Match m = rxMeasurement.Match(_strMeasurement);
                _strMeasurement = string.Empty;

                if (m.Success)
                {
                    Group groupSign = m.Groups[rxMeasurement.GroupNumberFromName("Sign")];
                    Group groupValue = m.Groups[rxMeasurement.GroupNumberFromName("Value")];
                    Group groupValueN = m.Groups[rxMeasurement.GroupNumberFromName("ValueN")];

                    dValue = Double.Parse(groupValue.Value, System.Globalization.CultureInfo.InvariantCulture);
                    if (groupSign.Value == "-")
                        dValue = dValue * -1;
                    strUnit = "";
                    // For the example frame, ValueN "012" gives nValue 12 and dValue is -3.5.
                    nValue = Int32.Parse(groupValueN.Value, System.Globalization.CultureInfo.InvariantCulture);

                    return true;
                }
            }

            strUnit = "";
            dValue = 0;
            nValue = 0;
            return false;
        }

        public bool NewMeasurementDist(ref Queue<char> data, out double dValue, out string strUnit, out double dDisplacement, out string strUnitDist)
        {
            //Only works if a whole frame or more than iMaxDataLengthDist elements are in the buffer
            if (data.Count > iMaxDataLengthDist || data.Contains('\n'))
            {
                if (data.Contains('\n'))
                {
                    char ch;

                    // Builds the whole measurement string
                    while ((ch = data.Dequeue()) != '\n')
                    {
                        _strMeasurement += ch;
                    }

                    Regex rxMeasurement = new Regex(_strRegExpDist);

                    Match m = rxMeasurement.Match(_strMeasurement);
                    _strMeasurement = string.Empty;

                    if (m.Success)
                    {
                        Group groupSignForce = m.Groups[rxMeasurement.GroupNumberFromName("SignY")];
                        Group groupValueForce = m.Groups[rxMeasurement.GroupNumberFromName("ValueY")];
                        Group groupSignDistance = m.Groups[rxMeasurement.GroupNumberFromName("SignX")];
                        Group groupValueDistance = m.Groups[rxMeasurement.GroupNumberFromName("ValueX")];
                        Group groupDistanceUnit = m.Groups[rxMeasurement.GroupNumberFromName("UnitX")];

                        dValue = Double.Parse(groupValueForce.Value, System.Globalization.CultureInfo.InvariantCulture);
                        // In this format the sign digit "0" marks a negative force and "1" a
                        // positive one.
                        if (groupSignForce.Value == "0")
                            dValue = dValue * -1;
                        strUnit = "";
                        dDisplacement = Double.Parse(groupValueDistance.Value, System.Globalization.CultureInfo.InvariantCulture) / 100;
                        if (groupSignDistance.Value == "-")
                            dDisplacement = dDisplacement * -1;

                        if (groupDistanceUnit.Value == "I")
                            dDisplacement = dDisplacement * 25.4;
                        strUnitDist = "mm";

                        return true;
                    }
                }
                else   // No \n in buffer
                {
                    data.Clear();
                }
            }

            dValue = 0;
            strUnit = "";
            dDisplacement = 0;
            strUnitDist = "";

            return false;
        }

        // - Max. number of characters that a measurement should use (for buffer validation)
        int iMaxDataLength = 11;
        /// <summary>
        /// Frame-length threshold for NewMeasurementDist: once the queue holds more than 30
        /// characters with no '\n', the queue is cleared.
        /// </summary>
        int iMaxDataLengthDist = 30;
        // - Stores the actual measurement value
        string _strMeasurement = string.Empty;
    };
}
