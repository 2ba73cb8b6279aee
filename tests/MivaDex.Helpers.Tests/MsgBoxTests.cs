/*
 * Tests the MsgBox form that Factory.I's provider shows, by answering it from a WinForms timer on
 * the same message loop while the test thread is blocked in Show. They check which buttons are
 * shown for each MessageBoxButtons value, where they sit and what each returns; that a box given a
 * point opens there; and that letter keys pick answers. The key test first gives the box X input
 * focus through libX11, since SendKeys types into the focused window.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using MivaDex.Helpers.MsgBox;
using Xunit;
using MsgBoxForm = MivaDex.Helpers.MsgBox.MsgBox;

namespace MivaDex.Helpers.Tests
{
    public class MsgBoxTests
    {
        // Shows a box the way 004 and 007 do (owner may be null) and lets `answer` act on it once
        // it is on screen. A box still open 5 s later is closed, so a lost answer fails the test
        // instead of hanging it.
        private static DialogResult ShowAndAnswer(MessageBoxButtons buttons, Action<MsgBoxForm> answer, System.Drawing.Point? location = null)
        {
            // Ticks come every 50 ms, but ticks is counted only while a box is visible, so the
            // close after 100 counted ticks takes about 5 s of shown time.
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                int ticks = 0;
                Exception failure = null;
                timer.Tick += (s, e) =>
                {
                    // The first visible MsgBox form is the one being answered.
                    MsgBoxForm box = Application.OpenForms.OfType<MsgBoxForm>().FirstOrDefault(f => f.Visible);
                    if (box == null)
                        return;
                    try
                    {
                        // ticks++ == 0 holds only on the first tick that finds a box, so answer
                        // runs exactly once.
                        if (ticks++ == 0)
                            answer(box);
                        else if (ticks > 100)
                            box.Close();
                    }
                    catch (Exception ex)
                    {
                        // An exception thrown inside Tick would surface on the message loop, so it
                        // is kept, the box is closed to end Show, and the exception is rethrown on
                        // the test thread.
                        failure = ex;
                        box.Close();
                    }
                };
                timer.Start();
                IMsgBoxProvider provider = Factory.I.New_MsgBoxProvider();
                // Show returns only once the box is closed, by answer or by the timeout close.
                DialogResult result = location == null ? provider.Show(null, "text", "caption", buttons, MessageBoxIcon.Question)
                    : provider.Show(location.Value, "text", "caption", buttons, MessageBoxIcon.Question);
                if (failure != null)
                    throw failure;
                return result;
            }
        }

        private static Button[] VisibleButtons(MsgBoxForm box)
        {
            // The three buttons are taken left to right by name, and hidden ones are dropped, so
            // index 0 is the leftmost shown button.
            return new[] { "button_Left", "button_Middle", "button_Right" }
                .Select(name => (Button)box.Controls[name]).Where(b => b.Visible).ToArray();
        }

        [Theory]
        [InlineData(MessageBoxButtons.OK, "OK")]
        [InlineData(MessageBoxButtons.OKCancel, "OK,Cancel")]
        [InlineData(MessageBoxButtons.YesNo, "Yes,No")]
        [InlineData(MessageBoxButtons.RetryCancel, "Retry,Cancel")]
        [InlineData(MessageBoxButtons.AbortRetryIgnore, "Abort,Retry,Ignore")]
        [InlineData(MessageBoxButtons.YesNoCancel, "Yes,No,Cancel")]
        public void ButtonsFillFromTheRightAndEachGivesTheResultItNames(MessageBoxButtons buttons, string expected)
        {
            // A new box is shown for each button: with YesNoCancel the box opens three times and
            // clicks index 0, 1 and then 2.
            string[] names = expected.Split(',');
            for (int i = 0; i < names.Length; i++)
            {
                string[] texts = null;
                string rightmost = null;
                DialogResult result = ShowAndAnswer(buttons, box =>
                {
                    Button[] shown = VisibleButtons(box);
                    texts = shown.Select(b => b.Text).ToArray();
                    rightmost = shown.Last().Name;
                    shown[i].PerformClick();
                });

                Assert.Equal(names, texts);
                // Buttons fill from the right, so a lone OK sits in button_Right and the last
                // shown button is always that one.
                Assert.Equal("button_Right", rightmost);
                // Enum.Parse maps the button text to the DialogResult of the same name, so the
                // button labelled "Retry" must return DialogResult.Retry.
                Assert.Equal((DialogResult)Enum.Parse(typeof(DialogResult), names[i]), result);
            }
        }

        [Fact]
        public void BoxAtALocationStandsThereAndWaitsForTheAnswer()
        {
            // If answer never runs, shownAt stays (0,0) and the location assert fails.
            System.Drawing.Point shownAt = System.Drawing.Point.Empty;
            DialogResult result = ShowAndAnswer(MessageBoxButtons.YesNo, box =>
            {
                shownAt = box.Location;
                // In a YesNo box, index 1 is No.
                VisibleButtons(box)[1].PerformClick();
            }, new System.Drawing.Point(40, 60));

            Assert.Equal(DialogResult.No, result);
            Assert.Equal(new System.Drawing.Point(40, 60), shownAt);
        }

        // Without a window manager nothing gives the box the X input focus, and SendKeys types
        // into the focused window, so the test hands it the focus first.
        [DllImport("libX11")] private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11")] private static extern int XSetInputFocus(IntPtr display, IntPtr window, int revertTo, IntPtr time);
        [DllImport("libX11")] private static extern int XCloseDisplay(IntPtr display);

        [Theory]
        [InlineData(MessageBoxButtons.YesNo, "n", DialogResult.No)]
        [InlineData(MessageBoxButtons.YesNoCancel, "y", DialogResult.Yes)]
        [InlineData(MessageBoxButtons.RetryCancel, "r", DialogResult.Retry)]
        [InlineData(MessageBoxButtons.AbortRetryIgnore, "i", DialogResult.Ignore)]
        public void LetterKeysAnswerByLayout(MessageBoxButtons buttons, string keys, DialogResult expected)
        {
            DialogResult result = ShowAndAnswer(buttons, box =>
            {
                IntPtr display = XOpenDisplay(IntPtr.Zero);
                // box.Handle is passed as the X window. In Xlib, revert-to 2 is RevertToParent and
                // a time of 0 is CurrentTime.
                XSetInputFocus(display, box.Handle, 2, IntPtr.Zero);
                XCloseDisplay(display);
                // Pumps events every 20 ms for up to 2 s until WinForms reports the box as the
                // active form.
                for (int wait = 0; wait < 100 && Form.ActiveForm != box; wait++)
                {
                    Thread.Sleep(20);
                    Application.DoEvents();
                }
                Assert.Same(box, Form.ActiveForm);
                // The letter picks the button by its name, so 'i' answers Ignore in an
                // Abort/Retry/Ignore box.
                SendKeys.SendWait(keys);
            });
            Assert.Equal(expected, result);
        }
    }
}
