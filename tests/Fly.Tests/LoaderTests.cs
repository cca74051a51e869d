/*
 * Reads the loader SQL script once into rows of column-to-value maps. The tests then check that
 * the identifiers, titles and translation keys the C# and XAML sources look up are there. Keys are
 * gathered from source files with regular expressions through CodeMatches, and XAML targets are
 * checked by their root element through XamlRoot. Each test asserts that the list of missing keys
 * is empty, so a failure shows what is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Fly.Tests
{
    /// <summary>Fly.loader (made from Fly.loader.sql) holds what the code looks up in it: menus, browsers, windows, texts.</summary>
    public class LoaderTests
    {
        /// <summary>
        /// Static initialisers run in textual order, so Root is set before Rows combines it into
        /// the script path.
        /// </summary>
        static readonly string Root = FindRoot();
        static readonly List<Dictionary<string, string>> Rows = ReadInserts(File.ReadAllText(Path.Combine(Root, "001_Fly", "Fly.loader.sql")));

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Fly.sln"))) dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>Each INSERT INTO t (cols) VALUES (...) as column -> value, with "_table".</summary>
        static List<Dictionary<string, string>> ReadInserts(string sql)
        {
            var rows = new List<Dictionary<string, string>>();
            // Matches only upper-case INSERT INTO and VALUES with single spaces and a closing
            // ');'; quoted values may hold parentheses and doubled quotes, but an INSERT with an
            // unquoted closing parenthesis among its values is not matched and so not read.
            foreach (Match m in Regex.Matches(sql, @"INSERT INTO (\w+) \(([^)]*)\) VALUES \(((?:'(?:[^']|'')*'|[^')])*)\);"))
            {
                var columns = m.Groups[2].Value.Split(',').Select(c => c.Trim()).ToList();
                // Splits the values into quoted strings, unescaping doubled quotes, and bare
                // tokens up to the next comma: ('It''s', 5, NULL) gives It's, 5 and NULL, the last
                // as text.
                var values = Regex.Matches(m.Groups[3].Value, @"'((?:[^']|'')*)'|([^,\s][^,]*)")
                    .Cast<Match>().Select(v => v.Groups[1].Success ? v.Groups[1].Value.Replace("''", "'") : v.Groups[2].Value.Trim()).ToList();
                // Keys ignore case, so lookups such as TYPE or Identifier match whatever case the
                // script uses; the table name is upper-cased, which is why callers pass MENUITEMS
                // and the like.
                var row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["_table"] = m.Groups[1].Value.ToUpperInvariant() };
                // Pairs columns and values by position and drops any surplus on either side; a row
                // that lacks a column then throws KeyNotFoundException where a test indexes it
                // directly.
                for (int i = 0; i < columns.Count && i < values.Count; i++) row[columns[i]] = values[i];
                rows.Add(row);
            }
            return rows;
        }

        static IEnumerable<string> Column(string table, string column)
            => Rows.Where(r => r["_table"] == table && r.ContainsKey(column)).Select(r => r[column]);

        /// <summary>
        /// Scans the Fly and framework source trees recursively plus App files at the Fly root
        /// (App*.cs takes App.xaml.cs) and returns group 1 of every match, deduplicated, so every
        /// pattern needs a first capture group.
        /// </summary>
        static IEnumerable<string> CodeMatches(string pattern, string extension = "*.cs")
            => Directory.GetFiles(Path.Combine(Root, "001_Fly", "src"), extension, SearchOption.AllDirectories)
                .Concat(Directory.GetFiles(Path.Combine(Root, "002_privemexframework", "src"), extension, SearchOption.AllDirectories))
                .Concat(Directory.GetFiles(Path.Combine(Root, "001_Fly"), "App" + extension))
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), pattern).Cast<Match>().Select(m => m.Groups[1].Value)).Distinct();

        /// <summary>The root element of a XAML file of the Fly project, without its prefix ("" when the file is missing).</summary>
        static string XamlRoot(string path)
        {
            string file = Path.Combine(Root, "001_Fly", path + ".xaml");
            if (!File.Exists(file)) return "";
            // Drops comments and the XML declaration first so the first remaining tag is the root;
            // group 1 skips any prefix, so <local:IdeaWindow ...> gives IdeaWindow.
            string xaml = Regex.Replace(File.ReadAllText(file), @"<!--.*?-->|<\?.*?\?>", "", RegexOptions.Singleline);
            return Regex.Match(xaml, @"<(?:\w+:)?(\w+)").Groups[1].Value;
        }

        [Fact]
        public void EveryMenuIdentifierTheCodeIndexesIsThere()
        {
            var items = new HashSet<string>(Column("MENUITEMS", "Identifier").Concat(Column("SUBMENUITEMS", "Identifier")));
            var menus = new HashSet<string>(Column("MENUS", "Identifier"));
            Assert.Empty(CodeMatches(@"_MenuItems\[""(\w+)""\]").Concat(CodeMatches(@"_MenuSeparators\[""(\w+)""\]")).Where(k => !items.Contains(k)));
            Assert.Empty(CodeMatches(@"_Menu\[""(\w+)""\]").Where(k => !menus.Contains(k)));
        }

        [Fact]
        public void EveryWindowRowOpensAWindowOfTheTree()
        {
            // The TypeIdentifier of a TYPE 1 row is a XAML path under the Fly folder without its
            // extension.
            var paths = Rows.Where(r => (r["_table"] == "MENUITEMS" || r["_table"] == "SUBMENUITEMS") && r["TYPE"] == "1").Select(r => r["TYPEIDENTIFIER"]);
            Assert.Empty(paths.Where(p => XamlRoot(p) != "IdeaMdiChild")); // the menu casts what it loads to IdeaMdiChild
            var browsers = new HashSet<string>(Column("BROWSERS", "Identifier"));
            Assert.Empty(Rows.Where(r => r["_table"] == "MENUITEMS" && r["TYPE"] == "2").Select(r => r["TYPEIDENTIFIER"]).Where(b => !browsers.Contains(b)));
        }

        [Fact]
        public void EveryBrowserEditWindowAndButtonTargetIsThere()
        {
            Assert.Empty(Column("BROWSERS", "AddEditWindow").Where(p => p.Length > 0 && XamlRoot(p) != "IdeaWindow")); // IdeaBrowser casts it to IdeaWindow
            var browsers = new HashSet<string>(Column("BROWSERS", "Identifier"));
            Assert.Empty(Column("BROWSERBUTTONS", "BrowserID").Where(b => !browsers.Contains(b)));
            // Takes each path a button's code loads through LoadComponent, without its .xaml
            // extension; the NotEmpty check keeps a regex that finds nothing from passing
            // silently.
            var targets = Column("BROWSERBUTTONS", "ButtonCode").SelectMany(c => Regex.Matches(c, @"LoadComponent\(new Uri\(""([^""]+)\.xaml""").Cast<Match>()).Select(m => m.Groups[1].Value).ToList();
            Assert.NotEmpty(targets);
            Assert.Empty(targets.Where(p => XamlRoot(p).Length == 0));
        }

        [Fact]
        public void EveryBrowserAPickerNamesIsThereAndEveryTableBrowserHasItsForm()
        {
            var browsers = Rows.Where(r => r["_table"] == "BROWSERS").ToList();
            var identifiers = new HashSet<string>(browsers.Select(r => r["Identifier"]));
            var named = CodeMatches(@"_BrowserIdentifier\s*=\s*""([^""]+)""").Concat(CodeMatches(@"_BrowserIdentifier\s*=\s*""([^""]+)""", "*.xaml")).ToList();
            Assert.NotEmpty(named);
            Assert.Empty(named.Where(b => !identifiers.Contains(b)));
            // IdeaBrowser adds and edits a table's rows through AddEditWindow, else through the BrowserDataXaml form; a row without
            // a table only gives the headers of a table the code hands the picker (_DataTableToUseOnTheFly).
            Assert.Empty(browsers.Where(r => r["TableName"].Length > 0 && r["BrowserDataXaml"].Trim().Length == 0 && XamlRoot(r["AddEditWindow"]) != "IdeaWindow")
                .Select(r => r["Identifier"]));
        }

        [Fact]
        public void EveryTitleTheCodeLooksUpIsAWindowTitle()
        {
            // IsLoadedAlready(Translate("x")) and IsLoadedAlready("x".Translate()) find the window that sets Title = Translate("x");
            // IsLoadedAlready("x") finds the one whose XAML says Title="x".
            var set = new HashSet<string>(CodeMatches(@"Title\s*=\s*(?:TranslateExtension\.)?Translate\(""([^""]+)""\)").Concat(CodeMatches(@"^<[^>]*\sTitle=""([^""]+)""", "*.xaml")));
            var wanted = CodeMatches(@"IsLoadedAlready\(\s*(?:TranslateExtension\.)?Translate\(""([^""]+)""\)")
                .Concat(CodeMatches(@"IsLoadedAlready\(\s*""([^""]+)""(?:\.Translate\(\))?\s*[,)]"));
            Assert.Empty(wanted.Where(k => !set.Contains(k)));
        }

        [Fact]
        public void EveryTranslatedKeyHasBothTexts()
        {
            // ToDictionary throws on a repeated Key, so a duplicated translation row fails this
            // test.
            var texts = Rows.Where(r => r["_table"] == "TRANSLATIONS").ToDictionary(r => r["Key"], r => r);
            var keys = CodeMatches(@"Translate\(""([^""\\]+)""\)").Concat(CodeMatches(@"""([^""\\]+)""\.Translate\(\)"))
                .Concat(Column("MENUS", "NAME")).Concat(Column("MENUITEMS", "NAME"))
                .Concat(Column("BROWSERS", "Title")).Concat(Column("BROWSERS", "ColumnsTitlesList").SelectMany(t => t.Split('|')))
                .Concat(Captions());
            // Keys without any letter, such as numbers or symbols, and HighLight are exempt; every
            // other key needs non-empty English and Arabic texts.
            Assert.Empty(keys.Where(k => k.Any(char.IsLetter) && k != "HighLight").Where(k => !texts.ContainsKey(k) || texts[k]["English"].Length == 0 || texts[k]["Arabic"].Length == 0));
        }

        /// <summary>Literal captions the framework translates: a grid column's (first argument of _AddColumn, _AddCalculatedColumn,
        /// _AddCheckBoxColumn), a selection window's title (second argument of IdeaMessage.Selector, but for a browser identifier)
        /// and column list, a report's column list (ShowReport / showReport, inline or in a variable; * and # are marks) and title.</summary>
        static IEnumerable<string> Captions()
        {
            // In the third pattern the named group v is numbered after the unnamed one, so group
            // 1, which CodeMatches returns, is the brace contents; its lookahead ties the variable
            // to a later ShowReport call in the same file.
            var lists = CodeMatches(@"\.Selector\([^;{]*?\bnew\b[^{;]*\{([^}]*)\}")
                .Concat(CodeMatches(@"[Ss]howReport\(\s*(?:""[^""]*""\s*,\s*""[^""]*""\s*,\s*)?\bnew\b[^{;]*\{([^}]*)\}"))
                .Concat(CodeMatches(@"(?<v>\w+)\s*=\s*new\b[^{;]*\{([^}]*)\}(?=[\s\S]*?[Ss]howReport\(\s*\k<v>\b)"));
            // Literals holding a backslash are not matched by these patterns; a list item written
            // as *Total# is checked as Total.
            return CodeMatches(@"_Add(?:Calculated|CheckBox)?Column\(\s*(?:caption:\s*)?""([^""\\]+)""")
                .Concat(CodeMatches(@"(?m)^(?!\s*//)[^\n]*?\.Selector\((?!\s*IdeaSettings\.MasterDataSource\b)[^,()]*(?:\([^()]*\))?[^,()]*,\s*""([^""\\]+)"""))
                .Concat(CodeMatches(@"[Ss]howReport\(\s*""[^""]*""\s*,\s*""([^""\\]+)"""))
                .Concat(lists.SelectMany(l => Regex.Matches(l, @"""([^""\\]*)""").Cast<Match>().Select(m => m.Groups[1].Value.Replace("*", "").Replace("#", ""))));
        }
    }
}
