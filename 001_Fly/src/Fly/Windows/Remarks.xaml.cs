/*
 * Keeps a list of free-text remarks in the Remarks table, shown in a grid with the remark text and
 * a zero-width ID column. Remarks_Loaded loads every row, the add button inserts a remark typed
 * into an input box, and the delete button removes the selected row after the user confirms.
 * Adding and deleting also update Marquee.AllText, so that shared list follows the table. All
 * three actions run their SQL through the one bulk object held by the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows;
using Privemex.Framework;


namespace Fly
{
    /// <summary>
    /// Interaction logic for Remarks.xaml
    /// </summary>
    public partial class Remarks : IdeaMdiChild
    {
        /// <summary>
        /// One batch object is shared by the load, add and delete actions; each action opens it
        /// again and adds its own Results handler.
        /// </summary>
        IdeaBulkSql bulk = new IdeaBulkSql(true);
        IdeaMessage msg = new IdeaMessage();
        public Remarks()
        {
            InitializeComponent();
            Loaded += Remarks_Loaded;

        }

        private void Remarks_Loaded(object sender, RoutedEventArgs e)
        {
            // Column 0 holds the remark text and column 1 the ID; the delete button reads both by
            // these indexes.
            ItemsGrid._AddColumn("sunbject", "Remark", 450, ColumnDataTypesEnum.String,TextAlignment.Left,true);
            ItemsGrid._AddColumn("ID", "ID", 0, ColumnDataTypesEnum.doubleNumber);
            if (bulk.OpenConnection())
            {
                bulk.Get("select ID,Remark from Remarks");
                bulk.Results += (s, e1) =>
                {
                    // The result arrives through an event, so the grid is bound on the UI thread
                    // via BeginInvoke.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ItemsGrid._DataSource = e1.Result.Gets[0].Table;
                    }));
                };
                bulk.Execute();
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // An empty input, or a failed connection, leaves both the table and the grid
            // untouched.
            string remark = msg.InputBox("Enter Reminder");
            if (remark.Length > 0 && bulk.OpenConnection())
            {
                bulk.Exec("insert into Remarks (Remark,zTime) values (" + IdeaAdo.FormatString(remark) + ",'<LocalTime>')");
                bulk.Results += (s, e1) =>
                {
                    // The text is added to the marquee list only when it is not already there, so
                    // the same remark is not shown twice.
                    if (!Marquee.AllText.Contains(remark))
                    {
                        Marquee.AllText.Add(remark);
                    }
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The new row gets the ID the insert generated, which the delete button
                        // later uses in its where clause.
                        ItemsGrid.AddDataWithNewRow(new object[] {remark, e1.Result.Execs[0].LastInsertedID });
                    }));
                };
                bulk.Execute();
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            // The confirm prompt shows the remark text from column 0, while the row is deleted by
            // the ID in column 1.
            if (msg.Confirm("Are you Sure you Want To Delete \n" + ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 0)))
            {
                if (bulk.OpenConnection())
                {
                    bulk.Exec("delete from Remarks where id = " + ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 1));
                    bulk.Results += (s, e1) =>
                    {
                        // The selected row is read when the result arrives, and its text is
                        // removed from the marquee list before the grid row is deleted.
                        Marquee.AllText.Remove(ItemsGrid._GetCellValue(ItemsGrid._SelectedRow, 0));
                        Dispatcher.BeginInvoke(new Action(() =>
                            {
                                ItemsGrid._DeleteRow(ItemsGrid._SelectedRow);
                            }));
                    };
                    bulk.Execute();
                }
            }
        }
    }

}
