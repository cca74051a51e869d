/*
 * A settings window edits GlnID, GlnLogin, GlnPassword and the RSD enabled flag. On load it copies
 * them from Settings into the controls, and on save it writes them both to the Settings table and
 * to the in-memory Settings values.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Privemex.Framework;

namespace Fly
{
    /// <summary>
    /// Interaction logic for RSDSettings.xaml
    /// </summary>
    public partial class RSDSettings : IdeaWindow
    {
        public RSDSettings ()
        { InitializeComponent(); 
        }

        private void SaveButton_Click (object sender, RoutedEventArgs e)
        {
            IdeaBulkSql bulk = new IdeaBulkSql(true, false, true, "");
            // This is a single UPDATE with no WHERE clause, so every row of the Settings table
            // gets the values. Single quotes in the text are doubled so they stay inside the SQL
            // literals, and the checkbox is stored as 1 or 0.
            bulk.Exec(string.Format("Update Settings set GlnID='{0}', GlnLogin='{1}', GlnPassword='{2}', RSDIsEnabled={3}", (GlnID._Text ?? "").Replace("'", "''"), (GlnLogin._Text ?? "").Replace("'", "''"), (GlnPassword._Text ?? "").Replace("'", "''"), RSDIsEnabled.IsChecked.GetValueOrDefault() ? 1 : 0));
            // The window closes from the Results handler, marshalled through Dispatcher, rather
            // than directly in this method.
            bulk.Results += (object s2, ResultsEventArgs e2) =>
            {
                Engines.InvokeIfRequired(Dispatcher, () => Close());
            };
            bulk.Execute("", "settings");

            // The in-memory values are updated right after Execute is called, without waiting for
            // the Results event.
            Settings.RSDGlnID = GlnID._Text;
            Settings.RSDLogin = GlnLogin._Text;
            Settings.RSDPassword = GlnPassword._Text;
            Settings.RSDIsEnabled = RSDIsEnabled.IsChecked.GetValueOrDefault();
        }

        private void ExitButton_Click (object sender, RoutedEventArgs e)
        {          
            this.Close();
        }

        private void IdeaWindow_Loaded (object sender, RoutedEventArgs e)
        {
            GlnID._Text = Settings.RSDGlnID;
            GlnLogin._Text = Settings.RSDLogin;
            GlnPassword._Text = Settings.RSDPassword;
            RSDIsEnabled.IsChecked = Settings.RSDIsEnabled;
        }
    }
}
