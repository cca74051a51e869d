using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Privemex.Framework
{
    /// <summary>
    /// The program's texts in English and Arabic. They live in the Translations table of the program's .loader file
    /// (Key, English, Arabic); a key with no text is returned as it is.
    /// </summary>
    public static class TranslateExtension
    {
        public static LanguagesEnum Language { get; set; } = LanguagesEnum.English;

        static Dictionary<string, string[]> texts;

        public static string Translate(string key)
        {
            if (key == null) return null;
            if (texts == null) Load();
            if (texts.TryGetValue(key, out string[] pair))
            {
                string text = pair[Language == LanguagesEnum.Arabic ? 1 : 0];
                if (!string.IsNullOrEmpty(text)) return text;
            }
            return key;
        }

        /// <summary>Takes the texts from a table whose columns are Key, English, Arabic.</summary>
        public static void Load(DataTable table)
        {
            var loaded = new Dictionary<string, string[]>(StringComparer.Ordinal);
            foreach (DataRow row in table.Rows)
                loaded[row[0].ToString()] = new[] { row[1] as string, row[2] as string };
            texts = loaded;
        }

        static void Load()
        {
            texts = new Dictionary<string, string[]>();
            try
            {
                string loader = Path.Combine(Engines.GetApplicationFolder, Engines.GetApplicationName + ".loader");
                if (File.Exists(loader))
                using (IdeaAdo ado = new IdeaAdo(new IdeaDataSourceClass { DatabaseType = DatabaseTypesEnum.Sqlite, SqliteDbPath = loader }, out bool ok, true))
                {
                    if (ok) Load(ado.FindDataTable("Select Key, English, Arabic From Translations", false));
                }
            }
            catch (Exception) { }
        }
    }
}
