/*
 * Turns characters buffered in a caller-owned queue into numeric readings, one line per call, for
 * three line formats. Each method checks that a full line seems to be buffered and dequeues it
 * into the shared _strMeasurement string. It then matches that string against its pattern, clears
 * it, and parses the named groups with the invariant culture. On a match it returns true with the
 * values; otherwise it returns false with zero or empty outputs. A dequeued line stays consumed
 * either way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace AddIn
{
	public class MeasurementResult : IMeasurementResult
	{
		/// <summary>
		/// NewMeasurement waits until at least this many characters are buffered.
		/// </summary>
		private int iMaxDataLength = 16;

		/// <summary>
		/// If more than this many characters are buffered with no '\n', NewMeasurementDist discards
		/// the queue.
		/// </summary>
		private int iMaxDataLengthDist = 30;

		private string _strMeasurement = string.Empty;

		/// <summary>
		/// Example: "S S  -12.34 N\r\n" gives Sign "-" and Value "12.34", so the result is -12.34.
		/// </summary>
		private const string _strRegExp = "S [SD]\\s*(?<Sign>[-]?)\\s*(?<Value>[0-9]+\\.?[0-9]*)\\s+(?<Unit>(N|kN))\\r\\n";

		/// <summary>
		/// Example: "S S 012 T: +5.0 N Pass\r\n" gives ValueN 12 and value 5.0.
		/// </summary>
		private const string _strRegExpMem = "S [SD] (?<ValueN>[0-9]{3})\\s[CT]:\\s*(?<Sign>[+-])\\s*(?<Value>[0-9]+\\.?[0-9]*)\\s+(?<Unit>(kN|N))\\s(?:Pass)?\\r\\n";

		private const string _strRegExpDist = "(?<SignY>[01])(?<ValueY>[0-9]{3}.[0-9]{2})#{8}@(?<SignX>[+-])(?<ValueX>[0-9]+\\.?[0-9]*)(?<UnitX>[MI])@07";

		public bool NewMeasurement(ref Queue<char> data, out double dValue, out string strUnit)
		{
			// The count after skipping to the first '\r' must not be 1, so a '\r' at the very end
			// waits for the '\n' behind it.
			if (data.Count >= iMaxDataLength && data.SkipWhile(c => c != '\r').Count() != 1)
			{
				try
				{
					char c;
					while ((c = data.Dequeue()) != '\r')
					{
						_strMeasurement += c.ToString();
					}
					_strMeasurement += c.ToString();
					// The character after '\r' is appended because the pattern ends in "\r\n".
					_strMeasurement += data.Dequeue().ToString();
					Regex regex = new Regex(_strRegExp);
					Match match = regex.Match(_strMeasurement);
					_strMeasurement = string.Empty;
					if (match.Success)
					{
						Group groupSign = match.Groups[regex.GroupNumberFromName("Sign")];
						Group groupValue = match.Groups[regex.GroupNumberFromName("Value")];
						dValue = double.Parse(groupValue.Value, CultureInfo.InvariantCulture);
						if (groupSign.Value == "-")
						{
							dValue *= -1.0;
						}
						// The Unit group is matched, but strUnit is returned empty.
						strUnit = "";
						return true;
					}
				}
				catch (Exception)
				{
				}
			}
			strUnit = "";
			dValue = 0.0;
			return false;
		}

		public bool NewMeasurementMem(ref Queue<char> data, out double dValue, out string strUnit, out int nValue)
		{
			if (data.Contains('\n'))
			{
				try
				{
					char c;
					while ((c = data.Dequeue()) != '\n')
					{
						_strMeasurement += c.ToString();
					}
					_strMeasurement += c.ToString();
					Regex regex = new Regex(_strRegExpMem);
					Match match = regex.Match(_strMeasurement);
					_strMeasurement = string.Empty;
					if (match.Success)
					{
						Group groupSign = match.Groups[regex.GroupNumberFromName("Sign")];
						Group groupValue = match.Groups[regex.GroupNumberFromName("Value")];
						Group groupValueN = match.Groups[regex.GroupNumberFromName("ValueN")];
						dValue = double.Parse(groupValue.Value, CultureInfo.InvariantCulture);
						if (groupSign.Value == "-")
						{
							dValue *= -1.0;
						}
						strUnit = "";
						nValue = int.Parse(groupValueN.Value, CultureInfo.InvariantCulture);
						return true;
					}
				}
				catch (Exception)
				{
				}
			}
			strUnit = "";
			dValue = 0.0;
			nValue = 0;
			return false;
		}

		public bool NewMeasurementDist(ref Queue<char> data, out double dValue, out string strUnit, out double dDisplacement, out string strUnitDist)
		{
			if (data.Count > iMaxDataLengthDist || data.Contains('\n'))
			{
				if (data.Contains('\n'))
				{
					char c;
					// The terminating '\n' is dropped, and the distance pattern has no line
					// ending.
					while ((c = data.Dequeue()) != '\n')
					{
						_strMeasurement += c.ToString();
					}
					Regex regex = new Regex(_strRegExpDist);
					Match match = regex.Match(_strMeasurement);
					_strMeasurement = string.Empty;
					if (match.Success)
					{
						Group groupSignY = match.Groups[regex.GroupNumberFromName("SignY")];
						Group groupValueY = match.Groups[regex.GroupNumberFromName("ValueY")];
						Group groupSignX = match.Groups[regex.GroupNumberFromName("SignX")];
						Group groupValueX = match.Groups[regex.GroupNumberFromName("ValueX")];
						Group groupUnitX = match.Groups[regex.GroupNumberFromName("UnitX")];
						dValue = double.Parse(groupValueY.Value, CultureInfo.InvariantCulture);
						// A SignY of "0" means negative. For example, "0012.34" gives -12.34.
						if (groupSignY.Value == "0")
						{
							dValue *= -1.0;
						}
						strUnit = "";
						dDisplacement = double.Parse(groupValueX.Value, CultureInfo.InvariantCulture) / 100.0;
						if (groupSignX.Value == "-")
						{
							dDisplacement *= -1.0;
						}
						if (groupUnitX.Value == "I")
						{
							dDisplacement *= 25.4;
						}
						strUnitDist = "mm";
						return true;
					}
				}
				else
				{
					data.Clear();
				}
			}
			dValue = 0.0;
			strUnit = "";
			dDisplacement = 0.0;
			strUnitDist = "";
			return false;
		}
	}
}
