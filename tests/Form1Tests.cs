using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace HB201.Tests
{
    public class Form1Tests
    {
        static Form1Tests()
        {
            // A registry of this run's own, so that no cable registered elsewhere is found.
            string registry = Path.Combine(Path.GetTempPath(), "hb201-registry-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
        }

        /// <summary>Runs the program's entry point on a thread of its own and returns its window once loaded.</summary>
        private static Form1 Start(out Thread program)
        {
            program = new Thread(() => typeof(Form1).Assembly.EntryPoint.Invoke(null, null));
            program.SetApartmentState(ApartmentState.STA);
            program.IsBackground = true;
            program.Start();
            Form1 form = null;
            Until(() => (form = Application.OpenForms.OfType<Form1>().FirstOrDefault()) != null && form.IsHandleCreated && List(form).Length > 0);
            return form;
        }

        private static string[] List(Form1 form)
        {
            return (string[])form.Invoke(new Func<string[]>(() => ((ListBox)form.Controls["LBox1"]).Items.Cast<object>().Select(item => item.ToString()).ToArray()));
        }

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

        [Fact]
        public void StartWithoutCableListsComportError()
        {
            Form1 form = Start(out Thread program);
            Assert.Equal(new[] { "Comport Error!" }, List(form));
            form.Invoke(new Action(form.Close));
            Assert.True(program.Join(10000));
        }
    }
}
