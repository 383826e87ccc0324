using System.Collections.Generic;

namespace AddIn
{
    /// <summary>
    /// Contract of a gauge add-in: turns the serial stream of one force or torque gauge into measurements.
    /// </summary>
    public interface IMeasurementResult
    {
        /// <summary>
        /// Each method dequeues what it parses from the shared queue; on false every out value is
        /// zero or empty.
        /// </summary>
        bool NewMeasurement(ref Queue<char> data, out double dValue, out string strUnit);

        bool NewMeasurementMem(ref Queue<char> data, out double dValue, out string strUnit, out int nValue);

        bool NewMeasurementDist(ref Queue<char> data, out double dValue, out string strUnit, out double dDisplacement, out string strUnitDist);
    }
}
