// Stand-in for the USB serial cable: a pseudo-terminal pair. The program opens the slave as its
// COM port (PortName); the meter stand-in talks through the master. The slave is kept open here as
// well, so that reads on the master go on while the program has its port closed; Dispose unplugs it.
using System;
using System.Runtime.InteropServices;

namespace HB201.Stubs
{
    public class UsbCable : IDisposable
    {
        private const int O_RDWR = 2, O_NOCTTY = 0x100;

        [DllImport("libc")] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern int open(string path, int flags);
        [DllImport("libc")] private static extern int read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern int write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] private static extern int close(int fd);

        public readonly string PortName;
        private readonly int master, slave;

        public UsbCable()
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new InvalidOperationException("no pseudo-terminal");
            PortName = Marshal.PtrToStringAnsi(ptsname(master));
            slave = open(PortName, O_RDWR | O_NOCTTY);
        }

        /// <summary>Waits for bytes from the program. The master is closed here, once a read fails, and
        /// not in Dispose, so that no later cable can reuse its number under a reader still waiting.</summary>
        public int Read(byte[] buffer)
        {
            int n = read(master, buffer, (IntPtr)buffer.Length);
            if (n <= 0)
                close(master);
            return n;
        }

        public void Write(byte[] data)
        {
            write(master, data, (IntPtr)data.Length);
        }

        public void Dispose()
        {
            close(slave);
        }
    }
}
