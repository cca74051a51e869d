using Privemex.Framework;
using System;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows;

namespace Fly
{
    /// <summary>
    /// The start: settings and the Barracuda connection, the cloud subscription (a valid token, signing in again when
    /// it is not), the program's settings and loaders, then the main window behind a splash.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            IdeaSettings.Initialize();
            if (!IdeaSettings.IsTokenValid() && !SignIn())
            {
                new IdeaMessage().MessageBox("subscriptionRequired".Translate());
                ShutdownMode = ShutdownMode.OnLastWindowClose;
                return;
            }
            Settings.CloudUserClaims = Barracuda.InitializeCloudClaims<CloudUserCustomClaims>(IdeaSettings.CloudUser.CustomClaims ?? "");

            var splash = new SplashWindow();
            splash.Show();

            Settings.Init();
            Settings.WatchSettingsChange();
            CacheHandler.Init();
            CacheHandler.WatchCacheChange();
            if (Settings.ForceUpdateDB) UpgradeDB.Upgrade();
            IdeaMdiParentMenuCommands.Load();
            IdeaBrowserButtons.Load();
            Users.Load();
            Users.Sync();
            Customers.Load();
            Customers.Sync();
            ItemsLoader.LoadItemsAsync();

            MainWindow = new MainWindow(splash);
            ShutdownMode = ShutdownMode.OnMainWindowClose;
        }

        /// <summary>
        /// Signs in to the cloud account again: with the login and password saved in the authentication file,
        /// else with the ones the user types. True once the server has handed a token that IsTokenValid accepts.
        /// </summary>
        bool SignIn()
        {
            string login = "", password = "";
            if (File.Exists(IdeaSettings.AuthenticationFile))
            {
                var ds = new IdeaDataSourceClass { DatabaseType = DatabaseTypesEnum.Sqlite, SqliteDbPath = IdeaSettings.AuthenticationFile, SqlitePassword = "<shared-secret>" };
                using (IdeaAdo ado = new IdeaAdo(ds, out bool ok, true))
                {
                    DataTable saved = ok ? ado.FindDataTable("Select Login, Password From Tokens Where ID=1", false) : null;
                    if (saved != null && saved.Rows.Count > 0)
                    {
                        login = saved.Rows[0][0].ToString();
                        password = saved.Rows[0][1].ToString();
                    }
                }
            }
            var msg = new IdeaMessage();
            if (login.Length == 0 || password.Length == 0)
            {
                login = msg.InputBox("cloudLogin".Translate());
                if (login.Length == 0) return false;
                password = msg.InputBox("cloudPassword".Translate());
                if (password.Length == 0) return false;
            }

            var signedIn = new ManualResetEvent(false);
            var auth = new IdeaAuthenticate();
            auth._OnLoginSuccess += (token, tokenFull) => signedIn.Set();
            auth._OnAccountExpired += loginName => signedIn.Set();
            auth._OnLoginRefused += reason => signedIn.Set();
            auth.Login(login, password);
            signedIn.WaitOne(TimeSpan.FromSeconds(30));
            return IdeaSettings.IsTokenValid();
        }
    }
}
