using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Media;

namespace Privemex.Framework
{
    /// <summary>
    /// The framework's settings for the running program: the ini file, the Barracuda data source and connection,
    /// the theme, the number format and the signed-in cloud account.
    /// </summary>
    public static class IdeaSettings
    {
        public static string NumberFormat = "0.00";
        /// <summary>The theme in use: the ini's DefaultTheme among the loader's Themes, else the loader's own first theme (Wheat).</summary>
        public static ThemeClass ThemeCurrent;
        public static List<ThemeClass> Themes;
        public static CloudUserStruct CloudUser { get; set; } = new CloudUserStruct();
        public static CloudUserFullStruct CloudUserFull { get; set; } = new CloudUserFullStruct();
        public static IdeaDataSourceClass MasterDataSource = new IdeaDataSourceClass { DatabaseType = DatabaseTypesEnum.Barracuda };
        public static IdeaTcpClient Connection;
        public static string Token = "";
        public static bool OfflineMode;
        public static LanguagesEnum DefaultLanguage { get; set; } = LanguagesEnum.English;
        public static string UserName { get; set; } = "";

        public static DateTime LogicalTime => DateTime.Now;
        public static string IniPath => Path.Combine(Engines.GetApplicationFolder, Engines.GetApplicationName + ".ini");
        public static string CacheFolder => Path.Combine(Engines.GetApplicationFolder, "Cache");
        public static string AuthenticationFile => Path.Combine(Engines.GetApplicationFolder, Engines.GetApplicationName + ".auth");
        static string LoaderPath => Path.Combine(Engines.GetApplicationFolder, Engines.GetApplicationName + ".loader");

        /// <summary>Reads the ini file and the loader's themes, and opens the connection to the Barracuda server.</summary>
        public static void Initialize()
        {
            IdeaIni ini = new IdeaIni(IniPath);
            MasterDataSource.BarracudaAddress = ini.ReadSetting("Barracuda", "Address", "127.0.0.1");
            MasterDataSource.BarracudaPort = ini.ReadSetting("Barracuda", "Port", 8005);
            MasterDataSource.BarracudaConnectionTimeout = ini.ReadSetting("Barracuda", "ConnectionTimeout", 5000);
            NumberFormat = ini.ReadSetting("Settings", "NumberFormat", NumberFormat);
            OfflineMode = ini.ReadSetting("Settings", "OfflineMode", false);
            DefaultLanguage = (LanguagesEnum)ini.ReadSetting("Settings", "DefaultLanguage", (int)LanguagesEnum.English);
            TranslateExtension.Language = DefaultLanguage;
            LoadThemes(ini.ReadSetting("Settings", "DefaultTheme", 1));
            Directory.CreateDirectory(CacheFolder);

            if (Connection == null)
            {
                Connection = new IdeaTcpClient(30, null, true);
                Connection.Connect(MasterDataSource.BarracudaAddress, MasterDataSource.BarracudaPort, MasterDataSource.BarracudaConnectionTimeout);
            }
        }

        static void LoadThemes(int defaultTheme)
        {
            if (ThemeCurrent == null)
            {
                ThemeCurrent = new ThemeClass
                {
                    Id = 1, Name = "Wheat",
                    ApplicationBackground = Color.FromRgb(0xE8, 0xE8, 0xE8), WindowBackground = Color.FromRgb(0xE8, 0xE8, 0xE8),
                    WindowForeground = Colors.Black, WindowForegroundNegative = Colors.White,
                    AccentColor1 = Color.FromRgb(0xFF, 0x10, 0x10), AccentColor2 = Color.FromRgb(0x8B, 0xC2, 0x4A), AccentColor3 = Color.FromRgb(0xFE, 0xC1, 0x07)
                };
                Themes = new List<ThemeClass> { ThemeCurrent };
            }
            if (!File.Exists(LoaderPath)) return;
            using (IdeaAdo ado = new IdeaAdo(new IdeaDataSourceClass { DatabaseType = DatabaseTypesEnum.Sqlite, SqliteDbPath = LoaderPath }, out bool ok, true))
            {
                if (!ok) return;
                DataTable table = ado.FindDataTable("Select Id, Name, ApplicationBackground, WindowBackground, WindowForeground, WindowForegroundNegative, Accent1, Accent2, Accent3 From Themes Where IsActive=1 Order By Id", false);
                if (table == null || table.Rows.Count == 0) return;
                Themes = new List<ThemeClass>();
                foreach (DataRow row in table.Rows)
                {
                    Color C(int i) => (Color)ColorConverter.ConvertFromString(row[i].ToString());
                    Themes.Add(new ThemeClass
                    {
                        Id = row[0].ToInt(), Name = row[1].ToString(), ApplicationBackground = C(2), WindowBackground = C(3),
                        WindowForeground = C(4), WindowForegroundNegative = C(5), AccentColor1 = C(6), AccentColor2 = C(7), AccentColor3 = C(8)
                    });
                }
                ThemeCurrent = Themes.Find(t => t.Id == defaultTheme) ?? Themes[0];
            }
        }

        /// <summary>
        /// Reads the token saved in the authentication file and checks it: signed for its login, issued for this machine,
        /// and neither the token nor the account expired. A valid token becomes CloudUser, CloudUserFull and Token.
        /// </summary>
        public static bool IsTokenValid()
        {
            if (!File.Exists(AuthenticationFile)) return false;
            DataTable tokens;
            var ds = new IdeaDataSourceClass { DatabaseType = DatabaseTypesEnum.Sqlite, SqliteDbPath = AuthenticationFile, SqlitePassword = "<shared-secret>" };
            using (IdeaAdo ado = new IdeaAdo(ds, out bool ok, true))
            {
                if (!ok) return false;
                tokens = ado.FindDataTable("Select Login, Token, TokenFull From Tokens Where ID=1", false);
            }
            if (tokens == null || tokens.Rows.Count == 0) return false;
            return IsTokenValid(tokens.Rows[0][0].ToString(), tokens.Rows[0][1].ToString(), tokens.Rows[0][2].ToString());
        }

        internal static bool IsTokenValid(string login, string token, string tokenFull)
        {
            if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(token)) return false;
            try
            {
                byte[] key = Encoding.Default.GetBytes("<shared-secret>." + login.ToLower());
                var jss = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
                CloudUserStruct user = jss.Deserialize<CloudUserStruct>(Jose.JWT.Decode(token, key));
                if (user == null || user.Login == null || user.Login.ToLower() != login.ToLower()) return false;
                if (user.AccountExpiryDate.CompareTo(LogicalTime) < 0 || user.TokenExpiryDate.CompareTo(LogicalTime) < 0) return false;
                if (user.MachineKey != Engines.GetMachineID()) return false;
                CloudUserFull = string.IsNullOrEmpty(tokenFull) ? new CloudUserFullStruct() : jss.Deserialize<CloudUserFullStruct>(Jose.JWT.Decode(tokenFull, key));
                CloudUser = user;
                Token = token;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
