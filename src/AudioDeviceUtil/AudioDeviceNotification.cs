namespace AudioDeviceUtil {
    using System;

    /// <summary>
    /// What changed: the kind of notification, the device and its new state.
    /// </summary>
    public class AudioDeviceNotificationEventArgs : EventArgs {
        public AudioDeviceNotificationEventType NotificationType;
        public string DeviceID;
        public AudioDeviceStateType DeviceState;

        public AudioDeviceNotificationEventArgs(AudioDeviceNotificationEventType notificationType, string deviceID,
                AudioDeviceStateType deviceState) {
            this.NotificationType = notificationType;
            this.DeviceID = deviceID;
            this.DeviceState = deviceState;
        }
    }

    public class AudioDeviceNotification {
        public event EventHandler<AudioDeviceNotificationEventArgs> NotifyEvent;

        protected void raise_NotifyEvent(AudioDeviceNotificationEventArgs e) {
            EventHandler<AudioDeviceNotificationEventArgs> handler = NotifyEvent;
            if (handler != null) {
                handler(this, e);
            }
        }
    }
}
