// Stand-in for UnityEngine.Screen and Display, and the UnityEngine.Device aliases (Unity engine): the program sets
// the screen's size (default 1920x1080); screen-space canvases follow it. Displays default to one the screen's size.
namespace UnityEngine
{
    public static class Screen
    {
        static int s_Width = 1920, s_Height = 1080;

        public static int width { get => s_Width; set { s_Width = value; Canvas.UpdateRootCanvases(); } }
        public static int height { get => s_Height; set { s_Height = value; Canvas.UpdateRootCanvases(); } }
    }

    public class Display
    {
        public static Display[] displays = { new Display(0, 0) };

        readonly int m_Width, m_Height;

        // Stand-in: a display of the given size; 0 follows the Screen's size.
        public Display(int width, int height) { m_Width = width; m_Height = height; }

        public int systemWidth => m_Width > 0 ? m_Width : Screen.width;
        public int systemHeight => m_Height > 0 ? m_Height : Screen.height;
        public int renderingWidth => systemWidth;
        public int renderingHeight => systemHeight;
    }
}
