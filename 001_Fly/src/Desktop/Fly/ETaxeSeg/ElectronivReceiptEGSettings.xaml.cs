/*
 * Lets the user edit the electronic receipt credentials and the per-sale-type receipt switches,
 * filling the fields from the Settings values when the window loads and saving them on demand. On
 * save, three text fields are checked first, the shared values go to the Settings table through
 * one queued UPDATE, and the print-QR flag goes to the local ini file instead. The in-memory
 * Settings values are updated only inside the Results handler after the batch succeeds, so a
 * failed save leaves them unchanged and keeps the window open.
 */
using Privemex.Framework;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Fly
{
    /// <summary>
    /// Interaction logic for ElectronivReceiptEGSettings.xaml
    /// </summary>
    public partial class ElectronivReceiptEGSettings : IdeaWindow
    {
        /// <summary>
        /// Shared by the please-wait dialog and the error message shown when the save fails.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();

        public ElectronivReceiptEGSettings()
        {
            this.InitializeComponent();
            // Fields are filled in Loaded, after InitializeComponent has built the controls, and
            // focus then goes to the serial number field.
            this.Loaded += (s1, e1) =>
            {
                SerialNumber._Text = Settings.ReceiptSerialNumber;
                ClientID._Text = Settings.ReceiptClientID;
                ClientSecret._Text = Settings.ReceiptClientSecret;
                BranchID._Text = Settings.ReceiptBranchID;
                EReceiptForCashSales.IsChecked = Settings.EReceiptForCashSales;
                EReceiptForDeliverySales.IsChecked = Settings.EReceiptForDeliverySales;
                EReceiptForCreditSales.IsChecked = Settings.EReceiptForCreditSales;
                EReceiptForInsuranceSales.IsChecked = Settings.EReceiptForInsuranceSales;
                EReceiptPrintQRThisMachine.IsChecked = Settings.EReceiptPrintQRThisMachine;
                SerialNumber.Focus();
            };
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Any failed check returns before a connection is opened or anything is written;
            // BranchID is not checked, so it can be saved empty.
            if (!Engines.IsVaildated(SerialNumber, controlsValidationEnum.sString, SerialNumber)) return;
            if (!Engines.IsVaildated(ClientID, controlsValidationEnum.sString, ClientID)) return;
            if (!Engines.IsVaildated(ClientSecret, controlsValidationEnum.sString, ClientSecret)) return;
            IdeaBulkSql bulk = new IdeaBulkSql(true, false, true);
            if (bulk.OpenConnection(false))
            {
                // Single quotes in each text are doubled so the value stays inside its SQL string
                // literal, e.g. ab'c becomes ab''c; each check box becomes 1 or 0, with an unset
                // (null) state counted as 0. The statement has no WHERE clause, so every row of
                // Settings receives these values.
                bulk.Exec("Update Settings Set ReceiptSerialNumber='" + SerialNumber._Text.Replace("'", "''") + "', ReceiptClientID='" + ClientID._Text.Replace("'", "''") + "', ReceiptClientSecret='" + ClientSecret._Text.Replace("'", "''") + "', ReceiptBranchID='" + BranchID._Text.Replace("'", "''") + "', EReceiptForCashSales=" + (EReceiptForCashSales.IsChecked == true ? "1" : "0") + ", EReceiptForDeliverySales=" + (EReceiptForDeliverySales.IsChecked == true ? "1" : "0") + ", EReceiptForCreditSales=" + (EReceiptForCreditSales.IsChecked == true ? "1" : "0") + ", EReceiptForInsuranceSales=" + (EReceiptForInsuranceSales.IsChecked == true ? "1" : "0"));
                // The QR printing choice is kept per machine in the ini file, and it is written
                // before the batch runs, so it is stored whatever the database result.
                new IdeaIni(IdeaSettings.IniPath).WriteSetting("Printing", "EReceiptPrintQRThisMachine", EReceiptPrintQRThisMachine.IsChecked == true);
                msg.PleasewaitShow(
                            q =>
                            {
                                // The handler is attached before Execute so it is in place when
                                // the batch reports its result.
                                bulk.Results += (s1, e1) =>
                                {
                                    // Work that touches controls, Settings and Close is marshalled
                                    // onto the window's dispatcher thread.
                                    this.Dispatcher.InvokeIfRequired(() =>
                                    {
                                        // On failure the translated error is shown and the method
                                        // returns, so Settings keeps its old values and the window
                                        // stays open.
                                        if (!e1.Result.IsSuccessful) { msg.MessageBox("errorSavingData".Translate(), 10); return; }
                                        Settings.ReceiptSerialNumber = SerialNumber._Text;
                                        Settings.ReceiptClientID = ClientID._Text;
                                        Settings.ReceiptClientSecret = ClientSecret._Text;
                                        Settings.ReceiptBranchID = BranchID._Text;
                                        Settings.EReceiptForCashSales = EReceiptForCashSales.IsChecked == true;
                                        Settings.EReceiptForDeliverySales = EReceiptForDeliverySales.IsChecked == true;
                                        Settings.EReceiptForCreditSales = EReceiptForCreditSales.IsChecked == true;
                                        Settings.EReceiptForInsuranceSales = EReceiptForInsuranceSales.IsChecked == true;
                                        Settings.EReceiptPrintQRThisMachine = EReceiptPrintQRThisMachine.IsChecked == true;
                                        this.Close();
                                    });
                                };
                                bulk.Execute();
                            },
                            q => { });
            }
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
