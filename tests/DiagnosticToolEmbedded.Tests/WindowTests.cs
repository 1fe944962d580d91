/*
 * Runs the real window on its own STA thread: WithWindow shows it and calls the test body on that
 * thread. A 50 ms timer answers each message box once, by its text, through the answer function,
 * and records the text in messages. Private fields and click handlers are reached by reflection
 * using their names in DiagGui. An exception on the window thread is stored and surfaces through
 * Assert.Null after the join, since it would not reach xUnit otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DiagnosticGui;
using Xunit;

namespace DiagnosticToolEmbedded.Tests
{
    /// <summary>
    /// Drives the window as a user would, on a thread of its own under a display: buttons are
    /// clicked through their handlers, and each message box is answered from its text.
    /// </summary>
    public class WindowTests
    {
        /// <summary>
        /// Written by the timer on the window thread; tests read it there or after the thread has
        /// ended.
        /// </summary>
        private readonly List<string> messages = new List<string>();

        private static object Field(DiagGui window, string name)
        {
            return typeof(DiagGui).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
        }

        private static void Click(DiagGui window, string handler)
        {
            // Handlers are invoked directly with a null sender and empty event args, skipping the
            // button's own click path.
            typeof(DiagGui).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { null, EventArgs.Empty });
        }

        private void WithWindow(Func<string, DialogResult> answer, Action<DiagGui> test)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    using (var window = new DiagGui())
                    using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
                    {
                        var answered = new HashSet<Form>();
                        timer.Tick += (sender, e) =>
                        {
                            // A copy of OpenForms is walked because answering a box closes it and
                            // changes the live collection.
                            foreach (Form box in new ArrayList(Application.OpenForms))
                            {
                                var text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                                // Forms without a msgbox_text field, such as the main window, are
                                // skipped; the HashSet answers each box once while the timer keeps
                                // firing as it closes.
                                if (text != null && answered.Add(box))
                                {
                                    messages.Add((string)text.GetValue(box));
                                    // Setting DialogResult on a modal form closes it and makes
                                    // ShowDialog return that value.
                                    box.DialogResult = answer(messages.Last());
                                }
                            }
                        };
                        timer.Start();
                        window.Show();
                        // The test body runs on the window thread, so a modal box it raises blocks
                        // it while the timer, pumped by the box's message loop, answers it.
                        test(window);
                    }
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            // WinForms controls need an STA thread; the three-minute join bounds a run whose boxes
            // go unanswered.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromMinutes(3)), "the window did not finish");
            Assert.Null(failure);
        }

        [Fact]
        public void FailedServiceRepairContinuesOnceAndEndsWithErrors()
        {
            var port = AgentFolder.FreePort();
            using (var server = new HttpListener())
            using (var agent = new AgentFolder(AgentFolder.Settings.Replace("8085", port.ToString())))
            {
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                // Answers every request with 200 until disposing the listener makes GetContext
                // throw, which ends the loop and is swallowed.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            server.GetContext().Response.Close();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }) { IsBackground = true }.Start();
                // Copies /bin/sleep into the agent folder under a Notification.Windows name and
                // runs it for 60 seconds; the finally block kills it whatever the window did.
                var tray = Path.Combine(agent.Path, "WindowTest.Notification.Windows.exe");
                File.Copy("/bin/sleep", tray);
                var running = Process.Start(tray, "60");
                var asked = 0;
                var items = new List<string>();
                try
                {
                    // Yes once to the service repair, which fails under Mono, then OK to go on.
                    WithWindow(text => text.StartsWith("Do you want") && asked++ == 0 ? DialogResult.Yes :
                        text.StartsWith("Do you want") ? DialogResult.No : DialogResult.OK, window =>
                    {
                        Click(window, "StartDiagnosticButton_Click");
                        items.AddRange(((ListView)Field(window, "DiagResultTestContainer")).Items.Cast<ListViewItem>().Select(item => item.Text));
                    });
                }
                finally
                {
                    running.Kill();
                }
                // Exactly one repair question gets Yes and later ones No; a single finished
                // message ending with errors shows the run went on after the failed repair and
                // ended once.
                Assert.Equal(1, asked);
                Assert.Single(messages, m => m.StartsWith("The Diagnostic process finished"));
                Assert.Equal("The Diagnostic process finished with errors.", messages.Last());
                // The server check still passes, so the run reached its end with the listener
                // answering.
                Assert.Single(items, i => i.StartsWith("Check the connection to the remote server : OK"));
            }
        }

        [Fact]
        public void RestartRunningThroughADiagnosticKeepsItsButtonAndReportsItsOwnFailure()
        {
            using (new AgentFolder(AgentFolder.Settings.Replace("8085", AgentFolder.FreePort().ToString())))
            using (var release = new ManualResetEvent(false))
            {
                var enabledAfterRun = true;
                WithWindow(text => text.StartsWith("Do you want") ? DialogResult.No : DialogResult.OK, window =>
                {
                    // DoWork handlers run in subscription order on the worker thread, so the one
                    // added here runs after the window's own handler and keeps IsBusy true until
                    // release is set.
                    var worker = (BackgroundWorker)Field(window, "backgroundWorker");
                    // The restart fails at once here; this keeps the worker busy as a slow one would.
                    worker.DoWork += (sender, e) => release.WaitOne();
                    Click(window, "RestartServiceButton_Click");
                    // Clicking Start while the worker is busy must leave the restart button
                    // disabled, which is read right after.
                    Click(window, "StartDiagnosticButton_Click");
                    enabledAfterRun = ((Button)Field(window, "RestartServiceButton")).Enabled;
                    // The message count before release lets the loop below wait for the one box
                    // raised when the worker completes.
                    var shown = messages.Count;
                    release.Set();
                    var deadline = DateTime.Now.AddSeconds(10);
                    // DoEvents pumps the window thread so RunWorkerCompleted can run and show its
                    // box; the loop gives up after ten seconds.
                    while (messages.Count == shown && DateTime.Now < deadline)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                });
                Assert.False(enabledAfterRun);
                // The last box must be the restart's own failure, not a diagnostic result, and its
                // text carries the NotImplementedException default message.
                Assert.Equal("Failed to restart the agent service : " + Environment.NewLine + "The method or operation is not implemented.", messages.Last());
            }
        }
    }
}
