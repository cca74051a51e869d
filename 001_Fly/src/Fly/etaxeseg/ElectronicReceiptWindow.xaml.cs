/*
 * Lists signed POS tickets whose signing record changed in the last 24 hours, lets the user tick
 * rows, keeps a total of the ticked rows and submits their signed payloads through
 * ElectronicReceiptEG. Load fills the grid when the window loads and on refresh, and each row
 * value change reruns Calculate. SendButton_Click registers the POS, submits the TicketSigned text
 * of the ticked rows, marks the accepted receipts as sent in PosTickets by ReceiptCode, then calls
 * Load again. The second argument of _AddColumn is the identifier that cell reads and writes use.
 */
using Privemex.Framework;
using System;
using System.Data;
using System.Windows;
using System.Windows.Threading;

namespace Fly
{
    /// <summary>
    /// Interaction logic for ElectronicReceiptWindow.xaml
    /// </summary>

    public partial class ElectronicReceiptWindow : IdeaMdiChild
    {
        /// <summary>
        /// One instance serves both the untick confirmation and the please-wait dialogs of Load and
        /// SendButton_Click.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();

        public ElectronicReceiptWindow()
        {
            InitializeComponent();

            #region Create Columns 

            TicketsGrid._AddColumn("index", "TicketId", 70, ColumnDataTypesEnum.intNumber, TextAlignment.Center, false, false);
            TicketsGrid._AddColumn("code", "ReceiptCode", 140, ColumnDataTypesEnum.String, TextAlignment.Center, false, false);
            TicketsGrid._AddColumn("date", "Date", 85, ColumnDataTypesEnum.String, TextAlignment.Center, false, false);
            TicketsGrid._AddColumn("time", "Time", 60, ColumnDataTypesEnum.String, TextAlignment.Center, false, false);
            TicketsGrid._AddColumn("operation", "SalesType", 115, ColumnDataTypesEnum.String, TextAlignment.Center, false, false);
            TicketsGrid._AddColumn("customerName", "CustomerName", 200, ColumnDataTypesEnum.String, TextAlignment.Left, true, false);
            TicketsGrid._AddColumn("mustSend", "ReceiptMust", 50, ColumnDataTypesEnum.bit, TextAlignment.Center, false, false);
            TicketsGrid._AddColumn("sent", "Sent", 60, ColumnDataTypesEnum.bit, TextAlignment.Center, false, false);
            TicketsGrid._AddCheckBoxColumn("S", "Checked",  40, true);
            TicketsGrid._AddColumn("value", "SubTotal", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false);
            TicketsGrid._AddColumn("discount", "Discount", 0, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false);
            TicketsGrid._AddColumn("afterDiscount", "Total", 75, ColumnDataTypesEnum.doubleNumber, TextAlignment.Center, false, false);
            // This unlabelled column holds each ticket's signed text, which SendButton_Click
            // collects from the ticked rows as the submission payload.
            TicketsGrid._AddColumn("", "TicketSigned", 0,ColumnDataTypesEnum.String, TextAlignment.Center, false, false);
            #endregion

            // A handler sets cancel to veto a checkbox change on that row.
            TicketsGrid._OnCheckboxClicked += (int row, string identifier,ref bool cancel) =>
            {
                // Rows already sent can never be toggled, so a receipt cannot be picked for a
                // second submission.
                if(Extensions.ToBool(TicketsGrid._GetCellValue(row, "Sent")))
                {
                    cancel = true;
                    return;
                }
                // Only a must-send row that reads as ticked when the event fires needs
                // confirmation; if the user declines, the tick stays.
                if (Extensions.ToBool(TicketsGrid._GetCellValue(row, "ReceiptMust"))
                    && Extensions.ToBool(TicketsGrid._GetCellValue(row, "Checked"))
                    && !msg.Confirm("receiptMarkedForSendWarnning".Translate() + "\n" + "areYouSure".Translate(), false))
                {
                cancel = true;
                }   
            };

            // Any cell change, including a tick, recomputes the total so SalesValue follows the
            // selection.
            TicketsGrid._OnRowValueChanged += (rowID) => {
                Calculate();
            };

            this.Loaded += (s1,e1) => { Load(); }; 
        }
        /// <summary>
        /// Sums the Total cell of ticked rows only and writes it with IdeaSettings.NumberFormat;
        /// for example, ticked totals of 10.5 and 4.5 give 15, and with nothing ticked the result
        /// is 0.
        /// </summary>
        void Calculate()
        {
            double Total = 0;

            for (int r = 0; r < TicketsGrid._Rows; r++)
            {
                if(Extensions.ToBool(TicketsGrid._GetCellValue(r, "Checked")))
                {
                    Total += Extensions.ToDouble(TicketsGrid._GetCellValue(r, "Total"));
                }
            }
            SalesValue._Text = Total.ToString(IdeaSettings.NumberFormat);
        }
        void Load()
        {
            #region load data electronic tickets grid 

            IdeaBulkSql TicketsEGSql = new IdeaBulkSql(showErrors: true);

            if (TicketsEGSql.OpenConnection(false))
            {
                // The inner join with PosTicketsSigned keeps only tickets that have a signed
                // record, and the right join keeps tickets without a customer, whose CustomerName
                // then comes back as DBNull and shows as an empty string. Newest tickets come
                // first.
                TicketsEGSql.Get(@"SELECT PosTickets.ID TicketId, PosTickets.ReceiptCode, zTime, SalesReturn, CustomerType, WholeSales, Customers.Name CustomerName, ReceiptSent, ReceiptMust, SubTotal, PosTickets.Discount Discount, VatValue, Total, TicketSigned, ShiftID, ParentSalesID, ReturnedIDs FROM PosTicketsSigned Inner JOIN (Customers RIGHT JOIN PosTickets ON Customers.ID=PosTickets.CustomerID) On PosTicketsSigned.TicketID=PosTickets.ID Where PosTicketsSigned.DateModified > DateAdd(hour, -24, '<LocalTime>') ORDER BY PosTickets.ID DESC");
                // Both callbacks capture this variable: the result handler records a failure, and
                // the completion callback shows it after the wait dialog.
                string lastErrorMSG = "";

                msg.PleasewaitShow((q) =>
                {
                    TicketsEGSql.Results +=
                        (s1, e1) =>
                        {
                            if (!e1.Result.IsSuccessful)
                            {
                                lastErrorMSG = e1.Result.LastErrorMessage;
                                return;
                            }
                            // Grid writes go through the window's Dispatcher so they run on the
                            // thread that owns the grid.
                            Engines.InvokeIfRequired(Dispatcher, () => {
 
                                // Setting the row count first sizes the grid so each row index
                                // below exists; it also drops rows left from an earlier load.
                                TicketsGrid._Rows = e1.Result.Gets[0].Table.Rows.Count;
                                int row = 0;
                                foreach (DataRow dr in e1.Result.Gets[0].Table.Rows)
                                {
                                    TicketsGrid._SetCellValue(row, "TicketID", dr["TicketId"].ToString());
                                    TicketsGrid._SetCellValue(row, "ReceiptCode", dr["ReceiptCode"].ToString());
                                    TicketsGrid._SetCellValue(row, "Date", DateTime.Parse(dr["zTime"].ToString()).ToString("dd/MM/yyyy"));
                                    TicketsGrid._SetCellValue(row, "Time", DateTime.Parse(dr["zTime"].ToString()).ToString("HH:mm:ss"));
                                    // SalesReturn equal to 1 means a sale, and any other value a
                                    // return. The WholeSales flag then takes precedence over the
                                    // customer type. For example, SalesReturn 1, WholeSales false
                                    // and the Credit value give "sales " plus the translated
                                    // Credit name.
                                    string salesType = Extensions.ToInt(dr["SalesReturn"]) == 1 ? "sales".Translate() + " " : "returns".Translate() + " ";
                                    if (Extensions.ToBool(dr["WholeSales"]))
                                        salesType += "wholeSales".Translate();
                                    else
                                        salesType += ((CustomerType)(Extensions.ToInt(dr["CustomerType"]))).ToString().Translate();
                                    TicketsGrid._SetCellValue(row, "SalesType", salesType);
                                    TicketsGrid._SetCellValue(row, "CustomerName", dr["CustomerName"].ToString());
                                    TicketsGrid._SetCellValue(row, "Sent", Extensions.ToBool(dr["ReceiptSent"]) ? "True" : "False");
                                    TicketsGrid._SetCellValue(row, "ReceiptMust", Extensions.ToBool(dr["ReceiptMust"]) ? "True" : "False");
                                    // Ticks are reset on every load, so a selection does not
                                    // survive a refresh or a send.
                                    TicketsGrid._SetCellValue(row, "Checked", "false");
                                    TicketsGrid._SetCellValue(row, "SubTotal", dr["SubTotal"].ToString());
                                    TicketsGrid._SetCellValue(row, "Discount", dr["Discount"].ToString());
                                    TicketsGrid._SetCellValue(row, "VatValue", dr["VatValue"].ToString());
                                    TicketsGrid._SetCellValue(row, "Total", dr["Total"].ToString());
                                    TicketsGrid._SetCellValue(row, "TicketSigned", dr["TicketSigned"].ToString());
                                    row++;
                                }
                                TicketsGrid.Focus();
                                // Recomputing after the fill brings SalesValue in line with the
                                // freshly unticked rows.
                                Calculate();
                            }, DispatcherPriority.Normal);
                        };
                    TicketsEGSql.Execute("", "", false, true, false, null, "", 0, true);
                }, (q) =>
                {
                    // An empty message means the query succeeded, so nothing is shown.
                    if (lastErrorMSG.Length > 0)
                    {
                        Engines.InvokeIfRequired(Dispatcher, () => { MessageBox.Show(lastErrorMSG); }, DispatcherPriority.Normal);
                    }
                });
            }
            #endregion

        }

