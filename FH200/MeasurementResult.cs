using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Linq;

namespace AddIn
{
    public class MeasurementResult : IMeasurementResult
    {
        // expression for regular parsing
        // example for regular sent output 4 0022.6
        private const string _strRegExp = @"(?<Sign>[01])(?<Value>[0-9]{4}\.[0-9]{1})";
        // expression for parsind distance values
        //                        Measurement value      Displacement
        //                               |                    |
        // example for distance   00152.2########@+0000.000M@07<CR><LF>
        private const string _strRegExpDist = @"(?<SignY>[01])(?<ValueY>[0-9]{4}.[0-9]{1})#{8}@(?<SignX>[+-])(?<ValueX>[0-9]*\.[0-9]*)(?<UnitX>[MI])@07";
        	
        private const string _strRegExpMem = @"(?<ValueN>[0-9]{3})[CT]:\s*(?<Sign>[+-])\s*(?<Value>[0-9]*\.[0-9]*)\s+(?<Unit>[N])\r\n";

        /// <summary>
        /// 7 = sign + four digits + '.' + iDigits (1). It is also the length the captured string is
        /// trimmed to.
        /// </summary>
        private int iMaxDataLength = 7;
        /// <summary>
        /// Number of digits expected after the decimal point. A reading counts as complete once
        /// this many follow the '.'.
        /// </summary>
        private int iDigits = 1;
        private int iMaxDataLengthMem = 25;
        private int iMaxDataLengthDist = 30;
        /// <summary>
        /// dequeue from data incoming characters up to the decimal point and the following digits
        /// returns true only if a prober messurement String is captured (value with sign)
        /// </summary>
        /// <param name="data"> stream of incoming data</param>
        /// <param name="dValue">prober result</param>
        /// <param name="strUnit">prober result unit</param>
        /// <returns> True, if valid prober result</returns>
        public bool NewMeasurement(ref Queue<Char> data, out Double dValue, out String strUnit)
        {
            // Below 7 queued characters nothing is read or removed.
            if (data.Count < iMaxDataLength)
            {
                strUnit = "";
                dValue = 0d;
                return false;
            }
            else
            {
                // There is at least one decimal point with its digits in the queue, try to get it and parse it
                if (data.SkipWhile(c => c != '.').Count() > iDigits)
                {
                    String strData = String.Empty;
                    char chNext;
                    // Build the string until we have the complete string
                    while ((chNext = data.Dequeue()) != '.')
                    {
                        strData += chNext.ToString();
                    }
                    strData += chNext.ToString();
                    for (int i = 0; i < iDigits; i++)
                    {
                        strData += data.Dequeue().ToString();
                    }
                    // Shorter captures are dropped, and their characters are already dequeued.
                    if (strData.Length >= iMaxDataLength)
                    {
                        // Keeping only the last 7 characters discards anything ahead of the sign:
                        // "xy10022.6" becomes "10022.6".
                        strData = strData.Substring(strData.Length - iMaxDataLength);

                        // We have the string, now use a regular expression to split it in its parts
                        Regex reParser = new Regex(_strRegExp);
                        Match match = reParser.Match(strData);
                        strData = String.Empty;
                        if (match.Success)
                        {
                            Group gSign = match.Groups[reParser.GroupNumberFromName("Sign")];
                            Group gVal = match.Groups[reParser.GroupNumberFromName("Value")];

                            // Invariant culture keeps '.' as the decimal separator whatever the
                            // system locale.
                            dValue = double.Parse(gVal.Value, CultureInfo.InvariantCulture);
                            if (gSign.Value == "0")
                                dValue *= -1;
                            strUnit = "";

                            return true;
                        }
                    }
                    strData = String.Empty;
                }
                strUnit = "";
                dValue = 0d;
                return false;
            }
        }

