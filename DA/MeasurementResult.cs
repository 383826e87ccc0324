/*
 * Turns characters from a queue into signed measurement values using three record formats: a line
 * ending in CR LF with a torque value, a numbered line ending in CR LF, and a record ending in NUL
 * that holds a value and a displacement. Each method first waits until the queue holds enough
 * characters. It then dequeues one record into the shared _strMeasurement buffer, matches it
 * against that format's pattern, and clears the buffer. The results come back through out
 * parameters. When the record fails to match, the method returns false with zeroed outputs, and
 * any characters after the record stay queued for the next call.
 */
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System;

namespace AddIn
{
    public class MeasurementResult : IMeasurementResult
    {
        /// <summary>
        /// Minimum queue counts that each method needs before it tries to parse.
        /// </summary>
        private int iMaxDataLength = 19;
        private int iMaxDataLengthMem = 25;
        private int iMaxDataLengthDist = 33;
        /// <summary>
        /// Builds one record at a time and is emptied after every match attempt.
        /// </summary>
        private string _strMeasurement = string.Empty;
        /// <summary>
        /// The sign may be a space, which counts as positive. For example, "CW : +12.5 N-m\r\n"
        /// yields 12.5.
        /// </summary>
        private const string _strRegExp = @"(?:CCW|CW\s|\s*):\s*(?<Sign>[+-]|\s)\s*(?<Value>[0-9]+\.?[0-9]*)\s*(?<Unit>N-m)\r\n";
        private const string _strRegExpMem = @"(?<ValueN>[0-9]{3})[CT]:\s*(?<Sign>[+-])\s*(?<Value>[0-9]*\.[0-9]*)\s+(?<Unit>[N])\r\n";
        private const string _strRegExpDist = @"(?<SignY>[01])(?<ValueY>[0-9]{3}.[0-9]{2})#{8}@#*(?<SignX>[+-])#*(?<ValueX>[0-9]{1,8})#*@7";

        public bool NewMeasurement(ref Queue<char> data, out double dValue, out string strUnit)
        {
            Regex r;
            Match m;
    
            // SkipWhile counts the characters from the first CR to the end, so a result of 1 means
            // the CR is last and its LF has not arrived yet. When there is no CR, the count is 0,
            // and the loop below drains the queue until Dequeue throws.
            if(data.Count >= iMaxDataLength && data.SkipWhile(c => c != '\r').Count() != 1)
            {
                // An empty queue exception is swallowed here, so the partial text is still matched
                // and then discarded.
                try
                {
                    char c;
                    while ((c = data.Dequeue()) != '\r')
                    {
                        _strMeasurement += c.ToString();
                    }
                    _strMeasurement += c.ToString();
                    _strMeasurement += data.Dequeue().ToString();
                }
                catch (Exception)
                {
                }               
                
                r = new Regex(_strRegExp);
                m = r.Match(_strMeasurement);
                _strMeasurement = string.Empty;

                if (m.Success)
                {

                    var Sign = m.Groups[r.GroupNumberFromName("Sign")];
                    var Value = m.Groups[r.GroupNumberFromName("Value")];

                    dValue = double.Parse(Value.Value, CultureInfo.InvariantCulture);
                    if (Sign.Value == "-")
                    {
                        dValue *= -1;
                    }
                    // The Unit group is captured but never returned.
                    strUnit = "";
                    return true;
                }
            }
            strUnit = "";
            dValue = 0;
            return false;
        }

        public bool NewMeasurementMem(ref Queue<char> data, out double dValue, out string strUnit, out int nValue)
        {
            Regex r;
            Match m;

            if (data.Count >= iMaxDataLengthMem)
            {

                // Parses only when at least one character follows the first CR.
                if (data.SkipWhile(c => c != '\r').Count() > 1)
                {
                    char c;
                    while ((c = data.Dequeue()) != '\r')
                    {
                        _strMeasurement += c.ToString();
                    }
                    _strMeasurement += c.ToString();
                    _strMeasurement += data.Dequeue().ToString();
                    r = new Regex(_strRegExpMem);
                    m = r.Match(_strMeasurement);
                    _strMeasurement = string.Empty;

                    if (m.Success)
                    {

                        var Sign = m.Groups[r.GroupNumberFromName("Sign")];
                        var Value = m.Groups[r.GroupNumberFromName("Value")];
                        var ValueN = m.Groups[r.GroupNumberFromName("ValueN")];

                        dValue = double.Parse(Value.Value, CultureInfo.InvariantCulture);
                        if (Sign.Value == "-")
                        {
                            dValue *= -1;
                        }
                        strUnit = "";
                        // A three digit field such as "007" yields 7.
                        nValue = int.Parse(ValueN.Value, CultureInfo.InvariantCulture);
                        return true;
                    }
                }
                else if (!data.Contains('\r'))
                {
                    data.Clear();
                }
            }
            strUnit = "";
            dValue = 0;
            nValue = 0;
            return false;
        }

        public bool NewMeasurementDist(ref Queue<char> data, out double dValue, out string strUnit, out double dDisplacement, out string strUnitDist)
        {
            Regex r;
            Match m;

            // Proceeds on a full NUL-terminated record, or on an overflow of more than 33
            // characters.
            if (data.Count > iMaxDataLengthDist || data.Contains('\0'))
            {
                if (data.Contains('\0'))
                {
                    char c;
                    // The NUL terminator is consumed but is not added to the buffer.
                    while ((c = data.Dequeue()) != '\0')
                    {
                        _strMeasurement += c.ToString();
                    }
                    r = new Regex(_strRegExpDist);
                    m = r.Match(_strMeasurement);
                    _strMeasurement = string.Empty;

                    if (m.Success)
                    {

                        var SignY = m.Groups[r.GroupNumberFromName("SignY")];
                        var ValueY = m.Groups[r.GroupNumberFromName("ValueY")];
                        var SignX = m.Groups[r.GroupNumberFromName("SignX")];
                        var ValueX = m.Groups[r.GroupNumberFromName("ValueX")];

                        dValue = double.Parse(ValueY.Value, CultureInfo.InvariantCulture);
                        // The Y sign digit "0" means negative and "1" means positive.
                        if (SignY.Value == "0")
                        {
                            dValue *= -1;
                        }
                        strUnit = "";
                        // Hundredths become millimetres, so 1250 gives 12.5.
                        dDisplacement = double.Parse(ValueX.Value, CultureInfo.InvariantCulture) / 100;
                        if (SignX.Value == "-")
                        {
                            dDisplacement *= -1;
                        }
                        strUnitDist = "mm";
                        return true;
                    }
                }
                else
                {
                    // More than 33 characters with no NUL are discarded as unusable.
                    data.Clear();
                }
            }
            dValue = 0;
            strUnit = "";
            dDisplacement = 0;
            strUnitDist = "";
            return false;
        }
    }
}
