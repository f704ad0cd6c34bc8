using System.Runtime.InteropServices;

namespace AudioDeviceUtil {
/// <summary>
/// kind of audio device notification
/// </summary>
public enum AudioDeviceNotificationEventType
{
    DefaultDeviceChanged,
    DeviceAdded,
    DeviceRemoved,
    DeviceStateChanged,
    PropertyValueChanged,
}

/// <summary>
/// audio device state flags
/// </summary>
public enum AudioDeviceStateType
{
    Active = 0x0001,
    Disabled = 0x0002,
    NotPresent = 0x0004,
    Unplugged = 0x0008,
    StateMaskAll = 0x000F,
}
}