        public bool NewMeasurementMem(ref Queue<Char> data, out Double dValue, out String strUnit, out int nValue)
        {
            if (data.Count < iMaxDataLengthMem)
            {
                strUnit = "";
                dValue = 0d;
                nValue = 0;
                return false;
            }
            else
            {
                // Greater than 1 means '\r' and at least one following character are queued. The
                // character after '\r' is taken as the '\n' the pattern ends with. With '\r' last,
                // the queue waits; with no '\r', it is cleared.
                if (data.SkipWhile(c => c != '\r').Count() > 1)
                {
                    // There is at least one CR/LF in the queue, try to get it and parse it
                    String strData = String.Empty;
                    char chNext;
                    // Build the string until we have the complete string
                    while ((chNext = data.Dequeue()) != '\r')
                    {
                        strData += chNext.ToString();
                    }
                    strData += chNext.ToString();
                    strData += data.Dequeue().ToString();
                    // We have the string, now use a regular expression to split it in its parts
                    Regex reParser = new Regex(_strRegExpMem);
                    Match match = reParser.Match(strData);
                    strData = String.Empty;
                    if (match.Success)
                    {
                        Group gSign = match.Groups[reParser.GroupNumberFromName("Sign")];
                        Group gVal = match.Groups[reParser.GroupNumberFromName("Value")];
                        Group gValueN = match.Groups[reParser.GroupNumberFromName("ValueN")];

                        dValue = double.Parse(gVal.Value, CultureInfo.InvariantCulture);
                        if (gSign.Value == "-")
                            dValue *= -1;
                        strUnit = "";
                        nValue = Int32.Parse(gValueN.Value, NumberStyles.Integer, CultureInfo.InvariantCulture);
                        return true;
                    }
                }
                else if (!data.Contains('\r'))
                {
                    data.Clear();
                }
                strUnit = "";
                dValue = 0d;
                nValue = 0;
                return false;
            }
        }

        


        public bool NewMeasurementDist(ref Queue<Char> data, out Double dValue, out String strUnit, out Double dDisplacement, out String strUnitDist)
        {
            // More than 30 characters are needed before a frame is looked for. After that, a queue
            // without '\n' is cleared.
            if (data.Count <= iMaxDataLengthDist)
            {
                dValue = 0d;
                strUnit = "";
                dDisplacement = 0d;
                strUnitDist = "";
                return false;
            }
            else
            {
                // There is at least one CR/LF in the queue, try to get it and parse it
                if (data.Contains('\n'))
                {
                    
                    String strData = String.Empty;
                    char chNext;
                    // Build the string until we have the complete string
                    while ((chNext = data.Dequeue()) != '\n')
                    {
                        strData += chNext.ToString();
                    }
                    // We have the string, now use a regular expression to split it in its parts
                    Regex reParser = new Regex(_strRegExpDist);
                    Match match = reParser.Match(strData);
                    strData = String.Empty;
                    if (match.Success)
                    {
                        Group gSignY = match.Groups[reParser.GroupNumberFromName("SignY")];
                        Group gValY = match.Groups[reParser.GroupNumberFromName("ValueY")];
                        Group gSignX = match.Groups[reParser.GroupNumberFromName("SignX")];
                        Group gValX = match.Groups[reParser.GroupNumberFromName("ValueX")];
                        Group gUnitX = match.Groups[reParser.GroupNumberFromName("UnitX")];

                        //Y (distance Sensor) Data GET
                        dValue = double.Parse(gValY.Value, CultureInfo.InvariantCulture);
                        // SignY '0' negates the force; '1' leaves it positive.
                        if (gSignY.Value == "0")
                            dValue *= -1;
                        strUnit = "";

                        //X (Z displacement) Data GET
                        dDisplacement = double.Parse(gValX.Value, CultureInfo.InvariantCulture);
                        if (gSignX.Value == "-")
                            dDisplacement *= -1;
                        //change X value to mm if is inche
                        if (gUnitX.Value == "I") 
                               dDisplacement *= 25.4;
                        strUnitDist = "mm";
                        return true;
                    }
                }
                else
                {
                    data.Clear();
                    dValue = 0d;
                    strUnit = "";
                    dDisplacement = 0d;
                    strUnitDist = "";
                    return false;
                }
                   
                
            }
            dValue = 0d;
            strUnit = "";
            dDisplacement = 0d;
            strUnitDist = "";
            return false;
        }
             
    }
}
