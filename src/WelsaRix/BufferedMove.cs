using System.Runtime.InteropServices;

namespace WelsaRix
{
    /// <summary>
    /// One accelerometer sample, handed to the native scoring engine as is: the time in
    /// milliseconds, then the three axes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BufferedMove
    {
        public long currTime;
        public double x;
        public double y;
        public double z;
    }
}
