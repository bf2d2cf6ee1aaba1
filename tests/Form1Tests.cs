using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using HB201.Stubs;
using Xunit;

namespace HB201.Tests
{
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// Command 0x60 with eight zero data bytes; its checksum is the low byte of 0x60 + 0 × 8,
        /// so 0x60, which the Meter accepts and keeps in Frames.
        /// </summary>
        private static readonly byte[] Disconnect = { 0xAA, 0x60, 0, 0, 0, 0, 0, 0, 0, 0, 0x60 };
        private static readonly string[] Records =
        {
            "2019-03-07 14:30,N,14.0,40.2",
            "2021-05-06 09:10,N,50.0,45.0",
            "2020-01-02 08:05,N,30.1,37.0",
            "2022-12-31 23:59,Y,12.5,38.3",
        };
        /// <summary>
        /// Expected grid: Records in meter order without the HB 50.0 record, with unpadded dates
        /// and times ("8:5") and numbers without trailing zeros (14.0 gives "14", 37.0 gives "37").
        /// </summary>
        private static readonly string[][] Rows =
        {
            new[] { "19/3/7", "14:30", "N", "14", "40.2" },
            new[] { "20/1/2", "8:5", "N", "30.1", "37" },
            new[] { "22/12/31", "23:59", "Y", "12.5", "38.3" },
        };

        private UsbCable cable;
        private Thread program;
        private Form1 form;

