// Stand-in for the machine's media hardware, shared by the Agora (Agora.Rtc), Tencent TRTC (trtc) and NatDevice
// (NatSuite.Devices) stand-ins: two cameras, two microphones and two speakers, the first of each the system
// default, and the screen capture sources (one display, one window). A camera or a screen sends a plain picture
// of its own colour; a microphone picks up sound at a steady level.
using System;
using System.Linq;
using UnityEngine;

namespace StandIn
{
    internal enum DeviceKind { Camera, Microphone, Speaker }

    internal sealed class StandInDevice : trtc.ITXDeviceInfo
    {
        internal readonly DeviceKind Kind;
        internal readonly string Id, Name;
        internal readonly bool IsDefault;
        internal readonly Color32 Picture;

        internal StandInDevice(DeviceKind kind, string id, string name, bool isDefault, Color32 picture = default)
        {
            Kind = kind; Id = id; Name = name; IsDefault = isDefault; Picture = picture;
        }

        public string DevicePID => Id;
        public string DeviceName => Name;
    }

    internal sealed class StandInScreen
    {
        internal readonly uint Id;
        internal readonly string Name;
        internal readonly bool IsDisplay;
        internal readonly int Width, Height;
        internal readonly Color32 Picture;

        internal StandInScreen(uint id, string name, bool isDisplay, int width, int height, Color32 picture)
        {
            Id = id; Name = name; IsDisplay = isDisplay; Width = width; Height = height; Picture = picture;
        }

        // A BGRA thumbnail fitted into width x height with the source's aspect kept; empty for a zero size.
        internal byte[] Thumbnail(int width, int height, out int w, out int h)
        {
            float scale = Math.Min((float)width / Width, (float)height / Height);
            w = Math.Max(0, (int)Math.Round(Width * scale));
            h = Math.Max(0, (int)Math.Round(Height * scale));
            return StandInDevices.Bgra(Picture, w, h);
        }
    }

    internal static class StandInDevices
    {
        // Pictures are this many pixels wide and high.
        internal const int FrameSize = 16;
        // The microphones' level as a share of full scale, before the engine's capture gain.
        internal const float MicrophoneLevel = 0.5f;

        internal static readonly StandInDevice[] All =
        {
            new StandInDevice(DeviceKind.Camera, "standin-camera-1", "Stand-in Camera 1", true, new Color32(200, 80, 60, 255)),
            new StandInDevice(DeviceKind.Camera, "standin-camera-2", "Stand-in Camera 2", false, new Color32(60, 120, 200, 255)),
            new StandInDevice(DeviceKind.Microphone, "standin-mic-1", "Stand-in Microphone 1", true),
            new StandInDevice(DeviceKind.Microphone, "standin-mic-2", "Stand-in Microphone 2", false),
            new StandInDevice(DeviceKind.Speaker, "standin-speaker-1", "Stand-in Speakers 1", true),
            new StandInDevice(DeviceKind.Speaker, "standin-speaker-2", "Stand-in Speakers 2", false),
        };

        internal static readonly StandInScreen[] Screens =
        {
            new StandInScreen(1, "Display 1", true, 1920, 1080, new Color32(40, 40, 40, 255)),
            new StandInScreen(65538, "Stand-in Window", false, 1280, 960, new Color32(230, 230, 230, 255)),
        };

        internal static StandInDevice[] Of(DeviceKind? kind) => All.Where(d => d.Kind == kind).ToArray();
        internal static StandInDevice Default(DeviceKind kind) => All.First(d => d.Kind == kind && d.IsDefault);

        internal static byte[] Bgra(Color32 c, int width, int height)
        {
            var data = new byte[width * height * 4];
            for (int i = 0; i < data.Length; i += 4)
            {
                data[i] = c.b; data[i + 1] = c.g; data[i + 2] = c.r; data[i + 3] = 255;
            }
            return data;
        }

        // The three planes of an I420 picture (BT.601 video range): Y at full size, U and V at half width and height.
        internal static (byte[] y, byte[] u, byte[] v) I420(Color32 c, int width, int height)
        {
            byte Clamp(double x) => (byte)Math.Clamp(Math.Round(x), 0, 255);
            var y = Enumerable.Repeat(Clamp(16 + 0.257 * c.r + 0.504 * c.g + 0.098 * c.b), width * height).ToArray();
            int chroma = (width / 2) * (height / 2);
            var u = Enumerable.Repeat(Clamp(128 - 0.148 * c.r - 0.291 * c.g + 0.439 * c.b), chroma).ToArray();
            var v = Enumerable.Repeat(Clamp(128 + 0.439 * c.r - 0.368 * c.g - 0.071 * c.b), chroma).ToArray();
            return (y, u, v);
        }
    }
}
