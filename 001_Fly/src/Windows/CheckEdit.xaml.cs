/*
 * Edits the due date, amount and number of one check and writes them back with an SQL update. Load
 * fills the fields from a DataRow and blocks in ShowDialog. The save button parses the date and
 * amount and refuses a due date already past. It then queues and executes the update through
 * IdeaBulkSql and closes the window only when the result reports success.
 */
using Fly;
using Privemex.Framework;
using System;
using System.Data;
using System.Globalization;
using System.Windows;

namespace Fly
{
    /// <summary>
    /// Interaction logic for CheckEdit.xaml
    /// </summary>
    public partial class CheckEdit : IdeaWindow
    {
        /// <summary>
        /// Id of the edited check, read from column 6 of the row passed to Load and used in the
        /// update's where clause.
        /// </summary>
        int loadedid;
        public CheckEdit()
        {
            InitializeComponent();
            ShowInTaskbar = false;
            Owner = Application.Current.MainWindow;
        }

        /// <summary>
        /// Reads columns 0 to 3 by position as name, amount, due date and number. Returns only
        /// after the dialog closes.
        /// </summary>
        public void Load(DataRow Data)
        {
            Name._Text = Data[0].ToString();
            Amount._Text = Data[1].ToString();
            DueDate._Text = Data[2].ToString();
            Number._Text = Data[3].ToString();

            loadedid = Data[6].ToInt();

            ShowDialog();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            DateTime dueDate;
            // An unparsable date or amount returns silently and leaves the window open.
            if (!DateTime.TryParse(DueDate._Text, out dueDate))
                return;
            // Compares with the current time. A past due date shows a message and saves nothing.
            if (DateTime.Now > dueDate)
            {
                new IdeaMessage().MessageBox("لا يمكن تعديل تاريخ الشيك ", 10);
                return;
            }

            double amount;
            if (!double.TryParse(Amount._Text, NumberStyles.Any, CultureInfo.CurrentCulture, out amount))
                return;

            IdeaBulkSql s = new IdeaBulkSql(true, false,false,"", null);

            if (s.OpenConnection(true))
            {
                string sql = "update Checks set DueDate = " + IdeaAdo.FormatFullDate(DateTime.Parse(DueDate._Text),DatabaseTypesEnum.SqlServer) + ", Amount = " + amount.ToString(CultureInfo.InvariantCulture) + ", checkNumber='" + (Number._Text ?? "").Replace("'", "''") + "' where id =" + loadedid.ToString();

                s.Exec(sql, "", "");
                // The handler is attached after Exec queues the statement and before Execute runs
                // it. On failure the window stays open. Close goes through the Dispatcher so it
                // runs on the window's thread.
                s.Results += (s1, e1) =>
                {
                    if (e1.Result.IsSuccessful)
                    {
                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            Close();
                        }));
                    }
                };
                s.Execute();
            }
        }
    }
}
