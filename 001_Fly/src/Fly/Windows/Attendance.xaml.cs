/*
 * Shows the employees who are currently clocked in, and clocks one in or out after a PIN is
 * entered in a PinWindow dialog. Both clock actions need rows in ItemsLoader.EmpData and take the
 * row whose ID equals the PIN. They then ask for confirmation and queue a write and a check query
 * on an IdeaBulkSql connection. Their Results handler reports errors and sets an abort flag.
 * Unless that flag is set, LoadData refills EmpAttendance with open records, and the Loaded
 * handler binds that collection to EmpList. Clock out only finds employees already in
 * EmpAttendance, so the list has to be loaded first.
 */
using Privemex.Framework;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Fly
{
    /// <summary>
    /// Interaction logic for Attendance.xaml
    /// </summary>
    public partial class Attendance : IdeaMdiChild
    {
        /// <summary>
        /// Shared message helper used by the Results callbacks in both clock handlers; the locals
        /// named msg in the empty-data branches shadow it only inside those blocks.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();
        #region data model
        /// <summary>
        /// Row model for one open attendance record; the Date, Name and Branch setters raise
        /// PropertyChanged so bound cells refresh when a value is assigned.
        /// </summary>
        public class EmpAttendanceData : INotifyPropertyChanged
        {
            public int ID { get; set; }
            public int EmpID { get; set; }
            private string _Date;
            /// <summary>
            /// Whatever string is assigned is reparsed and stored as yyyy/MM/dd HH:mm:ss;
            /// DateTime.Parse throws FormatException for text it cannot read, including an empty
            /// string.
            /// </summary>
            public string Date { get { return _Date; } set { _Date = DateTime.Parse(value).ToString("yyyy/MM/dd HH:mm:ss"); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Date")); } }
            private string _Name { get; set; }
            public string Name { get { return _Name; } set { _Name = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name")); } }
            private string _Branch { get; set; }
            public string Branch { get { return _Branch; } set { _Branch = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Branch")); } }
            public event PropertyChangedEventHandler PropertyChanged;
            public System.Windows.Input.ICommand SelectCommand
            {
                get
                {
                    return null;
                }
            }

        }
        /// <summary>
        /// Bound to EmpList once in the Loaded handler; LoadData clears and refills this same
        /// instance on the UI thread, and ClockOut searches it for the open record ID to close.
        /// </summary>
        public ObservableCollection<EmpAttendanceData> EmpAttendance = new ObservableCollection<EmpAttendanceData>();
        #endregion

        public Attendance()
        {
            InitializeComponent();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ClockIn_Click(object sender, RoutedEventArgs e)
        {
            bool abort = false;
            int pinnum = -1;
            // A PIN is asked for only when employee rows exist; otherwise a message is shown and
            // nothing is written.
            if (Fly.ItemsLoader.EmpData.Rows.Count > 0)
            {
                PinWindow pw = new PinWindow();
                pw.Owner = Application.Current.MainWindow;
                pw.ShowDialog();
                // A pinNumber of -1 means no PIN was given, so the action ends without a message.
                if (pw.pinNumber != -1)
                {
                    pinnum = pw.pinNumber;
                }
                else
                {
                    return;
                }
            }
            else
            {
                IdeaMessage msg = new IdeaMessage();
                msg.MessageBox("لا يوجد بيانات موظفين", 10);
                return;
            }
            // The PIN is used directly as the employee ID in the DataTable filter; emp.First()
            // below throws InvalidOperationException when no row has that ID.
            var emp = Fly.ItemsLoader.EmpData.Select("ID = " + pinnum.ToString());

            IdeaMessage m = new IdeaMessage();
            if (m.Confirm("هل انت متاكد من تسجيل حضور الموظف \n" + emp.First()["Name"]?.ToString(), true))
            {
                var bulk = new IdeaBulkSql(true, true, true);
                if (bulk.OpenConnection(false))
                {
                    // Queues the clock-in row with Operation 1 and the current branch; the Results
                    // handler is attached before Execute so it sees the outcome of the batch.
                    bulk.Exec(string.Format("INSERT INTO Attendance (EmpID, StartDate, Operation, BranchID) VALUES ({0}, '<LocalTime>', 1, {1})", emp.First()["ID"], Settings.BranchCurrent.ID), "", "");
                    bulk.Results += delegate (object s1, ResultsEventArgs e1)
                    {
                        // An aborted result is reported as already clocked in, and abort is set so
                        // the list is not reloaded.
                        if (e1.Result.Abort)
                        {
                            abort = true;
                            this.Dispatcher.InvokeIfRequired(() =>
                            {
                                msg.MessageBox(TranslateExtension.Translate("attAlreadyClockedIn"), 10);
                            });
                        }
                        else if (!e1.Result.IsSuccessful)
                        {
                            this.Dispatcher.InvokeIfRequired(() =>
                            {
                                msg.MessageBox("Error\n" + e1.Result.LastErrorMessage, 10);
                            });
                        }
                    };
                    // The check selects this employee's open clock-in rows, IsVisible=1 and
                    // Operation=1.
                    bulk.Execute(string.Format("Select ID From Attendance Where EmpID={0} AND IsVisible=1 AND Operation=1", emp.First()["ID"]), "", false);
                }
                // abort is read as soon as Execute returns, so it suppresses the reload only if
                // the Results handler has already run by this point.
                if (!abort)
                {
                    LoadData();
                }
            }
        }
        private void ClockOut_Click(object sender, RoutedEventArgs e)
        {
            bool abort = false;
            int pinnum = -1;
            if (Fly.ItemsLoader.EmpData.Rows.Count > 0)
            {
                PinWindow pw = new PinWindow();
                pw.Owner = Application.Current.MainWindow;
                pw.ShowDialog();
                if (pw.pinNumber != -1)
                {
                    pinnum = pw.pinNumber;
                }
                else
                {
                    return;
                }
            }
            else
            {
                IdeaMessage msg = new IdeaMessage();
                msg.MessageBox("لا يوجد بيانات موظفين", 10);
                return;
            }
           var emp = Fly.ItemsLoader.EmpData.Select("ID = " + pinnum.ToString());
            // The employee's entry in EmpAttendance carries the ID of the open record to close;
            // with no entry a message is shown and nothing is written.
            var selected = EmpAttendance.Where(p => p.EmpID == emp.First()["ID"].ToInt());
            if (selected.Count() == 0)
            {
                IdeaMessage msg = new IdeaMessage();
                msg.MessageBox("لا يمكن تسجيل انصراف موظف ليس له حضور ", 10);
                return;
            }
            IdeaMessage m = new IdeaMessage();
            if (m.Confirm("هل انت متاكد من تسجيل انصراف الموظف \n" + emp.First()["Name"]?.ToString(), true))
            {
                var bulk = new IdeaBulkSql(true, true, true);
                if (bulk.OpenConnection(false))
                {
                    // Setting IsVisible=0 along with EndDate takes the record out of LoadData's
                    // query, which only reads IsVisible=1.
                    bulk.Exec(string.Format("Update Attendance Set EndDate='<LocalTime>', IsVisible=0 Where ID={0}", selected.First().ID), "", "");
                    bulk.Results += delegate (object s1, ResultsEventArgs e1)
                    {
                        if (e1.Result.Abort)
                        {
                            abort = true;
                            this.Dispatcher.InvokeIfRequired(() =>
                            {
                                msg.MessageBox(TranslateExtension.Translate("attAlreadyClockedOut"), 10);
                            });
                        }
                        else if (!e1.Result.IsSuccessful)
                        {
                            this.Dispatcher.InvokeIfRequired(() =>
                            {
                                msg.MessageBox("Error\n" + e1.Result.LastErrorMessage, 10);
                            });
                        }
                    };
                    // The check looks for the same record ID, now closed; an aborted result is
                    // reported as already clocked out.
                    bulk.Execute(string.Format("Select ID From Attendance Where ID={0} AND IsVisible=0 AND Operation=1", selected.First().ID), "", false);
                }
                if (!abort)
                {
                    LoadData();
                }
            }
        }
        private void IdeaMdiChild_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is queued at Loaded priority so it is applied after the window's layout rather
            // than inside this handler.
            this.Dispatcher.InvokeIfRequired(() =>
            {
                this.ClockIn.Focus();
            }, System.Windows.Threading.DispatcherPriority.Loaded);

            LoadData();
            // Binding after LoadData still shows its rows, because LoadData fills this same
            // collection instance.
            EmpList.ItemsSource = EmpAttendance;
        }
        private void LoadData()
        {
            var bulk = new IdeaBulkSql(true, true, false);
            if (bulk.OpenConnection(true))
            {
                // Open clock-ins, newest first; the right join keeps attendance rows whose
                // BranchID matches no branch, and those rows get an empty BranchName.
                bulk.Get("Select Attendance.ID, EmpID, Employees.Name, StartDate, EndDate, BranchName From Branches Right Join (Attendance Inner Join Employees on Employees.ID=Attendance.EmpID) On Branches.ID=Attendance.BranchID Where IsVisible=1 AND Operation=1 ORDER BY startdate desc");

                // Written by the Results handler and read by the second callback given to
                // PleasewaitShow, which shows it when it is not empty.
                string lastErrorMessage = "";

                // Please wait window
                msg.PleasewaitShow((q) =>
                {
                    bulk.Results += delegate (object s1, ResultsEventArgs e1)
                    {
                        if (!e1.Result.IsSuccessful)
                        {
                            lastErrorMessage = e1.Result.LastErrorMessage;
                        }
                        else
                        {
                            // Changes to EmpAttendance are marshalled to the UI thread because the
                            // collection is bound to EmpList.
                            this.Dispatcher.InvokeIfRequired(() =>
                            {
                                if (e1.Result.Gets[0].Table.Rows.Count > 0)
                                {
                                    // Clear
                                    EmpAttendance.Clear();
                                    foreach (var item in e1.Result.Gets[0].Table.Rows)
                                    {
                                        var row = (System.Data.DataRow)item;
                                        // Rows arrive newest first, so only the first row per
                                        // EmpID is kept, which is the latest open clock-in; for
                                        // example, rows for employee 5 starting at 10:00 and 08:00
                                        // give one entry, the 10:00 record.
                                        if (EmpAttendance.Where(p => p.EmpID == row["EmpID"].ToInt()).Count() == 0)
                                        {
                                            EmpAttendance.Add(new EmpAttendanceData()
                                            {
                                                ID = row["ID"].ToInt(),
                                                EmpID = row["EmpID"].ToInt(),
                                                Name = row["Name"].ToString(),
                                                Date = row["StartDate"].ToString(),
                                                Branch = row["BranchName"].ToString(),
                                            });
                                        }
                                    }
                                }
                                else
                                {
                                    // Clear
                                    EmpAttendance.Clear();
                                }
                            });
                        }
                    };
                    bulk.Execute("", "", false, true);
                }, (q) =>
                {
                    if (lastErrorMessage.Length > 0)
                    {
                        MessageBox.Show(lastErrorMessage);
                    }
                });
                    }
            else
                    {
                        // When the connection cannot be opened the window closes, since it has no
                        // data to show.
                        Close();
                    }
        }
    }
}
