/*
 * Describes one audio device for the phone: its name and display name, whether it can capture or
 * play, its index in the native audio layer, a second numeric id and a plugged-in flag. One
 * constructor builds a placeholder from a name alone. The other copies fields out of a native
 * device info record. Nothing is held that needs releasing, so Dispose and the finalizer do no
 * work.
 */
using System;

namespace UccSipPhone
{
public partial class UccSipAudioDevice : IDisposable
{
  // Audio device information
  public UccSipAudioDevice(string name)
  {
    m_name = name;
    m_friendlyName = name;
    m_hasMicrophone = false;
    m_hasSpeaker = false;
    // -1 means there is no native device index; the pointer constructor stores a real one.
    m_pjSuaDeviceId = -1;
    m_isPluggedIn = false;
  }

  /// <summary>
  /// deviceInfo must point to a filled native record. Its values are copied, so the pointer is not
  /// kept.
  /// </summary>
  public unsafe UccSipAudioDevice(pjmedia_aud_dev_info* deviceInfo, int deviceId)
  { 
    Init(deviceInfo, deviceId);
  }

  ~UccSipAudioDevice()
  {
    // Call the Dispose function
    Dispose(false);
  }

  // Set Methods
  public int PjSuaDeviceId
  {
    get => m_pjSuaDeviceId;
    set => m_pjSuaDeviceId = value;
  }
  public int WmmeDeviceId
  {
    get => m_wmme_deviceId;
    set => m_wmme_deviceId = value;
  }
  public bool HasMicrophone
  {
    get
    {
      return m_hasMicrophone;
    }
    set
    {
      m_hasMicrophone = value;
    }
  }
  public bool HasSpeaker
  {
    get
    {
      return m_hasSpeaker;
    }
    set
    {
      m_hasSpeaker = value;
    }
  }
  public bool IsPluggedIn
  {
    get
    {
      return m_isPluggedIn;
    }
    set
    {
      m_isPluggedIn = value;
    }
  }
  public string Name
  {
    get
    {
      return m_name;
    }
    set
    {
      m_name = value;
    }
  }
  public string FriendlyName
  {
    get
    {
      return m_friendlyName;
    }
    set
    {
      m_friendlyName = value;
    }
  }

  public override string ToString()
  {
    return (m_friendlyName);
  }
  //
  #region Local methods

  protected virtual void Dispose(bool disposing)
  {
    // Nothing to release
  }

  private unsafe void Init(pjmedia_aud_dev_info* deviceInfo, int deviceId)
  {
    m_name = new string(deviceInfo->name);
    m_friendlyName = m_name;
    // Capability comes from the channel counts: input_count 2 with output_count 0 gives a device
    // with a microphone and no speaker.
    m_hasMicrophone = deviceInfo->input_count > 0;
    m_hasSpeaker = deviceInfo->output_count > 0;
    m_pjSuaDeviceId = deviceId;
    // Only devices built from native info start as plugged in; the name-only constructor leaves
    // this false.
    m_isPluggedIn = true;
  }
  //
  #endregion

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }
  //
  //////////////////
  // Member variables
  //////////////////
  private int m_pjSuaDeviceId;
  private int m_wmme_deviceId;
  private bool m_hasMicrophone;
  private bool m_hasSpeaker;
  private string m_name;
  private string m_friendlyName;
  private bool m_isPluggedIn;
  // 
};
}
