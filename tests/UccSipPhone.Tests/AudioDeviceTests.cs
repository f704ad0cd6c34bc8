/*
 * Checks two parts of the audio device utility. The first is the text form of a device: its state
 * in brackets, then its name, with a leading asterisk for the default device. The second is the
 * notification helper, which hands one event args object on to each subscriber.
 */
using AudioDeviceUtil;
using Xunit;

// The pjsua stack and the mouse hook are process-wide: no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UccSipPhone.Tests
{
    public class AudioDeviceTests
    {
        [Fact]
        public void ToStringMarksTheDefaultDeviceAndCopiesKeepIt()
        {
            // The last constructor argument is the default flag. Speakers pass true and get the
            // asterisk, the headset passes false and gets none, and a copy made with the copy
            // constructor keeps both the mark and the ID.
            var speakers = new AudioDevice("{id-1}", "Speakers", AudioDeviceStateType.Active, true);
            var headset = new AudioDevice("{id-2}", "Headset", AudioDeviceStateType.Unplugged, false);

            Assert.Equal("*[Active] Speakers", speakers.ToString());
            Assert.Equal("[Unplugged] Headset", headset.ToString());
            Assert.Equal("*[Active] Speakers", new AudioDevice(speakers).ToString());
            Assert.Equal("{id-1}", new AudioDevice(speakers).DeviceID);
        }

        [Fact]
        public void NotifyEventSubscribersGetTheArgsUnchanged()
        {
            var notification = new AudioDeviceNotificationHelper();
            var args = new AudioDeviceNotificationEventArgs(AudioDeviceNotificationEventType.DeviceStateChanged, "{id-2}",
                AudioDeviceStateType.Unplugged);
            AudioDeviceNotificationEventArgs first = null, second = null;
            notification.NotifyEvent += (sender, e) => first = e;
            notification.NotifyEvent += (sender, e) => second = e;

            // Both handlers must get the very instance passed in, so the helper neither copies nor
            // replaces the args between subscribers.
            notification.ForwardNotification(args);

            Assert.Same(args, first);
            Assert.Same(args, second);
            Assert.Equal(AudioDeviceStateType.Unplugged, first.DeviceState);
        }
    }
}
