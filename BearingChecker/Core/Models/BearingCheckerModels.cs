/*
 * Enums for measurement mode, FFT axis scale and unit system, with handlers for mode changes,
 * record end and record value loading.
 */
using System;
using Newtonsoft.Json;

namespace BearingChecker.Core.Models
{
    /// <summary>
    /// None holds until StartMeasurement and returns after StopMeasurement(true).
    /// </summary>
    public enum BCMeasurementMode
    {
        Live,
        Record,
        None
    }

    public delegate void BearingCheckerMeasurementModeDataHandler(System.Object sender, BearingCheckerMeasurementModeArgs e);
    public delegate void BearingCheckerRecordEndedDataHandler(System.Object sender, BearingCheckerRecordEndedArgs e);

    public enum FFTAxisType
    {
        FFTAxisLinear,
        FFTAxisLogarithmic
    }

    public enum UnitType
    {
        Imperial,
        Metric
    }

    public delegate void LoadingRecordValues(System.Object sender, EventArgs e);
    public delegate void LoadedRecordValues(System.Object sender, EventArgs e);
}
