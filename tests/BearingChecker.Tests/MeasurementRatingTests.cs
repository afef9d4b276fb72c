using System;
using BearingChecker.Core.WlsCore;
using Xunit;
using static BearingChecker.Core.WlsCore.Measurement;

namespace BearingChecker.Tests;

// Measurement's ratings on 20 synthetic sensor blocks (10 s at 51200 Hz); no platform involved.
[Collection("Core")]
public class MeasurementRatingTests
{
    // 20 blocks: a pHz sine of pRms g RMS plus pImpact g impacts (4 samples every 512) on Z, 100 Hz of pXRms on X.
    private static RecordingValues Rate(SettingsInit pSettings, double pHz, double pRms, double pXRms = 0, double pImpact = 0)
    {
        pSettings.WLSUsed = true;
        var measurement = new Measurement();
        measurement.Initialize(pSettings);
        for (int block = 0; block < 20; block++)
        {
            var samples = new float[3, 25600];
            for (int i = 0; i < 25600; i++)
            {
                double t = (block * 25600 + i) / 51200.0;
                samples[0, i] = (float)(pXRms * Math.Sqrt(2) * Math.Sin(2 * Math.PI * 100 * t));
                samples[2, i] = (float)(pRms * Math.Sqrt(2) * Math.Sin(2 * Math.PI * pHz * t) + (i % 512 < 4 ? pImpact : 0));
            }
            measurement.NewBlock(samples);
        }
        return measurement.GetRecordingValues();
    }

    // Velocity at 100 Hz: 15.6 mm/s per g RMS. Thresholds (Medium / Alert, mm/s): low power
    // rigid 2.8 / 4.5, low power flexible 4.5 / 7.1, high power rigid 4.5 / 7.1, high power
    // flexible 7.1 / 11. Only Z is rated unless triaxis.
    [Theory]
    [InlineData(PowerType.Low, MountingType.Rigid, false, 0, 0.2, AlarmState.Good, AlarmState.Medium)]
    [InlineData(PowerType.Low, MountingType.Rigid, false, 0, 0.3, AlarmState.Good, AlarmState.Alert)]
    [InlineData(PowerType.Low, MountingType.Flexible, false, 0, 0.2, AlarmState.Good, AlarmState.Good)]
    [InlineData(PowerType.Low, MountingType.Flexible, false, 0, 0.4, AlarmState.Good, AlarmState.Medium)]
    [InlineData(PowerType.High, MountingType.Rigid, false, 0, 0.4, AlarmState.Good, AlarmState.Medium)]
    [InlineData(PowerType.High, MountingType.Rigid, false, 0, 0.5, AlarmState.Good, AlarmState.Alert)]
    [InlineData(PowerType.High, MountingType.Flexible, false, 0, 0.6, AlarmState.Good, AlarmState.Medium)]
    [InlineData(PowerType.High, MountingType.Flexible, false, 0, 0.8, AlarmState.Good, AlarmState.Alert)]
    [InlineData(PowerType.Low, MountingType.Rigid, true, 0.5, 0.1, AlarmState.Alert, AlarmState.Good)]
    [InlineData(PowerType.Low, MountingType.Rigid, false, 0.5, 0.1, AlarmState.Good, AlarmState.Good)]
    public void VelocityAlarm_FollowsPowerAndMountingThresholds(PowerType pPower, MountingType pMounting, bool pTriaxis, double pXRms, double pZRms, AlarmState pX, AlarmState pZ)
    {
        var settings = new SettingsInit { Power = pPower, Mounting = pMounting, TriaxisMode = pTriaxis, Speed = SpeedCategory.Medium };
        var record = Rate(settings, 100, pZRms, pXRms);

        Assert.Equal(new[] { pX, AlarmState.Good, pZ }, record.VelocityAlarm);
        // The spectrum peaks at 100 Hz (bin 160), on the strongest rated axis.
        Assert.Equal(pTriaxis && pXRms > pZRms ? Axis.X : Axis.Z, record.ValueAxis[160]);
    }

    // Acceleration (g RMS) rates "other defect" only when velocity and bearing defect are Good:
    // Medium / Alert from 2 / 4 at low and medium speed, 3 / 6 at high speed. The bearing
    // defect factor gives Medium from 6 and Alert from 9.
    [Theory]
    [InlineData(SpeedCategory.Low, DefaultFactorType.Standard, 2000, 2.5, 0, AlarmState.Good, AlarmState.Medium)]
    [InlineData(SpeedCategory.Medium, DefaultFactorType.Standard, 2000, 4.5, 0, AlarmState.Good, AlarmState.Alert)]
    [InlineData(SpeedCategory.High, DefaultFactorType.Standard, 2000, 4.5, 0, AlarmState.Good, AlarmState.Medium)]
    [InlineData(SpeedCategory.High, DefaultFactorType.Standard, 2000, 2.5, 0, AlarmState.Good, AlarmState.Good)]
    [InlineData(SpeedCategory.Medium, DefaultFactorType.Standard, 1000, 5, 0, AlarmState.Good, AlarmState.Good)] // velocity 6.8 mm/s
    [InlineData(SpeedCategory.Medium, DefaultFactorType.Standard, 4000, 3, 0, AlarmState.Medium, AlarmState.Good)] // factor 6.1
    [InlineData(SpeedCategory.Medium, DefaultFactorType.Standard, 0, 0, 4, AlarmState.Alert, AlarmState.Good)] // factor 9.2
    [InlineData(SpeedCategory.Medium, DefaultFactorType.EDF, 0, 0, 4, AlarmState.Medium, AlarmState.Good)] // factor 6.6
    public void DefectRatings_FollowAccelerationAndBearingFactorThresholds(SpeedCategory pSpeed, DefaultFactorType pFactor, double pHz, double pRms, double pImpact, AlarmState pBearing, AlarmState pOther)
    {
        var settings = new SettingsInit { Power = PowerType.Low, Mounting = MountingType.Rigid, Speed = pSpeed, DefaultFactor = pFactor };
        var record = Rate(settings, pHz, pRms, 0, pImpact);

        Assert.Equal(pBearing, record.BearingDefect);
        Assert.Equal(pOther, record.OtherDefect);
    }
}