        /// <summary>
        /// Doubles each single quote so the value fits inside a single-quoted SQL literal; for
        /// example, O'Neil becomes O''Neil, and a null value becomes an empty string.
        /// </summary>
        static string SqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            Load();
        }
        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            ElectronicReceiptEG electronicReceiptEG = new ElectronicReceiptEG("Windows", Settings.ReceiptSerialNumber, Settings.ReceiptClientID
                , Settings.ReceiptClientSecret, true);

            string errMsg;
            // Registration must succeed before anything is submitted; on failure its message is
            // shown and no rows are read.
            if (!electronicReceiptEG.RegisterPOS(out errMsg))
            {
                MessageBox.Show(errMsg);
                return;
            }


            ElectronicReceiptEG.SubmissionResult submissionResult;
            

            #region Sales Receipts

            System.Collections.Generic.List<string> ReceiptJsons = new System.Collections.Generic.List<string>();

            // Payloads are gathered in grid order, and unticked rows are skipped whatever their
            // ReceiptMust or Sent state.
            for (int r = 0; r < TicketsGrid._Rows; r++)
            {
                if (Extensions.ToBool(TicketsGrid._GetCellValue(r, "Checked")))
                    ReceiptJsons.Add(TicketsGrid._GetCellValue(r, "TicketSigned"));
            }

