using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Linq;

namespace AddIn
{
    /// <summary>
    /// Messmittel: Kraftmesser
    /// Modell:     HF-2k-FS (-DESU-NPIII)
    /// </summary>
    public class MeasurementResult : IMeasurementResult
    {
        #region Eigenschaften

        // Regulärer Ausdruck (Auszug aus der Datenbeschreibung des Kraftmessers FH2K):
        // Repeated sequence of measurements
        //    - 6 characters per each measurement, with no separator: close to the conclusion of each measuring cycle the cycle data are transmitted, while no separator is placed between one measurement and the following one.
        //    - 1st character can be ‘0’ or ‘1’, it gives the direction of the measurement (+/- Force).
        //    - last 5 characters can be ‘0’ … ‘9’
        //
        // The deviation is expressed in the following way:
        //    - the first number: ‘1’ indicates a measurement taken when the probe is backing off from the piece (positive measurement - tensile strength).
        //    - the first number: ‘0’ indicates a measurement taken when the probe is going towards the piece (negative measurement - compressive force).
        //    - the latter 5 numbers indicate the measurement.
        private const string _strRegExp = @"(?<Sign>[01])(?<Value>[0-9]{5})";

        // Regulärer Ausdruck (Auszug aus der Datenbeschreibung des Kraftmessers FH2K-NPIII):
        // Wird NPIII Protokoll für die Kalibrierung verwendet, dann wird die letzte Nachricht am Anfang jeder Kalibrierung übermittelt, die den Zustand des Sensors und den Speicher widerspiegelt.
        // Beispiel: '001C: +    1.194      N' gefolgt von CR LF
        //           001: Anzahl der im Speicher gespeicherten Kalibrierungen [3 Ziffern]
        //           C:  C: für Kompressions-Richtung, T: für Zug-Richtung [1 Stelle]
        //           +: Vorzeichen [1 Stelle]
        //           1.194: Wert
        //           N: Einheit (immer N)
        private const string _strRegExpMem = @"(?<ValueN>[0-9]{3})[CT]:\s*(?<Sign>[+-])\s*(?<Value>[0-9]*\.[0-9]*)\s+(?<Unit>[N])\r\n";

        // Regulärer Ausdruck (Auszug aus der Datenbeschreibung des Kraftmessers FH2K-NPIII):
        // Mit diesem Protokoll ist es möglich, systematisch Messungen der Zuglängung zu erhalten, indem der Sensor zuerst auf der Messebene angebracht wird.
        // Die Messmethode ist fast identisch mit der, die für das Messprotokoll verwendet wird: Der Sensor misst die Messkraft in Newton (N) und sendet einen Wert.
        // Beispiel: 100503#########@+0015.48M@06
        //           Y-Kraft: Richtung [1 Stelle, '1' Zug, '0' Druck] und Wert [5 Stellen]
        //           #########
        //           @
        //           +: Vorzeichen [1 Stelle]
        //           X-Längung
        //           M: Einheit I: inch, M: mm (1 byte)
        //           @06: End-of-Data
        private const string _strRegExpDist = @"(?<SignY>[01])(?<ValueY>[0-9]{5})#{9}@(?<SignX>[+-])(?<ValueX>[0-9]*\.[0-9]*)(?<UnitX>[MI])@06";

        // Mindestlänge in [Byte] für die Auswertung
        private int iMaxDataLength = 6;

        // Mindestlänge in [Byte] für die Auswertung des Speichers
        private int iMaxDataLengthMem = 25;

        // Mindestlänge in [Byte] für die Auswertung der Längung
        private int iMaxDataLengthDist = 29;

        // Werte der Messung
        private string _strMeasurement = string.Empty;

        #endregion

        #region Konstruktoren

        /// <summary>
        /// _strMeasurement is emptied after every parse, so no partial text carries over into the
        /// next call.
        /// </summary>
        public MeasurementResult()
        {
        }

        #endregion

        #region Methoden

        #region IMeasurementResult Member

