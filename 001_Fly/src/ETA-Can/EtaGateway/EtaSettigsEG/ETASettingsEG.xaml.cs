/*
 * Edits the Egypt Trust token and client settings. Loading copies the shared Settings values into
 * the form's fields. Saving checks the required fields, then builds one SQL UPDATE from the field
 * texts. When the bulk SQL run reports results, the same values are copied back into Settings on
 * the UI thread and the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Privemex.Framework;
using Fly;
using System.Windows.Threading;

namespace Fly
{
    /// <summary>
    /// Interaction logic for ETASettingsEG.xaml
    /// </summary>
    public partial class ETASettingsEG : IdeaWindow
    {
        /// <summary>
        /// Shows the please-wait display that wraps the save.
        /// </summary>
        IdeaMessage msg = new IdeaMessage();
        /// <summary>
        /// Never assigned, so it keeps the enum's default, ePass2003.
        /// </summary>
        EgyptTrustTokenTypesEnum subTypes;
        enum EgyptTrustTokenTypesEnum
        {
            ePass2003,
            WatchData
        }

        /// <summary>
        /// The token type is preset to "Egypt Trust", but the Loaded handler later replaces it with
        /// the stored value.
        /// </summary>
        public ETASettingsEG()
        {
            InitializeComponent();
            TokenType._Text = "Egypt Trust";
            TokenSubType._EnumToUseOnTheFly = subTypes;
        }

        /// <summary>
        /// Doubles each single quote, so a value like O'Neil is written as O''Neil inside a quoted
        /// SQL literal. Null stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ClientID._Text = Settings.ClientID;
            ClientSecret1._Text = Settings.ClientSecret1;
            ClientSecret2._Text = Settings.ClientSecret2;
            TokenPin._Text = Settings.TokenPin;
            DocumentVersion._Text = Settings.DocumentVersion;
            ProductionEnvironment.IsChecked = Settings.ProductionEnvironment;
            TokenType._Text = Settings.TokenType;
            ReceiptPosSerial._Text = Settings.ReceiptPosSerial;
            TokenSubType._ID = Settings.TokenSubType;
            // Casts the stored integer to the enum for display: 1 shows "WatchData", and a number
            // with no matching member shows as its digits.
            TokenSubType._Text = ((EgyptTrustTokenTypesEnum)Settings.TokenSubType).ToString();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the first field that fails validation. ReceiptPosSerial is not checked
            // here.
            if (!Engines.IsVaildated(ClientID)) return;
            if (!Engines.IsVaildated(ClientSecret1)) return;
            if (!Engines.IsVaildated(ClientSecret2)) return;
            if (!Engines.IsVaildated(TokenPin)) return;
            if (!Engines.IsVaildated(TokenType)) return;
            if (!Engines.IsVaildated(DocumentVersion)) return;
            if (!Engines.IsVaildated(TokenSubType)) return;            
            IdeaBulkSql bulk = new IdeaBulkSql();
            if (bulk.OpenConnection())
            {
                // ProductionEnvironment is a nullable bool, so an unset box writes 0.
                // TokenSubType._ID goes in unquoted as a number.
                bulk.Exec(string.Format("Update Settings Set ClientID='{0}', ClientSecret1='{1}', ClientSecret2='{2}', TokenPin='{3}', TokenType='{4}', DocumentVersion='{5}', ProductionEnvironment={6}, ReceiptPosSerial='{7}', TokenSubType={8}",
                                        SqlText(ClientID._Text), SqlText(ClientSecret1._Text), SqlText(ClientSecret2._Text), SqlText(TokenPin._Text), SqlText(TokenType._Text), SqlText(DocumentVersion._Text), ProductionEnvironment.IsChecked==true?1:0, SqlText(ReceiptPosSerial._Text), TokenSubType._ID));
                msg.PleasewaitShow((q) => {
                    // Settings is updated only after results arrive. The handler is attached
                    // before Execute runs, and Dispatcher moves the copy and Close onto the
                    // window's thread.
                    bulk.Results += new ResultsEventHandler((s1, e1) => {
                        Engines.InvokeIfRequired(Dispatcher, () => {
                            Settings.ClientID = ClientID._Text;
                            Settings.ClientSecret1 = ClientSecret1._Text;
                            Settings.ClientSecret2 = ClientSecret2._Text;
                            Settings.TokenPin = TokenPin._Text;
                            Settings.TokenType = TokenType._Text;
                            Settings.DocumentVersion = DocumentVersion._Text;
                            Settings.ProductionEnvironment = ProductionEnvironment.IsChecked == true;
                            Settings.ReceiptPosSerial = ReceiptPosSerial._Text;
                            Settings.TokenSubType = TokenSubType._ID;
                            Close();
                        });
                    });
                    bulk.Execute();
                }, (q) => { });
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