            // With nothing ticked, the method returns after registering, without submitting or
            // reloading.
            if (ReceiptJsons.Count == 0)
                return;

            submissionResult = electronicReceiptEG.SignSalesTickets(errMsg, ReceiptJsons);
            // A failed submission shows its error plus one "number => message" line per rejected
            // receipt, then stops without updating the database or reloading the grid.
            if (!submissionResult.IsSuccess)
            {
                string errMsgX = submissionResult.ErrorMessage + "\n";
                foreach (ElectronicReceiptEG.ReceiptReturnClass Rr in submissionResult.RejectedReceipts)
                {
                    errMsgX += Rr.ReceiptNumber + " => " + Rr.ErrorMessage + "\n";
                }
                Engines.InvokeIfRequired(Dispatcher, () => { MessageBox.Show(errMsgX); }, DispatcherPriority.Normal);
                return;
            }
            // On a successful submission with some rejections, the rejections are reported but the
            // accepted receipts are still marked below.
            if (submissionResult.RejectedReceipts.Count > 0)
            {
                string rejected = "";
                foreach (ElectronicReceiptEG.ReceiptReturnClass Rr in submissionResult.RejectedReceipts)
                {
                    rejected += Rr.ReceiptNumber + " => " + Rr.ErrorMessage + "\n";
                }
                Engines.InvokeIfRequired(Dispatcher, () => { MessageBox.Show(rejected); }, DispatcherPriority.Normal);
            }

