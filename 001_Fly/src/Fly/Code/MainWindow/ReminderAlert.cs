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
        public static Dictionary<int, Remind> AllReminder = new Dictionary<int, Remind>();
        static object datetime = null;
        Remind remind = null;

        public class Remind
        {
            public int ID = 0;
            public int AgainAfter = 0;
            public bool Done = false;
            public bool Recuring = false;
            public string xMemo = null;
            public DateTime LastShow;
            public DateTime zTime;
        }

        public ReminderWindow()
        {
            InitializeComponent();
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
            this.TimeList.SelectedIndex = 1;

        }

        public void Show(Remind item)
        {
            remind = item;
            remind.Done = true;
            Message.Text = string.Format(remind.xMemo).Replace("\\n", "\n");
            this.Show();
        }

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

        private void Button_Click_1(object sender, RoutedEventArgs e1)
        {
            remind.Done = false;
            remind.AgainAfter = ((KeyValuePair<int, string>)this.TimeList.SelectedItem).Key.ToInt();
            remind.LastShow = DateTime.Now;
            this.Close();
        }
    }
}
