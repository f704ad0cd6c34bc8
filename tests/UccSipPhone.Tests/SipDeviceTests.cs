/*
 * Fills native pjmedia device info structures by hand and checks what the audio and video wrappers
 * read from them. It covers names from fixed byte buffers, the microphone and speaker sides from
 * the channel counts, capture or render from the direction field, and the video format list with
 * repeated sizes filtered out. A JSON round trip checks that the driver name is written.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using Xunit;

namespace UccSipPhone.Tests
{
    public unsafe class SipDeviceTests
    {
        private static void SetName(sbyte* field, string name)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(name);
            // Writes the name bytes without a terminating zero. The fixed buffers start zeroed
            // because each struct is created with new, so the name stays terminated as long as it
            // is shorter than its buffer.
            for (int i = 0; i < bytes.Length; i++)
            {
                field[i] = (sbyte)bytes[i];
            }
        }

        [Fact]
        public void AudioDeviceFromDeviceInfoTellsMicrophoneAndSpeaker()
        {
            // No input channels and two output channels, so the device should report a speaker and
            // no microphone.
            var info = new pjmedia_aud_dev_info { input_count = 0, output_count = 2 };
            SetName(info.name, "Speakers (USB)");

            var device = new UccSipAudioDevice(&info, 3);

            Assert.Equal("Speakers (USB)", device.ToString());
            Assert.Equal(3, device.PjSuaDeviceId);
            Assert.False(device.HasMicrophone);
            Assert.True(device.HasSpeaker);
            Assert.True(device.IsPluggedIn);
        }

        [Fact]
        public void VideoDeviceListsAllFormatsAndFiltersRepeatedSizes()
        {
            var info = new pjmedia_vid_dev_info { dir = 1, fmt_cnt = 3 };
            SetName(info.name, "Camera");
            SetName(info.driver, "v4l2");
            // The device lists 640 x 480 at 30 fps once per pixel format, the second time as 60/2.
            info.fmt[0].vid = new pjmedia_video_format_detail { size = { w = 640, h = 480 }, fps = { num = 30, denum = 1 } };
            // This entry's denominator is zero, yet the expected text and Fps both read 15, the
            // numerator.
            info.fmt[1].vid = new pjmedia_video_format_detail { size = { w = 1280, h = 720 }, fps = { num = 15, denum = 0 } };
            info.fmt[2].vid = new pjmedia_video_format_detail { size = { w = 640, h = 480 }, fps = { num = 60, denum = 2 } };

            var device = new UccSipVideoDevice(&info, 1);

            Assert.True(device.IsCaptureDevice);
            Assert.False(device.IsRenderDevice);
            Assert.Equal("Camera", device.ToString());
            Assert.Equal(3, device.VideoFormatsAll.Count);
            // Entry 2 works out to 60 / 2 = 30 fps at 640 x 480, the same as entry 0. VideoFormats
            // therefore keeps two of the three formats, in list order, while VideoFormatsAll keeps
            // all three.
            Assert.Equal(new[] { "640 x 480, 30 fps", "1280 x 720, 15 fps" }, device.VideoFormats.ConvertAll(f => f.ToString()));
            Assert.Equal(15f, device.VideoFormats[1].Fps);
            var json = new MemoryStream();
            new DataContractJsonSerializer(typeof(UccSipVideoDevice)).WriteObject(json, device);
            Assert.Contains("\"Driver\":\"v4l2\"", Encoding.UTF8.GetString(json.ToArray()));
        }
    }
}