            // Builds the IN list by quoting and escaping each accepted number; for example, A1 and
            // B2 give "'A1','B2',", and the trailing comma is cut off below.
            string ReceiptsList = "";
            foreach (ElectronicReceiptEG.ReceiptReturnClass Rr in submissionResult.AcceptedReceipts)
            {
                ReceiptsList += "'" + SqlText(Rr.ReceiptNumber) + "',";
            }
            // When nothing was accepted, the list stays empty and no update runs, which avoids an
            // empty IN clause.
            if (ReceiptsList.Length > 0)
            {
                ReceiptsList = ReceiptsList.Substring(0, ReceiptsList.Length - 1);

                IdeaBulkSql TicketsEGSql = new IdeaBulkSql(true, true, true);

                if (TicketsEGSql.OpenConnection(false))
                {
                    // Accepted receipt numbers are matched against ReceiptCode, and each matching
                    // ticket records the submission id alongside the sent flag.
                    TicketsEGSql.Exec("Update PosTickets Set ReceiptSent=1, ReceiptSubmissionID='" + SqlText(submissionResult.SubmissionID) + "' Where ReceiptCode IN (" + ReceiptsList + ")");

                    string lastErrorMessage = "";
                    msg.PleasewaitShow((q) =>
                    {
                        TicketsEGSql.Results +=
                            (s1, e1) =>
                            {
                                if (!e1.Result.IsSuccessful)
                                {
                                    lastErrorMessage = e1.Result.LastErrorMessage;
                                    return;
                                }

                            };
                        TicketsEGSql.Execute();
                    }, (q) =>
                    {
                        if (lastErrorMessage.Length > 0)
                        {
                            MessageBox.Show(lastErrorMessage);
                        }
                    });
                }
            }
            #endregion

            // Reloading refreshes the Sent flags and clears every tick, so accepted rows become
            // locked against re-selection.
            Load();
        }
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void UncheckAll_Click(object sender, RoutedEventArgs e)
        {
            for (int r = 0; r < TicketsGrid._Rows; r++)
            {
            TicketsGrid._SetCellValue(r, "Checked", "False");
            }
        }
        /// <summary>
        /// Ticks every row that must be sent and has not been sent yet, leaving other rows as they
        /// are.
        /// </summary>
        private void CheckMustSendReceipt_Click(object sender, RoutedEventArgs e)
        {
            for (int r = 0; r < TicketsGrid._Rows; r++)
            {
                if (Extensions.ToBool(TicketsGrid._GetCellValue(r, "ReceiptMust")) && !Extensions.ToBool(TicketsGrid._GetCellValue(r, "Sent")))
                    TicketsGrid._SetCellValue(r, "Checked", "True");
            }
        }
    }
}
