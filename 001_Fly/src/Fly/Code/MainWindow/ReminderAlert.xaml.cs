/*
 * Keeps pending reminders in a shared static table and opens a window for each one whose time has
 * come. StartReminders creates a thirty-second DispatcherTimer once, loads every Reminder row with
 * Done=0 through AddReminder, and on each tick shows a new ReminderWindow for each item
 * DueReminders returns. Showing a reminder sets its Done flag in memory, so later ticks skip it.
 * The snooze button clears Done and sets AgainAfter and LastShow so IsDue counts from the snooze,
 * while the other button writes done=1 and closes once the update succeeds.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using Privemex.Framework;

namespace Fly
{
    /// <summary>
    /// Interaction logic for ReminderAlert.xaml
    /// </summary>
    public partial class ReminderWindow : IdeaWindow
    {
        /// <summary>
        /// Keyed by reminder ID, so adding the same reminder twice keeps the first object; nothing
        /// in this class removes entries, and the Done flag is what stops a finished one from
        /// showing again.
        /// </summary>
        public static Dictionary<int, Remind> AllReminder = new Dictionary<int, Remind>();
        static object datetime = null;
        /// <summary>
        /// The reminder on screen, set by Show(Remind) and read by both buttons, so the buttons
        /// expect Show to have been called first.
        /// </summary>
        Remind remind = null;

        public class Remind
        {
            public int ID = 0;
            /// <summary>
            /// Minutes after LastShow before the reminder is due again; while it is zero, the
            /// reminder waits for zTime instead.
            /// </summary>
            public int AgainAfter = 0;
            /// <summary>
            /// True while the reminder is on screen or finished, which keeps IsDue false.
            /// </summary>
            public bool Done = false;
            public bool Recuring = false;
            public string xMemo = null;
            public DateTime LastShow;
            public DateTime zTime;

            /// <summary>True when the reminder is to show at now: at its time, or AgainAfter minutes after it was last put off.</summary>
            public bool IsDue(DateTime now)
            {
                if (Done) return false;
                // Once snoozed, zTime no longer counts: with LastShow at 10:00 and AgainAfter 15,
                // it is due from 10:15 on.
                if (AgainAfter > 0) return LastShow.AddMinutes(AgainAfter) <= now;
                return zTime <= now;
            }
        }

        static DispatcherTimer reminderTimer;

        /// <summary>
        /// Loads the reminders not done yet into AllReminder and, every half minute, shows each one that is due.
        /// Runs once for the whole session; NewReminder adds the reminders saved later.
        /// </summary>
        public static void StartReminders()
        {
            // A second call returns at once, so the table is loaded and the timer started only
            // once per process.
            if (reminderTimer != null) return;
            reminderTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
            reminderTimer.Tick += (s, e) =>
            {
                foreach (Remind item in DueReminders(DateTime.Now))
                {
                    // Each due item gets its own window; Show sets Done before the next tick 30
                    // seconds later, so the item is not opened twice.
                    new ReminderWindow().Show(item);
                }
            };

            IdeaBulkSql bulk = new IdeaBulkSql(false, true);
            if (bulk.OpenConnection(true))
            {
                // Only these four columns are read, so loaded reminders start with AgainAfter 0
                // and are timed by zTime alone.
                bulk.Get("Select ID, Recuring, xMemo, zTime From Reminder Where Done=0");
                bulk.Results += (s1, e1) =>
                {
                    // A failed query leaves the table empty, but the timer below still starts.
                    if (!e1.Result.IsSuccessful) return;
                    foreach (System.Data.DataRow row in e1.Result.Gets[0].Table.Rows)
                    {
                        AddReminder(new Remind
                        {
                            ID = row["ID"].ToInt(),
                            Recuring = row["Recuring"].ToBool(),
                            xMemo = row["xMemo"].ToString(),
                            zTime = DateTime.Parse(row["zTime"].ToString())
                        });
                    }
                };
                bulk.Execute();
            }
            // The timer starts even when the connection does not open.
            reminderTimer.Start();
        }

        /// <summary>Adds a reminder to those waiting for their time, unless it is there already.</summary>
        public static void AddReminder(Remind item)
        {
            lock (AllReminder)
            {
                // A duplicate ID is ignored, so the existing object and its Done, AgainAfter and
                // LastShow values stay as they are.
                if (!AllReminder.ContainsKey(item.ID)) AllReminder.Add(item.ID, item);
            }
        }

        /// <summary>The reminders due at now.</summary>
        public static List<Remind> DueReminders(DateTime now)
        {
            List<Remind> due = new List<Remind>();
            lock (AllReminder)
            {
                // Due items are copied to a new list under the lock, so the caller can open
                // windows without holding it.
                foreach (Remind item in AllReminder.Values)
                {
                    if (item.IsDue(now)) due.Add(item);
                }
            }
            return due;
        }

        public ReminderWindow()
        {
            InitializeComponent();
            // Each entry pairs a snooze length in minutes with its label; the key is what the
            // snooze button stores in AgainAfter, e.g. 1440 = 24 × 60.
            ObservableCollection<KeyValuePair<int,string>> afterTimes = new ObservableCollection<KeyValuePair<int, string>>();
            afterTimes.Add(new KeyValuePair<int, string>(5,"5 Minutes"));
            afterTimes.Add(new KeyValuePair<int, string>(15, "15 Minutes"));
            afterTimes.Add(new KeyValuePair<int, string>(30, "30 Minutes"));
            afterTimes.Add(new KeyValuePair<int, string>(60, "60 Minutes"));
            afterTimes.Add(new KeyValuePair<int, string>(180, "3 Hours"));
            afterTimes.Add(new KeyValuePair<int, string>(360, "6 Hours"));
            afterTimes.Add(new KeyValuePair<int, string>(540, "9 Hours"));
            afterTimes.Add(new KeyValuePair<int, string>(720, "12 Hours"));
            afterTimes.Add(new KeyValuePair<int, string>(1080, "18 Hours"));
            afterTimes.Add(new KeyValuePair<int, string>(1440, "24 Hours"));
            afterTimes.Add(new KeyValuePair<int, string>(4320, "3 Days"));
            afterTimes.Add(new KeyValuePair<int, string>(7200, "5 Days"));
            afterTimes.Add(new KeyValuePair<int, string>(10080, "7 Days"));
            afterTimes.Add(new KeyValuePair<int, string>(14400, "10 Days"));
            afterTimes.Add(new KeyValuePair<int, string>(21600, "15 Days"));
            afterTimes.Add(new KeyValuePair<int, string>(28800, "20 Days"));
            afterTimes.Add(new KeyValuePair<int, string>(43200, "30 Days"));
            this.TimeList.ItemsSource = afterTimes;
            // Index 1 preselects 15 minutes.
            this.TimeList.SelectedIndex = 1;

        }

        public void Show(Remind item)
        {
            remind = item;
            // Set as soon as it is shown, so the timer does not open another window for the same
            // reminder while this one is up.
            remind.Done = true;
            // A stored backslash-n pair becomes a real line break; a null memo shows as empty
            // text.
            Message.Text = (remind.xMemo ?? "").Replace("\\n", "\n");
            this.Show();
        }

        /// <summary>
        /// Writes done=1 for this reminder's ID and closes the window through its dispatcher only
        /// when the update succeeds; on failure the window stays open and Done stays true in
        /// memory.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e1)
        {
            IdeaBulkSql bulk = new IdeaBulkSql(true);
            if (bulk.OpenConnection(true))
            {
                bulk.Exec("update Reminder set done = 1 where id =" + remind.ID, "");
                bulk.Results += delegate(object s, Privemex.Framework.ResultsEventArgs e)
                {
                    if (e.Result.IsSuccessful)
                        this.Dispatcher.BeginInvoke((Action)delegate()
                        {
                            this.Close();
                        });
                }; bulk.Execute();
            }
        }

        /// <summary>
        /// Re-arms the reminder: choosing 15 minutes at 10:00 makes IsDue true from 10:15, and the
        /// first tick after that shows it again.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e1)
        {
            remind.Done = false;
            remind.AgainAfter = ((KeyValuePair<int, string>)this.TimeList.SelectedItem).Key;
            remind.LastShow = DateTime.Now;
            // The database row keeps Done=0 here, so a snoozed reminder is loaded again in a later
            // session.
            this.Close();
        }
    }
}
