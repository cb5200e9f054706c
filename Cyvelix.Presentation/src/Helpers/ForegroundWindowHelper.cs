/*
 * Shows a waiting window while RunAction runs on a background thread, with a status message that
 * animates until the thread ends. Show starts the thread and a 250 ms DispatcherTimer, then blocks
 * in ShowDialog on AttachedScreen. Each tick adds up to three dots to the latest text from
 * UpdateText and hides the window once the thread is no longer alive; that ends ShowDialog, and
 * OnProcessFinished is raised. AttachedScreen must be set before Show. Without RunAction the
 * window is only shown topmost, without blocking. The status text is written from other threads,
 * so it is guarded by locker.
 */
using Cyvelix.Core.Diagnostic;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Cyvelix.Presentation.Helpers
{
    public delegate void DelegateOnBackgroundProcessFinishedHandler();
    public class ForegroundWindowHelper
    {
        static Thread _runningThread = null;
        static DispatcherTimer progression = null;
        static int progressionIndex = 0;
        static readonly object locker = new object();
        static ProgressionInfo _info = new ProgressionInfo();
        public static Window AttachedScreen { get; set; }
        public static Action RunAction { get; set; }
        public static event DelegateOnBackgroundProcessFinishedHandler OnProcessFinished;

        private static void UpdateHandler(object sender, EventArgs e)
        {
            ProgressionInfo info = null;
            lock (locker)
            {
                info = _info;
            }
            // The index cycles through 0 to 15 and is divided by 4, so each dot count lasts four
            // ticks, one second: index 9 gives two dots.
            progressionIndex = (progressionIndex + 1) % 16;
            UpdateTextProgression(  info.MsgStatus + " " + string.Concat(Enumerable.Repeat(". ", progressionIndex / 4)));
            // The direct call from Show passes a string as sender, so it only refreshes the text
            // and cannot stop the timer.
            if (sender == progression && _runningThread != null && !_runningThread.IsAlive)
            {
                progression.Stop();
                AttachedScreen.Hide();
            }
        }
        public static void Show()
        {
            if (progression == null)
            {
                progression = new DispatcherTimer(DispatcherPriority.Send);
                progression.Interval = TimeSpan.FromMilliseconds(250);
                progression.Tick += UpdateHandler;
            }
            else
                progression.Stop();
            if (AttachedScreen != null)
            {
                if (RunAction != null)
                {
                    _runningThread = new Thread(() =>
                    {
                        try
                        {
                            RunAction();
                        }
                        catch (Exception e)
                        {
                            // The exception is logged and the thread still ends, so the next tick
                            // closes the window.
                            CyvelixLog.Error("Une action d'arrière plan a échoué", e);
                        }
                    });
                    _runningThread.IsBackground = true;
                    _runningThread.Start();
                    progression.Start();
                    // Sets the text at once instead of waiting 250 ms for the first tick.
                    UpdateHandler("ForegroundHelper", null);
                    AttachedScreen.ShowDialog();
                    if (OnProcessFinished != null)
                        OnProcessFinished();
                }
                else
                {
                    AttachedScreen.Topmost = true;
                    AttachedScreen.Show();
                }
            }
        }
        public static void UpdateText(string progressionText)
        {
            lock (locker)
            {
                _info.MsgStatus = progressionText;
            }
        }
        private static void UpdateTextProgression(string txt)
        {
            if (AttachedScreen.DataContext is IWaitingScreenViewModel)
                (AttachedScreen.DataContext as IWaitingScreenViewModel).ProgressionText = txt;
        }
    }
}