        /// <summary>
        /// Diese Methode prueft, ob neue Messwerte vorhanden sind.
        /// Liegen die Werte noch nicht komplett vor, wird false zurueckgegeben; ungueltige Daten werden verworfen.
        /// Wurden neue Messwerte erkannt, werden die ausgewerteten Zeichen aus der Queue entfernt.
        /// </summary>
        /// <param name="data">Datenqueue seriellen Schnittstelle</param>
        /// <param name="dValue">Messwert</param>
        /// <param name="strUnit">Messeinheit</param>
        /// <returns>Messwert vorhanden (true/false)</returns>
        public bool NewMeasurement(ref Queue<char> data, out double dValue, out string strUnit)
        {
            // Laenge der Datenqueue der seriellen Schnittstelle
            // ist bereits mindestens so gross, dass gemessene Werte in der Queue angekommen sind!
            if (data.Count >= iMaxDataLength)
            {
                // erstes Byte aus der Datenqueue holen (nicht entfernen)
                // '1' oder '0' muss das erste Byte sein
                if (data.Peek().Equals('1') ||
                    data.Peek().Equals('0'))
                {
                    // 6 Stellen für einen Messwert auswerten
                    for (int i = 0; i < iMaxDataLength; i++)
                    {
                        // erstes Byte holen und aus der Queue entfernen
                        char cByte = data.Dequeue();

                        // gemessene Werte dranhaengen
                        _strMeasurement += cByte.ToString();
                    }

                    // Werte identifizieren
                    Regex rx = new Regex(_strRegExp);
                    // Exactly six characters were taken, so a match means all six fit: "100503"
                    // gives 503 and "000503" gives -503. A non-digit among the last five fails the
                    // match, and the six characters are lost. Frames have no separator, so a first
                    // character other than '0' or '1' clears the whole queue rather than skipping
                    // one byte.
                    Match match = rx.Match(_strMeasurement);

                    // Puffer leeren
                    _strMeasurement = string.Empty;

                    // Pattern found
                    if (match.Success)
                    {
                        // Groups are looked up by name, so their order in the pattern doesn't
                        // matter.
                        Group gSign = match.Groups[rx.GroupNumberFromName("Sign")];
                        Group gValue = match.Groups[rx.GroupNumberFromName("Value")];

                        // Messwert
                        dValue = Double.Parse(gValue.Value, CultureInfo.InvariantCulture);
                        // Only '0' negates. The first-character check already limits Sign to '0'
                        // or '1'.
                        if (gSign.Value == "0")
                        {
                            dValue = dValue * (-1);
                        }

                        // Messeinheit
                        strUnit = "";

                        // neue Messwerte verfuegbar
                        return true;
                    }
                }
                else
                {
                    // ungueltige Daten entfernen
                    data.Clear();
                }
            }

            // Messeinheit
            strUnit = "";

            // Messwert
            dValue = 0.0;

            // keine neuen Messwerte verfuegbar
            return false;
        }

        /// <summary>
        /// Diese Methode prueft, ob neue Messwerte vorhanden sind.
        /// Liegen die Werte noch nicht komplett vor, wird false zurueckgegeben; ungueltige Daten werden verworfen.
        /// Wurden neue Messwerte erkannt, werden die ausgewerteten Zeichen aus der Queue entfernt.
        /// </summary>
        /// <param name="data">Datenqueue seriellen Schnittstelle</param>
        /// <param name="dValue">Werte aus dem Speicher</param>
        /// <param name="strUnit">Gemessene Einheit</param>
        /// <param name="nValue">Anzahl der ausgelesenen Werte aus dem Speicher</param>
        /// <returns>Messwert vorhanden (true/false)</returns>
        public bool NewMeasurementMem(ref Queue<char> data, out double dValue, out string strUnit, out int nValue)
        {
            // Laenge der Datenqueue der seriellen Schnittstelle
            // ist bereits mindestens so gross, dass gemessene Werte in der Queue angekommen sind!
            if (data.Count >= iMaxDataLengthMem)
            {
                // Convert.ToChar(13) is '\r'. The count runs from the first '\r' onward, so
                // greater than 1 means the character after it has arrived too. With '\r' last, the
                // queue is kept waiting; with no '\r' anywhere, it is cleared.
                if (data.SkipWhile(c => c != Convert.ToChar(13)).Count() > 1)
                {
                    char cByte;

                    // String erzeugen bis '13' erreicht wird
                    while ((cByte = data.Dequeue()) != Convert.ToChar(13))
                    {
                        // gemessene Werte dranhaengen
                        _strMeasurement = _strMeasurement + cByte;
                    }

                    // gemessene Werte dranhaengen
                    _strMeasurement += cByte.ToString();

                    // Letztes Zeichen '10' noch hinzufügen
                    _strMeasurement += data.Dequeue();

                    // Werte identifizieren
                    Regex rx = new Regex(_strRegExpMem);
                    // The sample '001C: +    1.194      N' with CR LF gives nValue 1 and dValue
                    // 1.194. The C/T letter isn't captured, so only '+' or '-' sets the sign. If
                    // the character taken after CR is not LF, the match fails and the frame is
                    // dropped.
                    Match match = rx.Match(_strMeasurement);

                    // Puffer leeren
                    _strMeasurement = string.Empty;

                    // Pattern found
                    if (match.Success)
                    {
                        Group gSignNr = match.Groups[rx.GroupNumberFromName("Sign")];
                        Group gValueNr = match.Groups[rx.GroupNumberFromName("Value")];
                        Group gValueN = match.Groups[rx.GroupNumberFromName("ValueN")];

                        // Messwert
                        dValue = Double.Parse(gValueNr.Value, CultureInfo.InvariantCulture);
                        if (gSignNr.Value == "-")
                        {
                            dValue = dValue * (-1);
                        }

                        // Messeinheit
                        strUnit = "";

                        // Anzahl der Messwert aus dem Speicher
                        nValue = Int32.Parse(gValueN.Value, CultureInfo.InvariantCulture);

                        // neue Messwerte verfuegbar
                        return true;
                    }
                }
                else if (!data.Contains(Convert.ToChar(13)))
                {
                    // ungueltige Daten entfernen
                    data.Clear();
                }
            }

            // Messeinheit
            strUnit = "";

            // Messwert
            dValue = 0.0;

            // Anzahl der Messwert aus dem Speicher
            nValue = 0;

            // keine neuen Messwerte verfuegbar
            return false;
        }

