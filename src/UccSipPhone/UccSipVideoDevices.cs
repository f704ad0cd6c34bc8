/*
 * Turns native pjmedia video device and format records into serializable managed objects. Each
 * UccSipVideoDevice copies the device name, driver and direction flags. It then builds one
 * UccSipVideoFormat per native format entry and keeps every entry in one list. A second list keeps
 * one entry per size and frame rate. Both list getters hand out fresh copies, and no native
 * pointer is kept after construction.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace UccSipPhone
{
    [DataContract()]
    public partial class UccSipVideoFormat : IDisposable
    {
      /// <summary>
      /// formatDetail must point to a valid record; its values are copied into fields.
      /// </summary>
      public unsafe UccSipVideoFormat(pjmedia_video_format_detail* formatDetail)
      {
        Init(formatDetail);
      }

      ~UccSipVideoFormat()
      {
        // Call the Dispose function
        Dispose(false);
      }


      // Get Methods
      [DataMember()]
      public int Width => m_width;
      [DataMember()]
      public int Height => m_height;
      [DataMember()]
      public int FpsNum => m_fpsNum;
      [DataMember()]
      public int FpsDenum => m_fpsDenum;
      [DataMember()]
      public float Fps
      {
        get
        {
          // A zero denominator returns the numerator instead of dividing by zero. Otherwise
          // 30000/1001 gives about 29.97 and 15/2 gives 7.5.
          if (m_fpsDenum == 0) return m_fpsNum;
          else return (((float)m_fpsNum) / m_fpsDenum);
        }
      }
      [DataMember()]
      public uint BpsAverage => m_bpsAverage;
      [DataMember()]
      public uint BpsMax => m_bpsMax;
      // 
      public override string ToString()
      {
        // The "0.#" format keeps at most one decimal, e.g. "640 x 480, 7.5 fps", while 29.97
        // prints as 30.
        return (string.Format("{0} x {1}, {2:0.#} fps", m_width, m_height, Fps));
      }

      protected virtual void Dispose(bool disposing)
      {
        // Nothing to release
      }

      private unsafe void Init(pjmedia_video_format_detail* formatDetail)
      {
        m_width = (int)formatDetail->size.w;
        m_height = (int)formatDetail->size.h;
        m_fpsNum = formatDetail->fps.num;
        m_fpsDenum = formatDetail->fps.denum;
        m_bpsAverage = formatDetail->avg_bps;
        m_bpsMax = formatDetail->max_bps;
      }
      //////////////////
      // Member variables
      //////////////////
      int m_width;
      int m_height;
      int m_fpsNum;
      int m_fpsDenum;
      uint m_bpsAverage;
      uint m_bpsMax;
      public void Dispose()
      {
        Dispose(true);
        GC.SuppressFinalize(this);
      }
    }

    [DataContract()]
    public partial class UccSipVideoDevice : IDisposable
    {
      // Video device information
      public unsafe UccSipVideoDevice(pjmedia_vid_dev_info* deviceInfo, int deviceId)
      {
        Init(deviceInfo, deviceId);
      }
      ~UccSipVideoDevice()
      {
        // Call the Dispose function
        Dispose(false);
      }

      // Get Methods
      [DataMember()]
      public int DeviceId => m_deviceId;
      [DataMember()]
      public bool IsCaptureDevice => m_isCaptureDevice;
      [DataMember()]
      public bool IsRenderDevice => m_isRenderDevice;
      [DataMember()]
      public bool IsScreenCaptureDevice => m_isScreenCaptureDevice;
      [DataMember()]
      public int Index => m_monitorIndex;
      [DataMember()]
      public bool IsTestPictureDevice => m_isTestPictureDevice;
      [DataMember()]
      public int XOffset => m_xOffset;
      [DataMember()]
      public int YOffset => m_yOffset;
      [DataMember()]
      public string Name => m_name;
      [DataMember()]
      public string LocalizedName { get => m_localizedName; set => m_localizedName = value; }
      [DataMember()]
      public string Driver => m_driver;
      /// <summary>
      /// Each call builds a new list, so callers cannot change the device's lists, though the
      /// format objects inside are shared.
      /// </summary>
      [DataMember()]
      public List<UccSipVideoFormat> VideoFormatsAll =>
         (new List<UccSipVideoFormat>(m_videoFormatsAll));
      [DataMember()]
      public List<UccSipVideoFormat> VideoFormats =>
         (new List<UccSipVideoFormat>(m_videoFormatsFiltered));
      //
      public override string ToString()
      {
        // A non-empty localized name is shown in place of the native name.
        if (!string.IsNullOrEmpty(m_localizedName))
        {
          return (m_localizedName);
        }
        return (m_name);
      }
      protected virtual void Dispose(bool disposing)
      {
        // Nothing to release
      }

      private unsafe void Init(pjmedia_vid_dev_info* deviceInfo, int deviceId)
      {
        m_deviceId = deviceId;
        m_name = new string(deviceInfo->name);
        m_driver = new string(deviceInfo->driver);
        // dir is a bit mask: bit value 1 marks capture and 2 marks render, so 3 sets both flags.
        m_isCaptureDevice = (deviceInfo->dir & 1) != 0;
        m_isRenderDevice = (deviceInfo->dir & 2) != 0;
        m_videoFormatsAll = new List<UccSipVideoFormat>();
        m_videoFormatsFiltered = new List<UccSipVideoFormat>();
        for (int i = 0; i < deviceInfo->fmt_cnt; i++)
        {
          // The format object copies its values in Init, so this pointer into the native array is
          // not kept.
          UccSipVideoFormat format = new UccSipVideoFormat(&deviceInfo->fmt[i].vid);
          m_videoFormatsAll.Add(format);
          // The device lists each size once per pixel format: the filtered list keeps the first
          if (!m_videoFormatsFiltered.Exists(f => f.Width == format.Width && f.Height == format.Height && f.Fps == format.Fps))
          {
            // Fps is compared as a float, so 30/1 and 60/2 both give 30 and count as the same
            // rate. A 640x480 entry at 30 fps listed in two pixel formats lands twice in the full
            // list and once here.
            m_videoFormatsFiltered.Add(format);
          }
        }
      }
      //////////////////
      // Member variables
      //////////////////
      int m_deviceId;
      bool m_isCaptureDevice;
      bool m_isRenderDevice;
      /// <summary>
      /// Init leaves these five fields at false or 0.
      /// </summary>
      bool m_isScreenCaptureDevice;
      int m_monitorIndex;
      bool m_isTestPictureDevice;
      int m_xOffset;
      int m_yOffset;
      string m_name;
      string m_localizedName;
      string m_driver;
      List<UccSipVideoFormat> m_videoFormatsAll;
      List<UccSipVideoFormat> m_videoFormatsFiltered;
      public void Dispose()
      {
        Dispose(true);
        GC.SuppressFinalize(this);
      }
    }
}
