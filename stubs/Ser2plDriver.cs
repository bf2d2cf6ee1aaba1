// Stand-in for the cable's Windows driver (service Ser2pl). Plug registers the port that the cable
// made where GetPort looks for it, and Unplug removes it. Start runs the driver's event thread,
// which raises DataReceived on the open form's SerialPort whenever it has bytes to read.
using System;
using System.Linq;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace HB201.Stubs
{
    public static class Ser2plDriver
    {
        private const string ServiceKey = @"SYSTEM\CurrentControlSet\Services\Ser2pl";
        private const string DeviceInstance = @"USB\VID_067B&PID_2303\5&2C3D4E5F&0&1";
        private const BindingFlags Internal = BindingFlags.Instance | BindingFlags.NonPublic;

        public static void Plug(string portName)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ServiceKey + @"\Enum"))
                key.SetValue("0", DeviceInstance);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\" + DeviceInstance + @"\Device Parameters"))
                key.SetValue("PortName", portName);
        }

        public static void Unplug()
        {
            // Unplug deletes the whole service key, Enum list included, and leaves the device
            // instance's PortName key in place; a real driver's service key stays installed when
            // its device is removed, and only the Enum entries go.
            Registry.LocalMachine.DeleteSubKeyTree(ServiceKey, false);
        }

        public static void Start()
        {
            MethodInfo raise = typeof(SerialPort).GetMethod("OnDataReceived", Internal, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
            ConstructorInfo eventArgs = typeof(SerialDataReceivedEventArgs).GetConstructor(Internal, null, new[] { typeof(SerialData) }, null);
            Thread events = new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(10);
                    try
                    {
                        SerialPort port = OpenPort();
                        if (port != null && port.BytesToRead > 0)
                            raise.Invoke(port, new[] { eventArgs.Invoke(new object[] { SerialData.Chars }) });
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex);
                    }
                }
            });
            events.IsBackground = true;
            events.Start();
        }

        private static SerialPort OpenPort()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                foreach (FieldInfo field in form.GetType().GetFields(Internal))
                    if (field.FieldType == typeof(SerialPort) && field.GetValue(form) is SerialPort port && port.IsOpen)
                        return port;
            return null;
        }
    }
}
