/*
 * Checks two clsValidation key helpers and the InvokeIfRequired extension on a form. Navigation
 * keys are told from character keys, and keys, including shifted digits and number-pad digits, are
 * turned into text. The invoke test has a worker thread call into a form owned by the test thread.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

using VelriZa.Helpers;
using VelriZa.Validation;
using Xunit;

namespace VelriZa.Tests
{
    /// <summary>
    /// The Windows Forms parts (Q1, Q3, A3), run under Mono on Linux with a virtual display.
    /// </summary>
    public class WindowsFormsTests
    {
        [Fact]
        public void IsNavigation_MovementKeyYes_CharacterKeyNo()
        {
            Assert.True(clsValidation.IsNavigation(new KeyEventArgs(Keys.Left)));
            Assert.False(clsValidation.IsNavigation(new KeyEventArgs(Keys.A)));
        }

        [Fact]
        public void KeyToString_DigitShiftedDigitNumPad()
        {
            Assert.Equal("5", clsValidation.KeyToString(new KeyEventArgs(Keys.D5)));
            // With Shift held, the digit key maps to "%".
            Assert.Equal("%", clsValidation.KeyToString(new KeyEventArgs(Keys.D5 | Keys.Shift)));
            // The number-pad 5 gives the same text as the top-row 5.
            Assert.Equal("5", clsValidation.KeyToString(new KeyEventArgs(Keys.NumPad5)));
        }

        /// <summary>
        /// This thread owns the form's handle and pumps its messages while a worker calls in.
        /// </summary>
        [Fact]
        public void InvokeIfRequired_WorkerRunsOnOwner_OwnerRunsDirectly()
        {
            using (Form frmOwner = new Form())
            {
                int intOwnerId = Thread.CurrentThread.ManagedThreadId;
                int intRanOnId = 0;
                bool blnRanBeforeReturn = false;
                // Reading Handle creates the window on this thread, making this thread its owner,
                // which InvokeIfRequired compares against.
                Assert.NotEqual(IntPtr.Zero, frmOwner.Handle);

                Thread thrWorker = new Thread(() =>
                {
                    frmOwner.InvokeIfRequired(() => intRanOnId = Thread.CurrentThread.ManagedThreadId);
                    // This is set only after InvokeIfRequired returns, so true shows the call
                    // waited for the delegate to finish.
                    blnRanBeforeReturn = intRanOnId != 0;
                });
                thrWorker.Start();
                Stopwatch swWait = Stopwatch.StartNew();
                // The marshalled call runs only while this thread processes messages, so a plain
                // Join would never end. DoEvents pumps them between 10 ms waits, and the loop
                // gives up after 10 s.
                while (!thrWorker.Join(10) && swWait.ElapsedMilliseconds < 10000)
                {
                    Application.DoEvents();
                }

                Assert.False(thrWorker.IsAlive);
                Assert.Equal(intOwnerId, intRanOnId);
                Assert.True(blnRanBeforeReturn);

                intRanOnId = 0;
                // On the owning thread the delegate runs directly.
                frmOwner.InvokeIfRequired(() => intRanOnId = Thread.CurrentThread.ManagedThreadId);
                Assert.Equal(intOwnerId, intRanOnId);
            }
        }
    }
}