        /// <summary>
        /// Diese Methode prueft, ob neue Messwerte vorhanden sind.
        /// Liegen die Werte noch nicht komplett vor, wird false zurueckgegeben; ungueltige Daten werden verworfen.
        /// Wurden neue Messwerte erkannt, werden die ausgewerteten Zeichen aus der Queue entfernt.
        /// </summary>
        /// <param name="data">Datenqueue seriellen Schnittstelle</param>
        /// <param name="dValue">Zugkraft</param>
        /// <param name="strUnit">Gemessene Einheit</param>
        /// <param name="dDisplacement">Längung</param>
        /// <param name="strUnitDist">Messeinheit der Längung</param>
        /// <returns>Messwert vorhanden (true/false)</returns>
        public bool NewMeasurementDist(ref Queue<char> data, out double dValue, out string strUnit, out double dDisplacement, out string strUnitDist)
        {
            // Laenge der Datenqueue der seriellen Schnittstelle
            // ist bereits mindestens so gross, dass gemessene Werte in der Queue angekommen sind!
            if (data.Count > iMaxDataLengthDist)
            {
                // Convert.ToChar(0x0A) is '\n'. More than 29 characters must be queued first. Then
                // a queue with no '\n' is cleared whole; otherwise the '\n' is consumed but not
                // appended.
                if (data.Contains(Convert.ToChar(0x0A)))
                {
                    char cByte;

                    // String erzeugen bis '10' erreicht wird
                    while ((cByte = data.Dequeue()) != Convert.ToChar(0x0A))
                    {
                        // gemessene Werte dranhaengen
                        _strMeasurement = _strMeasurement + cByte;
                    }


                    // Werte identifizieren
                    Regex rx = new Regex(_strRegExpDist);
                    // The pattern isn't anchored, so a CR before the LF, or noise before the sign
                    // digit, is ignored. '@06' must directly follow the unit letter.
                    Match match = rx.Match(_strMeasurement);

                    // Puffer leeren
                    _strMeasurement = string.Empty;

                    // Pattern found
                    if (match.Success)
                    {
                        // None of the five groups is optional in the pattern, so each holds text
                        // after a successful match.
                        Group gSignYNr = match.Groups[rx.GroupNumberFromName("SignY")];
                        Group gValueYNr = match.Groups[rx.GroupNumberFromName("ValueY")];
                        Group gSignXNr = match.Groups[rx.GroupNumberFromName("SignX")];
                        Group gValueXNr = match.Groups[rx.GroupNumberFromName("ValueX")];
                        Group gUnitX = match.Groups[rx.GroupNumberFromName("UnitX")];

                        // Zugkraft
                        dValue = Double.Parse(gValueYNr.Value, CultureInfo.InvariantCulture);
                        // The force has no decimal point and comes back as a whole number: SignY
                        // '1' with "00503" gives 503.
                        if (gSignYNr.Value == "0")
                        {
                            dValue = dValue * (-1);
                        }

                        // Messeinheit
                        strUnit = "";

                        // Wert Einheit = 0.01 mm
                        dDisplacement = (Double.Parse(gValueXNr.Value, CultureInfo.InvariantCulture)) / 100;
                        // For the sample "100503#########@+0015.48M@06", ValueX "0015.48" / 100 =
                        // 0.1548, and the sign is applied afterwards.
                        if (gSignXNr.Value == "-")
                        {
                            dDisplacement = dDisplacement * (-1);
                        }

                        // Wert umrechnen
                        if (gUnitX.Value == "I")
                        {
                            // 25.4 mm per inch, applied after the /100 scaling and the sign:
                            // "+0015.48I" gives 0.1548 * 25.4 = 3.93192 mm.
                            dDisplacement = dDisplacement * 25.4;
                        }

                        // Messeinheit
                        strUnitDist = "mm";

                        // neue Messwerte verfuegbar
                        return true;
                    }
                }
                else
                {
                    // ungueltige Daten entfernen
                    data.Clear();
                }
            }

            // Messwert
            dValue = 0.0;

            // Messeinheit
            strUnit = "";

            // Messwert
            dDisplacement = 0.0;

            // Messeinheit
            strUnitDist = "";

            // keine neuen Messwerte verfuegbar
            return false;
        }

        #endregion

        #endregion
    }
}
