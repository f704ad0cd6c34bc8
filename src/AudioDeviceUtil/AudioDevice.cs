/*
 * AudioDevice keeps a device's ID, friendly name, state and default flag in public fields, filled
 * by a copy constructor, a value constructor or left unset by the empty one, and ToString renders
 * them as one line. AudioDeviceNotificationHelper makes the inherited raise_NotifyEvent callable
 * from outside. Dispose does no work beyond suppressing finalization.
 */
namespace AudioDeviceUtil {
    using System;
    using System.Runtime.InteropServices;

    class AudioDeviceNotificationHelper : AudioDeviceNotification {
        public void ForwardNotification(AudioDeviceNotificationEventArgs e) {
            // Passes e unchanged to the inherited raise_NotifyEvent.
            raise_NotifyEvent(e);
        }
    }

    public class AudioDevice : IDisposable {
        public string DeviceID;
        public string FriendlyName;
        public AudioDeviceStateType DeviceState;
        public bool IsDefaultDevice;

        /// <summary>
        /// Copies all four fields; a null value throws NullReferenceException.
        /// </summary>
        public AudioDevice(AudioDevice value) {
            DeviceID = value.DeviceID;
            FriendlyName = value.FriendlyName;
            DeviceState = value.DeviceState;
            IsDefaultDevice = value.IsDefaultDevice;
        }

        public AudioDevice(string deviceID, string friendlyName, AudioDeviceStateType deviceState,
                [MarshalAs(UnmanagedType.U1)] System.Boolean isDefaultDevice) {
            this.DeviceID = deviceID;
            this.FriendlyName = friendlyName;
            this.DeviceState = deviceState;
            this.IsDefaultDevice = isDefaultDevice;
        }

        public AudioDevice() {
        }

        public string ToStringFormat {
            get {
                // Same pattern ToString uses: {2} is the default marker, {1} the state, {0} the
                // name.
                return @"{2}[{1}] {0}";
            }
        }
        
        public override string ToString() {
            string defaultMarker;

            if (IsDefaultDevice) {
                defaultMarker = "*";
            }
            else {
                defaultMarker = "";
            }
            // For a default device named Speakers in state S this gives "*[S] Speakers"; a
            // non-default one gives "[S] Speakers".
            return string.Format(@"{2}[{1}] {0}", FriendlyName, DeviceState, defaultMarker);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] System.Boolean disposing) {
        }

        public void Dispose() {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
