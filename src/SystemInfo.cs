/*
 * Polls the current date, time and clipboard text on behalf of registered listeners and tells each
 * one only about the changes it asked for. SetSpyInfoChangeType keeps a flag mask per listener
 * plus a union of the pollable flags, starting a 100 ms DispatcherTimer when that union becomes
 * non-empty and stopping it when it empties. Each tick runs CheckChange, which refreshes the
 * Current properties and hands any changed flags to NotifyChange. NotifyChange merges flags and
 * posts a single NotifyChangeSync, which clears the pending set and calls each listener with its
 * own mask intersected.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Forms;

namespace RenlaNor
{
    public static class SystemInfo
    {
        /// <summary>
        /// Flag masks per listener; setting None removes the listener instead of storing None.
        /// </summary>
        static Dictionary<ISpyInfoChange, InfoChangeType> s_SpyInfoChangeType = new Dictionary<ISpyInfoChange, InfoChangeType>();
        /// <summary>
        /// Union of all registered masks, limited to the four flags CheckChange polls; None means
        /// nothing is polled and no timer runs.
        /// </summary>
        static InfoChangeType s_SumInfoChangeType = InfoChangeType.None;
        /// <summary>
        /// Flags gathered since the last posted NotifyChangeSync; a non-None value means a call is
        /// already queued.
        /// </summary>
        static InfoChangeType SumNotifyChangeType = InfoChangeType.None;
        static DispatcherTimer checkTimer = null;

        public static string CurrentDate { get; private set; }
        public static string CurrentTime { get; private set; }
        public static string CurrentTimeSS { get; private set; }
        public static string CurrentClipboard { get; private set; }

        public static void SetSpyInfoChangeType(ISpyInfoChange target, InfoChangeType type)
        {
            if (type == InfoChangeType.None)
            {
                if (!s_SpyInfoChangeType.ContainsKey(target))
                    return;

                s_SpyInfoChangeType.Remove(target);
            }
            else
            {
                // Registering the same mask again changes nothing, so the union and the timer are
                // left alone.
                if (s_SpyInfoChangeType.ContainsKey(target) && s_SpyInfoChangeType[target] == type)
                    return;

                s_SpyInfoChangeType[target] = type;
            }

            // Rebuilt from scratch so flags of removed or changed listeners drop out.
            s_SumInfoChangeType = InfoChangeType.None;

            foreach (InfoChangeType tp in s_SpyInfoChangeType.Values)
                s_SumInfoChangeType |= tp;

            // Other flags in a mask don't keep the timer running; they reach listeners only
            // through direct NotifyChange calls.
            s_SumInfoChangeType &= InfoChangeType.Date | InfoChangeType.Time | InfoChangeType.TimeSS | InfoChangeType.Clipboard;

            if (s_SumInfoChangeType == InfoChangeType.None)
            {
                if (checkTimer == null)
                    return;

                checkTimer.Tick -= checkTimer_Tick;
                checkTimer.Stop();
                checkTimer = null;
            }
            else
            {
                // The timer is already running; a second one would double the polling.
                if (checkTimer != null)
                    return;
                checkTimer = new DispatcherTimer();
                checkTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                checkTimer.Tick += new EventHandler(checkTimer_Tick);
                checkTimer.Start();
            }
        }

        public static void RemoveSpyInfoChange(ISpyInfoChange target)
        {
            SetSpyInfoChangeType(target, InfoChangeType.None);
        }

        public static void CheckChange()
        {
            if (s_SumInfoChangeType == InfoChangeType.None)
                return;

            InfoChangeType sumType = InfoChangeType.None;

            if ((s_SumInfoChangeType & InfoChangeType.Date) != 0)
            {
                try
                {
                    // Escaped hyphens are literal; the property starts null, so the first poll
                    // with this flag always reports Date.
                    string str = DateTime.Now.ToString("yyyy\\-MM\\-dd");
                    if (str != CurrentDate)
                    {
                        CurrentDate = str;
                        sumType |= InfoChangeType.Date;
                    }
                }
                catch
                {
                }
            }

            if ((s_SumInfoChangeType & InfoChangeType.Time) != 0)
            {
                try
                {
                    // Minute precision: of the roughly 600 ticks in a minute, only the first one
                    // after the minute turns reports Time.
                    string str = DateTime.Now.ToString("HH:mm");
                    if (str != CurrentTime)
                    {
                        CurrentTime = str;
                        sumType |= InfoChangeType.Time;
                    }
                }
                catch
                {
                }
            }

            if ((s_SumInfoChangeType & InfoChangeType.TimeSS) != 0)
            {
                try
                {
                    string str = DateTime.Now.ToString("HH:mm:ss");
                    if (str != CurrentTimeSS)
                    {
                        CurrentTimeSS = str;
                        sumType |= InfoChangeType.TimeSS;
                    }
                }
                catch
                {
                }
            }

            if ((s_SumInfoChangeType & InfoChangeType.Clipboard) != 0)
            {
                // A failed read is swallowed, as in the other checks, and leaves the previous
                // value in place.
                try
                {
                    // Unicode text is tried first, then plain text as a fallback.
                    object data = System.Windows.Clipboard.GetData(System.Windows.DataFormats.UnicodeText);

                    if (data == null)
                        data = System.Windows.Clipboard.GetData(System.Windows.DataFormats.Text);

                    if (data != null)
                    {
                        string clipboardText = data.ToString().Trim();
                        // Empty text, and text starting with '<' that contains
                        // "kmlms:DesignerItem", are ignored and keep CurrentClipboard as it was.
                        if (!string.IsNullOrEmpty(clipboardText) && !(clipboardText[0] == '<' && clipboardText.IndexOf("kmlms:DesignerItem") >= 0))
                        {
                            if (CurrentClipboard != clipboardText)
                            {
                                CurrentClipboard = clipboardText;
                                sumType |= InfoChangeType.Clipboard;
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            if (sumType == InfoChangeType.None)
                return;

            NotifyChange(sumType);
        }

        public static void NotifyChange(InfoChangeType sumType)
        {
            if (sumType == InfoChangeType.None)
                return;

            if (SumNotifyChangeType == InfoChangeType.None)
            {
                SumNotifyChangeType = sumType;
                // BeginInvoke on the calling thread's dispatcher defers delivery, so flags
                // reported before it runs are ORed into the one pending call.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new MethodInvoker(() => NotifyChangeSync()));
            }
            else
                SumNotifyChangeType |= sumType;
        }

        public static void NotifyChangeSync()
        {
            InfoChangeType type = SumNotifyChangeType;

            // Cleared before delivery, so changes raised by listeners during delivery queue a new
            // call instead of being merged into this one.
            SumNotifyChangeType = InfoChangeType.None;

            NotifyChangeSync(type);
        }

        public static void NotifyChangeSync(InfoChangeType sumType)
        {
            if (sumType == InfoChangeType.None)
                return;

            foreach (KeyValuePair<ISpyInfoChange, InfoChangeType> pair in s_SpyInfoChangeType)
            {
                // Each listener gets only the intersection; e.g. pending Time and Clipboard with a
                // mask of Date and Time delivers Time alone.
                InfoChangeType type = sumType & pair.Value;

                if (type != InfoChangeType.None)
                    pair.Key.OnInfoChanged(type);
            }
        }

        private static void checkTimer_Tick(object sender, EventArgs e)
        {
            CheckChange();
        }
    }
}
