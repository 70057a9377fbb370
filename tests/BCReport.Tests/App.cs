using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// One analyzer stand-in and one window at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BCReport.Tests
{
    // Runs Form1 as Program does: on a UI thread, shown and loaded, its worker started. With
    // analyzer arguments it first starts stubs/analyzer.py on a port the form then lists.
    sealed class App : IDisposable
    {
        public const string Port = "/dev/ttyUSB_COM8";
        public readonly Form1 Form;
        readonly Process analyzer;
        readonly List<string> analyzerLog = new List<string>();

        public App(string analyzerArgs = null)
        {
            if (analyzerArgs != null)
                analyzer = StartAnalyzer(analyzerArgs);

            Form = (Form1)uiThread.Invoke((Func<Form1>)(() =>
            {
                var form = new Form1();
                form.Show();
                return form;
            }));
        }

        // One UI thread for every window, as in the program: Mono's WinForms posts the
        // continuations of async handlers to the first UI thread it saw.
        static readonly Control uiThread = StartUiThread();

        static Control StartUiThread()
        {
            Control host = null;
            var ready = new ManualResetEventSlim();
            var ui = new Thread(() =>
            {
                host = new Control();
                IntPtr handle = host.Handle;
                ready.Set();
                Application.Run();
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            ready.Wait();
            return host;
        }

        Process StartAnalyzer(string args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "analyzer.py")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));

            var ready = new ManualResetEventSlim();
            var p = new Process
            {
                StartInfo = new ProcessStartInfo("python3", Path.Combine(dir, "stubs", "analyzer.py") + " --port " + Port + " " + args)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                },
            };
            p.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null)
                    return;
                lock (analyzerLog)
                    analyzerLog.Add(e.Data);
                if (e.Data.StartsWith("ready"))
                    ready.Set();
            };
            p.Start();
            p.BeginOutputReadLine();
            Assert.True(ready.Wait(10000), "the analyzer stand-in did not start");
            return p;
        }

        // The commands the stand-in has received
        public List<string> AnalyzerCommands
        {
            get { lock (analyzerLog) return analyzerLog.Skip(1).ToList(); }
        }

        static FieldInfo FieldOf(string name)
        {
            return typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
        }

        public T Get<T>(string field)
        {
            return (T)FieldOf(field).GetValue(Form);
        }

        public void Set(string field, object value)
        {
            FieldOf(field).SetValue(Form, value);
        }

        public T Control<T>(string field) where T : Control
        {
            return Get<T>(field);
        }

        public T Ui<T>(Func<T> action)
        {
            return (T)Form.Invoke(action);
        }

        public void Ui(Action action)
        {
            Form.Invoke(action);
        }

        // Calls a private method of the form on the UI thread. Ref arguments come back in args.
        public object Call(string method, params object[] args)
        {
            MethodInfo m = typeof(Form1).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                .Single(x => x.Name == method && x.GetParameters().Length == args.Length);
            return Ui(() => m.Invoke(Form, args));
        }

        public void Click(string button)
        {
            Ui(() => Control<Button>(button).PerformClick());
        }

        public void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            DateTime giveUp = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < giveUp, "timed out waiting for " + what + "; status: " + Control<Label>("label1").Text);
                Thread.Sleep(100);
            }
        }

        // The texts of the message boxes that Discover closed
        public readonly List<string> MessageBoxTexts = new List<string>();

        // Discover as the button does it, closing its message boxes, and wait for its result and,
        // once found, for the buttons that talk to the analyzer
        public int Discover()
        {
            Click("button1");
            WaitFor(() =>
            {
                MessageBoxTexts.AddRange(CloseMessageBoxes());
                return Get<int>("startDiscoverResult") != 0;
            }, "Discover");
            int result = Get<int>("startDiscoverResult");
            if (result == 1)
                WaitFor(() => Ui(() => Control<Button>("btnLoadDataFrom").Enabled), "the analyzer buttons");
            return result;
        }

        // Closes the message boxes open now (the form's worker shows some) and returns their texts
        public static List<string> CloseMessageBoxes()
        {
            var texts = new List<string>();
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                box.Invoke((Action)box.Close);
            }
            return texts;
        }

        // Runs a call on the UI thread that may show message boxes, closing each, and returns their texts
        public List<string> CallClosingMessageBoxes(string method, params object[] args)
        {
            var texts = new List<string>();
            MethodInfo m = typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
            IAsyncResult call = Form.BeginInvoke((Action)(() => m.Invoke(Form, args)));
            while (!call.IsCompleted)
            {
                Thread.Sleep(200);
                texts.AddRange(CloseMessageBoxes());
            }
            Form.EndInvoke(call);
            return texts;
        }

        public void Dispose()
        {
            CloseMessageBoxes();
            Ui(() => Form.Close());
            if (analyzer != null)
            {
                analyzer.Kill();
                analyzer.WaitForExit();
            }
            File.Delete(Port);
        }
    }
}