        /// <summary>
        /// Runs once before any test of the class, so the driver's one polling thread serves the
        /// forms of all tests.
        /// </summary>
        static Form1Tests()
        {
            // A registry of this run's own, so that no cable registered elsewhere is found.
            string registry = Path.Combine(Path.GetTempPath(), "hb201-registry-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            Ser2plDriver.Start();
        }

        /// <summary>
        /// xUnit makes a new instance for each test and calls this after it. Unplug must run even
        /// when no cable was plugged, because the registry folder lasts for the whole run and a
        /// later test without a cable must find no port.
        /// </summary>
        public void Dispose()
        {
            if (form != null && !form.IsDisposed)
                form.Invoke(new Action(form.Close));
            Ser2plDriver.Unplug();
            if (cable != null)
                cable.Dispose();
        }

        /// <summary>
        /// The meter starts listening on the master before the program opens the slave, so no frame
        /// sent at load is missed.
        /// </summary>
        private Meter Plug()
        {
            cable = new UsbCable();
            Ser2plDriver.Plug(cable.PortName);
            Meter meter = new Meter(cable, "HB201234", Records);
            meter.Start();
            return meter;
        }

        /// <summary>Runs the program's entry point on a thread of its own and waits for its window to load.</summary>
        private void Start()
        {
            // Form1 windows already open are excluded, so the wait below picks the new one; it
            // also waits for the first status line in LBox1.
            Form1[] before = Application.OpenForms.OfType<Form1>().ToArray();
            program = new Thread(() => typeof(Form1).Assembly.EntryPoint.Invoke(null, null));
            program.SetApartmentState(ApartmentState.STA);
            program.IsBackground = true;
            program.Start();
            Until(() => (form = Application.OpenForms.OfType<Form1>().Except(before).FirstOrDefault()) != null && form.IsHandleCreated && List().Length > 0);
        }

        /// <summary>
        /// Form controls belong to the program's thread; Invoke runs the read there and blocks
        /// until it returns.
        /// </summary>
        private T On<T>(Func<T> read)
        {
            return (T)form.Invoke(read);
        }

        private string[] List()
        {
            return On(() => ((ListBox)form.Controls["LBox1"]).Items.Cast<object>().Select(item => item.ToString()).ToArray());
        }

        private string[][] Grid()
        {
            return On(() => ((DataGridView)form.Controls["DGBG"]).Rows.Cast<DataGridViewRow>()
                .Select(row => row.Cells.Cast<DataGridViewCell>().Select(cell => cell.Value.ToString()).ToArray()).ToArray());
        }

        /// <summary>Clicks a button of the window and the AcceptButton of each dialog that follows; returns those dialogs.</summary>
        private List<Form> Click(string button)
        {
            // The list is returned at once and filled later by the timer on the form's thread,
            // hence the locks.
            List<Form> dialogs = new List<Form>();
            form.Invoke(new Action(() =>
            {
                // Created inside Invoke, so it ticks on the form's thread every 200 ms, also while
                // a modal dialog of the click pumps messages.
                System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 200 };
                answer.Tick += (sender, e) =>
                {
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().ToArray())
                        if (dialog != form && dialog.AcceptButton != null)
                        {
                            lock (dialogs)
                                if (!dialogs.Contains(dialog))
                                    dialogs.Add(dialog);
                            dialog.AcceptButton.PerformClick();
                        }
                };
                answer.Start();
                // Posted rather than run here, so a modal dialog blocks the form's thread but not
                // the test; the timer stops only after the click handler and all its dialogs
                // return.
                form.BeginInvoke(new Action(() =>
                {
                    ((Button)form.Controls[button]).PerformClick();
                    answer.Stop();
                }));
            }));
            return dialogs;
        }

        /// <summary>
        /// True once exactly count distinct dialogs were seen and none of them is still open.
        /// </summary>
        private static bool Answered(List<Form> dialogs, int count)
        {
            lock (dialogs)
                return dialogs.Count == count && !Application.OpenForms.Cast<Form>().Intersect(dialogs).Any();
        }

        /// <summary>
        /// Polls every 50 ms and throws TimeoutException after 20 s.
        /// </summary>
        private static void Until(Func<bool> condition)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (!condition())
            {
                if (waited.Elapsed > TimeSpan.FromSeconds(20))
                    throw new TimeoutException();
                Thread.Sleep(50);
            }
        }

        private void Upload()
        {
            Click("btnReceiveAll");
            // Done when the grid holds three rows and the last list line is the one for HB 12.5.
            Until(() => Grid().Length == Rows.Length && List().Last() == " Update Value: HB=" + Rows.Last()[3]);
        }

        private static int Disconnects(Meter meter)
        {
            lock (meter.Frames)
                return meter.Frames.Count(frame => frame.SequenceEqual(Disconnect));
        }

        /// <summary>
        /// The program must end within 10 s; the 500 ms sleep leaves time for a third disconnect
        /// frame, which must not come.
        /// </summary>
        private void AssertEndedAfterTwoDisconnects(Meter meter)
        {
            Assert.True(program.Join(10000));
            Until(() => Disconnects(meter) >= 2);
            Thread.Sleep(500);
            Assert.Equal(2, Disconnects(meter));
        }

        [Fact]
        public void StartWithoutCableListsComportError()
        {
            // Without Plug no port is registered.
            Start();
            Assert.Equal(new[] { "Comport Error!" }, List());
        }

        [Fact]
        public void UploadDataWithoutCableWarns()
        {
            Start();
            List<Form> dialogs = Click("btnReceiveAll");
            Until(() => Answered(dialogs, 1));
            Assert.Equal("Comport Error", dialogs[0].Text);
        }

        [Fact]
        public void StartWithCableListsComportConnected()
        {
            Plug();
            Start();
            Assert.Equal(new[] { "Comport Connected!" }, List());
        }

        [Fact]
        public void UploadDataListsMeterAndFillsGridWithRecordsBelowHB50()
        {
            Plug();
            Start();
            Upload();
            // The HB 50.0 record gives neither a list line nor a grid row.
            Assert.Equal(new[] { "Comport Connected!", "Metet Connected", "SN:HB201234", "Set Time ok!", " Update Value: HB=14", " Update Value: HB=30.1", " Update Value: HB=12.5" }, List());
            Assert.Equal(Rows, Grid());
        }

        [Fact]
        public void UploadDataASecondTimeReadsTheMeterAgain()
        {
            Plug();
            Start();
            Upload();
            Click("btnReceiveAll");
            // A second upload appends another three rows and sets the clock again.
            Until(() => Grid().Length == 2 * Rows.Length);
            Assert.Equal(2, List().Count(item => item == "Set Time ok!"));
            Assert.Equal(Rows.Concat(Rows), Grid());
        }

        [Fact]
        public void OutputExcelWritesGridToTheNamedCsv()
        {
            Plug();
            Start();
            Upload();
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "hb201-" + Guid.NewGuid().ToString("N"))).FullName;
            // A fresh folder as current directory, so the one file found is the one just written.
            Environment.CurrentDirectory = folder;
            List<Form> dialogs = Click("btnExcel");
            Until(() => Answered(dialogs, 2));
            Assert.Equal("Output Excel", dialogs[1].Text);
            string file = Assert.Single(Directory.GetFiles(folder));
            Assert.Matches(@"^\d{12}\.csv$", Path.GetFileName(file));
            // A header, then each grid row with a trailing comma.
            Assert.Equal(new[] { "Date,Time,Control,HB(g/dL),HCT(%)" }.Concat(Rows.Select(row => string.Join(",", row) + ",")), File.ReadAllLines(file));
        }

        [Fact]
        public void ExitSendsDisconnectTwiceAndEnds()
        {
            Meter meter = Plug();
            Start();
            Click("btnExit");
            AssertEndedAfterTwoDisconnects(meter);
        }

        [Fact]
        public void ClosingTheWindowSendsDisconnectTwiceAndEnds()
        {
            Meter meter = Plug();
            Start();
            // Closing the window must take the same disconnect path as btnExit.
            form.Invoke(new Action(form.Close));
            AssertEndedAfterTwoDisconnects(meter);
        }
    }
}
