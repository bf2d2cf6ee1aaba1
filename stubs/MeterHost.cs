// Stand-in host: plugs in the cable, starts the meter and the driver's event thread, then runs the
// program's own entry point. Arguments: the meter's serial number, then its records (see Meter).
using System;
using System.Linq;

namespace HB201.Stubs
{
    static class MeterHost
    {
        [STAThread]
        static void Main(string[] args)
        {
            UsbCable cable = new UsbCable();
            Ser2plDriver.Plug(cable.PortName);
            new Meter(cable, args[0], args.Skip(1).ToArray()).Start();
            Ser2plDriver.Start();
            typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
        }
    }
}
