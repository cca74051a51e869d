/*
 * Creates a one-time reminder from a message and a date/time the user types in. The click handler
 * checks that each field is filled, that the date and time parse together, and that the result
 * lies in the future; at each failure it shows a message and focuses the field. On a successful
 * insert, the reminder is also registered with ReminderWindow under its new database ID, and the
 * window closes.
 */
using Privemex.Framework;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Fly
{
    /// <summary>
    /// Interaction logic for ReminderAdd.xaml
    /// </summary>
    public partial class NewReminder : IdeaMdiChild
    {
        public NewReminder()
        {
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Each empty field stops the save with an info message and moves focus to that field,
            // checked in the order message, date, time.
            if (Message.Text.Length == 0)
            {
                new IdeaMessage().MessageBox("يرجي ادخال الموضوع", IdeaMessage.DialogIcons.info);
                Message.Focus();
                return;
            }
            if (Date._Text.Length == 0)
            {
                new IdeaMessage().MessageBox("يرجي ادخال تاريخ", IdeaMessage.DialogIcons.info);
                Date.Focus();
                return;
            }
            if (Time._Text.Length == 0)
            {
                new IdeaMessage().MessageBox("يرجي ادخال وقت", IdeaMessage.DialogIcons.info);
                Time.Focus();
                return;
            }
            DateTime t;
            // Date and time are joined with a space and parsed together, e.g. a time of "09:30"
            // becomes the clock part of t.
            if (!DateTime.TryParse(Date._Text + " " + Time._Text, out t))
            {
                new IdeaMessage().MessageBox("التاريخ المدخل غير صحيح", IdeaMessage.DialogIcons.info);
                Date.Focus();
                return;
            }
            // A moment equal to the present counts as past, so the reminder must lie strictly in
            // the future.
            if (DateTime.Now >= t)
            {
                new IdeaMessage().MessageBox("الوقت المدخل اصغر من الوقت الحالي ", IdeaMessage.DialogIcons.info);
                Date.Focus();
                return;
            }

            // The message is copied into a local first, because the Results handler that reads it
            // may run off the UI thread.
            string message = Message.Text;
            IdeaBulkSql bulk = new IdeaBulkSql(true);
            if(bulk.OpenConnection())
            {
                // A new reminder is stored with Done 0 and Recuring 1.
                bulk.Exec(String.Format("INSERT INTO dbo.Reminder ( Done, Recuring, xMemo, zTime) values (0,1,{0},{1})", IdeaAdo.FormatString(Message.Text), IdeaAdo.FormatFullDate(t)));
                bulk.Results+=(s,e1)=>
                {
                    if (e1.Result.IsSuccessful)
                    {
                        // The in-memory reminder list gets the same ID, text and time as the
                        // inserted row, so it matches the table without a reload.
                        ReminderWindow.AddReminder(new ReminderWindow.Remind { ID = (int)e1.Result.Execs[0].LastInsertedID, Recuring = true, xMemo = message, zTime = t });
                        Dispatcher.BeginInvoke(new Action(() =>
                            {
                                Close();
                            }));

                    }
                };
                bulk.Execute();
            }
           
        }


    }
}
