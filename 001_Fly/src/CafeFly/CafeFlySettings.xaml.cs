/*
 * Loads the cafe settings, stored as JSON in the Settings row with ID 1, along with the names of
 * table layouts and menus from DataStore. It fills four picker controls and a checkbox, then
 * writes the edited values back. Loading and saving use the same pattern: open a bulk SQL
 * connection, queue the statements, then run them inside the please-wait call. Its first delegate
 * attaches a result handler and executes the queue, and its second shows any error that handler
 * recorded. Control updates and Close go through Engines.InvokeIfRequired with the window's
 * Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Privemex.Framework;
using System.Windows.Threading;
using Newtonsoft.Json;

namespace Fly
{
    public partial class CafeFlySettings : IdeaWindow
    {
        IdeaMessage msg = new IdeaMessage();

        public CafeFlySettings()
        {
            InitializeComponent();
        }

        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Save builds its IdeaBulkSql with the same first two flags but passes true as the
            // third.
            IdeaBulkSql bulk = new IdeaBulkSql(true, true, false);

            if (bulk.OpenConnection())
            {
                // Queue order fixes result order: Gets[0] is this settings row and Gets[1] is the
                // ID/Name list below.
                bulk.Get("SELECT CafeFlySettings From Settings Where ID=1");
                bulk.Get("SELECT ID, Name From DataStore Where Type IN ('Tabls', 'Menus')");

                // The handler and the second please-wait delegate both capture this; it stays
                // empty unless a query fails.
                var lastErrorMessage = "";
                msg.PleasewaitShow(q =>
                {
                    bulk.Results += ((s1, e1) =>
                    {
                        if (e1.Result.IsSuccessful == false)
                        {
                            lastErrorMessage = e1.Result.LastErrorMessage;
                            return;
                        }

                        // When there is no Settings row with ID 1, the controls keep their initial
                        // values.
                        if (e1.Result.Gets[0].Table.Rows.Count > 0)
                        {
                            // A null deserialization result leaves every control untouched.
                            var settings = JsonConvert.DeserializeObject<CafeFlySettingsClass>(e1.Result.Gets[0].Table.Rows[0]["CafeFlySettings"].ToString());
                            if (settings == null)
                                return;

                            Engines.InvokeIfRequired(Dispatcher, () => {
                                TableLayout._ID = settings.TableLayoutID;
                                TakeawayMenu._ID = settings.TakeawayMenuID;
                                DeliveryMenu._ID = settings.DeliveryMenuID;
                                DineinMenu._ID = settings.DineinMenuID;

                                // IDs are assigned even when no names are found; each name comes
                                // from the DataStore row whose ID matches, for example
                                // TableLayoutID 7 takes the name of row 7, and a missing match
                                // leaves that control's _Text unchanged.
                                if (e1.Result.Gets[1].Table.Rows.Count > 0)
                                {
                                    var t = e1.Result.Gets[1].Table.AsEnumerable().Where(row => row.Field<int>("ID") == settings.TableLayoutID);
                                    if (t.Any())
                                        TableLayout._Text = t.First().Field<string>("name");

                                    t = e1.Result.Gets[1].Table.AsEnumerable().Where(row => row.Field<int>("ID") == settings.TakeawayMenuID);
                                    if (t.Any())
                                        TakeawayMenu._Text = t.First().Field<string>("name");

                                    t = e1.Result.Gets[1].Table.AsEnumerable().Where(row => row.Field<int>("ID") == settings.DeliveryMenuID);
                                    if (t.Any())
                                        DeliveryMenu._Text = t.First().Field<string>("name");

                                    t = e1.Result.Gets[1].Table.AsEnumerable().Where(row => row.Field<int>("ID") == settings.DineinMenuID);
                                    if (t.Any())
                                        DineinMenu._Text = t.First().Field<string>("name");
                                }

                                PreferCafeflyPOS.IsChecked = settings.PreferCafeflyPOS;
                            });
                        }
                    });
                    bulk.Execute();
                },
                q =>
                {
                    // The error is shown only if the handler recorded one.
                    if (lastErrorMessage.Length > 0)
                        MessageBox.Show(lastErrorMessage);
                });
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order, and the first picker that fails stops the save before
            // anything is built or written.
            if (Engines.IsVaildated(TableLayout, controlsValidationEnum.sString, TableLayout) == false) return;
            if (Engines.IsVaildated(TakeawayMenu, controlsValidationEnum.sString, TakeawayMenu) == false) return;
            if (Engines.IsVaildated(DeliveryMenu, controlsValidationEnum.sString, DeliveryMenu) == false) return;
            if (Engines.IsVaildated(DineinMenu, controlsValidationEnum.sString, DineinMenu) == false) return;

            var c = new CafeFlySettingsClass()
            {
                TableLayoutID = TableLayout._ID,
                TakeawayMenuID = TakeawayMenu._ID,
                DeliveryMenuID = DeliveryMenu._ID,
                DineinMenuID = DineinMenu._ID,
                PreferCafeflyPOS = PreferCafeflyPOS.IsChecked.GetValueOrDefault()
            };
            // This is the compact JSON form of the same shape that the load path deserializes.
            var cs = JsonConvert.SerializeObject(c, Formatting.None);

            // These assignments happen before the database update runs, so they remain even if the
            // connection does not open or the update fails.
            Settings.TableLayoutID = c.TableLayoutID;
            Settings.TakeawayMenuID = c.TakeawayMenuID;
            Settings.DeliveryMenuID = c.DeliveryMenuID;
            Settings.DineinMenuID = c.DineinMenuID;
            Settings.PreferCafeflyPOS = c.PreferCafeflyPOS;

            var bulk = new IdeaBulkSql(true, true, true);

            if (bulk.OpenConnection())
            {
                // The statement has no WHERE clause, so it updates CafeFlySettings on every row of
                // Settings.
                bulk.Exec("Update Settings Set CafeFlySettings='" + cs + "'");

                var lastErrorMessage = "";
                msg.PleasewaitShow(q =>
                {
                    bulk.Results += ((s1, e1) =>
                    {
                        if (e1.Result.IsSuccessful == false)
                        {
                            lastErrorMessage = e1.Result.LastErrorMessage;
                            return;
                        }

                        // The window closes only after a successful update; on failure it stays
                        // open and the error message is shown.
                        Engines.InvokeIfRequired(Dispatcher, () => { this.Close(); });
                    });
                    bulk.Execute();
                },
                q =>
                {
                    if (lastErrorMessage.Length > 0)
                        MessageBox.Show(lastErrorMessage);
                });
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // This closes the window without writing anything.
            this.Close();
        }

        /// <summary>
        /// The property names become the JSON keys, and the same class is used for both reading and
        /// writing, so renaming a property breaks the loading of JSON that is already stored.
        /// </summary>
        public class CafeFlySettingsClass
        {
            public int TableLayoutID { get; set; }
            public int TakeawayMenuID { get; set; }
            public int DeliveryMenuID { get; set; }
            public int DineinMenuID { get; set; }
            public bool PreferCafeflyPOS { get; set; }
        }
    }
}
