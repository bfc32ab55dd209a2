/*
 * Exercises FormThread's private event handlers directly through reflection, with App as an
 * IFormThread that records which hint was read and whether Stop ran. The handlers open modal
 * questions and do not return until those are answered, so Answer arms a timer before each call.
 * One test instead runs the form in its own message loop and calls ShowProgress and
 * ThreadStatusChange from a worker thread with cross-thread checks on.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace GetResource.Tests
{
    /// <summary>
    /// The window's stop picture and its closing, through FormThread's own handlers;
    /// the question that they ask is answered by a timer. They need a display (xvfb-run).
    /// </summary>
    public class FormTests
    {
        /// <summary>
        /// Asked records which hint property was last read, so a test can tell which question the
        /// window put. Stopped records whether Stop ran.
        /// </summary>
        class App : IFormThread
        {
            /// <summary>
            /// Two distinct bitmaps, so Assert.Same can tell which of them the picture box holds.
            /// </summary>
            public readonly Image Stop1 = new Bitmap(37, 15), Stop2 = new Bitmap(37, 15);
            public bool Working = true, Stopped;
            public string Asked;

            public string Caption { get { return "caption"; } }
            public Image StopPicture1 { get { return Stop1; } }
            public Image StopPicture2 { get { return Stop2; } }
            public Image BackImage { get { return new Bitmap(392, 180); } }
            public bool IsWorking { get { return Working; } }
            public bool Stop() { Stopped = true; return true; }
            /// <summary>
            /// Reading a hint is the side effect the tests check, since the window reads it to
            /// build its question.
            /// </summary>
            public string StopClickedHint { get { Asked = "stop"; return "stop?"; } }
            public string CloseWindowHint { get { Asked = "close"; return "close?"; } }
        }

        /// <summary>
        /// Invokes a private instance handler by name with a null sender. If the name does not
        /// match, GetMethod returns null and the call throws.
        /// </summary>
        static object Call(FormThread Form, string Handler, EventArgs Args)
        {
            return typeof(FormThread).GetMethod(Handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { null, Args });
        }

        /// <summary>Answers the next question the window asks.</summary>
        static void Answer(DialogResult Result)
        {
            // A Forms timer ticks on the UI thread, which the modal question keeps pumping, so the
            // tick can reach the question while the handler call is still blocked in it.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // Any open form other than the FormThread is taken as the question. The timer is
                // stopped before answering so a later tick cannot answer the next question.
                foreach (Form form in Application.OpenForms)
                    if (!(form is FormThread))
                    {
                        timer.Stop();
                        form.DialogResult = Result;
                        return;
                    }
            };
            timer.Start();
        }

        [Fact]
        public void StopPicture_FollowsTheMouse_AndAClickStopsOnlyOnYes()
        {
            App app = new App();
            FormThread form = new FormThread(app);
            // picStop is private, so it is read by reflection to check which image it shows.
            PictureBox stop = (PictureBox)typeof(FormThread).GetField("picStop", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

            Call(form, "picStop_MouseEnter", EventArgs.Empty);
            Assert.Same(app.Stop2, stop.Image);
            Call(form, "picStop_MouseLeave", EventArgs.Empty);
            Assert.Same(app.Stop1, stop.Image);

            // Answer must be armed before the click, because the click handler waits for the
            // answer before it returns.
            Answer(DialogResult.No);
            Call(form, "picStop_Click", EventArgs.Empty);
            Assert.Equal("stop", app.Asked);
            Assert.False(app.Stopped);

            Answer(DialogResult.Yes);
            Call(form, "picStop_Click", EventArgs.Empty);
            Assert.True(app.Stopped);
        }

        [Fact]
        public void TheThreadsProgressAndEnd_ReachTheWindowOnItsOwnThread()
        {
            FormThread form = new FormThread(new App { Working = false });
            Exception error = null;
            // The worker starts on Shown, once the handle exists and the loop is running. On an
            // exception it disposes the form through BeginInvoke, so Application.Run still returns
            // and the error can be asserted.
            form.Shown += (s, e) => new System.Threading.Thread(() =>
            {
                try { form.ShowProgress("x"); form.ThreadStatusChange(2); }
                catch (Exception x) { error = x; form.BeginInvoke(new MethodInvoker(form.Dispose)); }
            }).Start();

            // This setting is static. With it on, a control touched from the worker throws, and
            // the exception is caught into error. It is reset in finally so other tests are
            // unaffected.
            Control.CheckForIllegalCrossThreadCalls = true;
            try { Application.Run(form); }
            finally { Control.CheckForIllegalCrossThreadCalls = false; }
            Assert.Null(error);
        }

        [Fact]
        public void ClosingWhileWorking_StopsOnYes_AndStaysOpenOnNo()
        {
            App app = new App();
            FormThread form = new FormThread(app);
            CancelEventArgs no = new CancelEventArgs(), yes = new CancelEventArgs();

            Answer(DialogResult.No);
            // Working is true, so closing is expected to ask the close question. No cancels the
            // close and leaves Stop uncalled.
            Call(form, "FormThread_Closing", no);
            Assert.Equal("close", app.Asked);
            Assert.True(no.Cancel);
            Assert.False(app.Stopped);

            Answer(DialogResult.Yes);
            Call(form, "FormThread_Closing", yes);
            Assert.False(yes.Cancel);
            Assert.True(app.Stopped);
        }
    }
}
