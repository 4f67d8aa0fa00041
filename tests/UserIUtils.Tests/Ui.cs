/*
 * A static constructor starts one background STA thread that drains a blocking queue of actions.
 * Run queues a test body, blocks the caller until it ends and rethrows any failure on the caller's
 * thread. Type and Press feed key messages to a control by calling Control's protected WndProc
 * directly.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace UserIUtils.Tests
{
    /// <summary>
    /// Runs GUI test bodies one after another on a single STA thread (the display is Xvfb's), and
    /// types into controls by handing them the window messages a keyboard would.
    /// </summary>
    internal static class Ui
    {
        private const int WmKeyDown = 0x0100, WmChar = 0x0102;
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
        /// <summary>
        /// WndProc is not public, so it is looked up once by reflection and invoked on every
        /// target.
        /// </summary>
        private static readonly MethodInfo WndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);

        static Ui()
        {
            // The loop lasts for the life of the process, and as a background thread it does not
            // keep the test host running.
            var thread = new Thread(() => { foreach (Action action in Work.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action body)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Work.Add(() =>
                {
                    try { body(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                // The wait always ends, even when the body throws, because done is set in the
                // finally block.
                done.Wait();
            }
            // Capture keeps the body's original stack trace when its exception is rethrown here.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static void Type(Control target, string text)
        {
            foreach (char symbol in text) Send(target, WmChar, symbol);
            // DoEvents processes any messages queued while handling the characters before control
            // returns to the caller.
            Application.DoEvents();
        }

        public static void Press(Control target, Keys key)
        {
            // The key code goes in wParam, the same place a WM_KEYDOWN carries it.
            Send(target, WmKeyDown, (int)key);
            Application.DoEvents();
        }

        private static void Send(Control target, int message, int wParam)
        {
            // Reading Handle creates the control's window handle if it has none yet, so the
            // message carries a real handle.
            WndProc.Invoke(target, new object[] { Message.Create(target.Handle, message, (IntPtr)wParam, IntPtr.Zero) });
        }
    }
}
