/*
 * Shows a popup for each ringing phone line and mirrors its progress into a row of the
 * incoming-calls grid. Each popup lives in the static Notifications collection, which the window
 * binds to NotificationsControl. The Add methods close any popup already open for the same phone
 * and line, then append a new entry that carries the popup and the grid row it belongs to. The
 * Update methods look up the newest entry for a phone and line, then change both the popup and
 * that grid row. InitIncomigGrid has to run before any update, because the updates write into
 * IncomingGrid.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Fly
{
    /// <summary>
    /// Interaction logic for Notification.xaml
    /// </summary>
    public partial class Notification : Window
    {

        /// <summary>
        /// Static, so every Notification window shares this list; NoCallarData.Close takes entries
        /// out of it when a popup is dismissed.
        /// </summary>
        public static ObservableCollection<NWindow> Notifications = new ObservableCollection<NWindow>();
        /// <summary>
        /// The popup's state setter passes this value to NoCallarData.ShowState, which shows its
        /// translated name and picks the frame colour: orange for incoming, green for answered, red
        /// for missed, gray otherwise.
        /// </summary>
        public enum CallState
        {
            OutGoing, // لسة هيطلب
            InComing, // محاوله 
            Answerd, // رد
            MissedCall, // مكالمه فائته
            End // انهاء
        }

        Privemex.Framework.IdeaGrid IncomingGrid;

        public Notification()
        {
            InitializeComponent();
            NotificationsControl.DataContext = Notifications; // for binding
        }



        /// <summary>
        /// Raising Click on the old popup's CloseButton runs that popup's own close handler, which
        /// takes its entry off the list. The cast is dynamic because the entry may hold either
        /// popup type.
        /// </summary>
        public void AddNotification(string PhoneNum, int LineNum, DateTime StartTime, int row)
        {
            // Remove old Window first
            NWindow exNotifaction = Notifications.Where(p => p.PhoneNum == PhoneNum && p.LineNum == LineNum).FirstOrDefault();
            if (exNotifaction != null)
                ((dynamic)exNotifaction.Window).CloseButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));


            // Counter goes up before it is used, so the first popup gets Id 1.
            Counter++;


            // Add incoming call 
            NoCallarData window = new NoCallarData();
            window.state = CallState.InComing;
            window.Phone.Text = PhoneNum;
            window.StartCallAt = StartTime;


            // Add window
            Notifications.Add(
                new NWindow() { RowID = row, Id = Counter, LineNum = LineNum, PhoneNum = PhoneNum, Window = window }
            );
        }


        public void AddNotificationWithData(string PhoneNum, int LineNum, DateTime StartTime, string CustomerName, string CustomerAddress, string CustomerID, int row)
        {
            NWindow exNotifaction = Notifications.Where(p => p.PhoneNum == PhoneNum && p.LineNum == LineNum).FirstOrDefault();
            if (exNotifaction != null)
                ((dynamic)exNotifaction.Window).CloseButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));


            Counter++;


            // Add incoming call 
            WithCallerdata window1 = new WithCallerdata();
            window1.state = CallState.InComing;
            window1.Phone.Text = PhoneNum;
            window1.Name.Text = CustomerName;
            // Only indexes 0 to 4 are read, so a non-empty address must hold at least five
            // '|'-separated parts. An empty address leaves the three info lines untouched.
            if (CustomerAddress.Length > 0)
            {
                string[] addressParts = CustomerAddress.Split(new char[] { '|' });
                window1.info1.Text = "رقم " + addressParts[0] + " ش " + addressParts[1];
                window1.info2.Text = "الدور " + addressParts[3] + " شقة " + addressParts[4];
                window1.info3.Text = addressParts[2];
            }
            window1.StartCallAt = StartTime;
            window1.CustomerID = CustomerID;
            Notifications.Add(
                new NWindow() { RowID = row, Id = Counter, LineNum = LineNum, PhoneNum = PhoneNum, Window = window1 }
            );
        }


        ulong Counter = 0;
        public void UpdateRings(string PhoneNum, int LineNum, int Rings)
        {
            // LastOrDefault picks the newest popup for this phone and line. A call with no popup
            // is ignored.
            dynamic noitfication = Notifications.Where(p => p.PhoneNum == PhoneNum && p.LineNum == LineNum).LastOrDefault();
            if (noitfication != null)
            {
                noitfication.Window.Rings.Content = Rings.ToString();
                (IncomingGrid._DataSource.Rows)[noitfication.RowID][6] = Rings.ToString();
            }
        }


        public void UpdateStatus(string PhoneNum, int LineNum, CallState state)
        {
            NWindow noitfication = Notifications.Where(p => p.PhoneNum == PhoneNum && p.LineNum == LineNum).LastOrDefault();
            if (noitfication != null)
            {
                ((dynamic)noitfication.Window).state = state;
                if (state == CallState.Answerd)
                {
                    // Column 7 of the grid row holds the call's result, set to "√" when answered
                    // and "X" when missed.
                    IncomingGrid._DataSource.Rows[noitfication.RowID][7] = "√";
                }
                else if (state == CallState.MissedCall)
                {
                    ((dynamic)noitfication.Window).RingsLabel.Content = "Noan :";
                    IncomingGrid._DataSource.Rows[noitfication.RowID][7] = "X";
                }
            }
        }

        public void UpdateDuration(string PhoneNum, int LineNum, int duration)
        {
            NWindow noitfication = Notifications.Where(p => p.PhoneNum == PhoneNum && p.LineNum == LineNum).LastOrDefault();
            if (noitfication != null)
            {
                // Duration is in seconds, so 125 is written to column 4 as "00:02:05".
                IncomingGrid._DataSource.Rows[noitfication.RowID][4] = TimeSpan.FromSeconds(duration).ToString();
                // data only for with caller data window
                if (noitfication.Window is WithCallerdata)
                {
                    ((WithCallerdata)noitfication.Window).Duration.Text = TimeSpan.FromSeconds(duration).ToString();
                }

            }
        }

        public void InitIncomigGrid(Privemex.Framework.IdeaGrid IncomingGrid)
        {
            this.IncomingGrid = IncomingGrid;
        }
    }
}
