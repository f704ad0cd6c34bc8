/*
 * Holds audio test measurements: per-direction statistics on frame counts, the gaps between frames
 * and bursts, and a result that pairs a recording statistic and a playback statistic with a drift
 * figure. Both classes expose their fields only through getters and hold nothing to release.
 */
using System;

namespace UccSipPhone
{
/// <summary>
/// No member of the class assigns these fields, so a new instance reports 0 for every statistic.
/// </summary>
public class UccSipAudioTestStat : IDisposable
{
  // Get Methods
  public uint FrameCount => frame_cnt;        /**< Number of frames        */
  public uint MinInterval => min_interval;    /**< Minimum interval        */
  public uint MaxInterval => max_interval;    /**< Maximum interval        */
  public uint AvgInterval => avg_interval;    /**< Average interval        */
  public uint DevIntervals => dev_interval;
  public uint MaxBurst => max_burst;     /**< Maximum burst           */
  //
  protected virtual void Dispose(bool disposing)
  {
    // Nothing to release
  }
  //
#pragma warning disable CS0169 // The field 'UccSipAudioTestStat.frame_cnt' is never used
  uint frame_cnt;        /**< Number of frames        */
  uint min_interval;    /**< Minimum interval        */
  uint max_interval;    /**< Maximum interval        */
  uint avg_interval;    /**< Average interval        */
  uint dev_interval;
  uint max_burst;     /**< Maximum burst           */
#pragma warning restore CS0169 // The field 'UccSipAudioTestStat.frame_cnt' is never used
  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }
}

/// <summary>
/// On a new instance Rec and Play are null and RecDriftPerSec is 0.
/// </summary>
public class UccSipAudioTestResult : IDisposable
{
  // Get Methods
  public UccSipAudioTestStat Rec => rec;
  public UccSipAudioTestStat Play => play;
  /// <summary>
  /// Drift is a signed int, so it can carry a negative rate as well as a positive one.
  /// </summary>
  public int RecDriftPerSec => rec_drift_per_sec;

  protected virtual void Dispose(bool disposing)
  {
    // Nothing to release
  }
  //
#pragma warning disable CS0169 // The field 'UccSipAudioTestResult.rec' is never used
  UccSipAudioTestStat rec;
#pragma warning restore CS0169 // The field 'UccSipAudioTestResult.rec' is never used
#pragma warning disable CS0169 // The field 'UccSipAudioTestResult.play' is never used
  UccSipAudioTestStat play;
#pragma warning restore CS0169 // The field 'UccSipAudioTestResult.play' is never used
#pragma warning disable CS0169 // The field 'UccSipAudioTestResult.rec_drift_per_sec' is never used
  int rec_drift_per_sec;
#pragma warning restore CS0169 // The field 'UccSipAudioTestResult.rec_drift_per_sec' is never used
  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }
}
}
