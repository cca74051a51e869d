/*
 * Loads button definitions from a local SQLite store, builds a WPF Button from each row's XAML,
 * and compiles every row's C# body into one generated class. Load reads the BrowserButtons rows
 * once. In that pass it fills BrowserButtonsArray and a source buffer; after all rows are read,
 * the buffer is wrapped in SourceTemplate and compiled. The compiled public methods are then
 * matched back to the entries by name. The dictionary is static, so entries from an earlier Load
 * stay in place.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;
using System.Data;
using System.IO;
using System.Windows;

namespace Privemex.Framework
{
    public static class IdeaBrowserButtons
    {
        static IdeaDataSourceClass datasrc = new IdeaDataSourceClass
        {
            SqliteDbPath = @".\" + Engines.GetApplicationName + ".loader",
            DatabaseType = DatabaseTypesEnum.Sqlite
        };

        public static Dictionary<string, BrowserButtonInfo> BrowserButtonsArray
            = new Dictionary<string, BrowserButtonInfo>();

        /// <summary>
        /// Placeholders are filled with string.Replace because the template's literal braces would
        /// break string.Format. The method is named after the row's ButtonIdentifer, so that value
        /// must be a valid C# identifier.
        /// </summary>
        static string MethodTemplate = @"public static void {0} (DataRow SelectedRow)
        {
            {1}
        }";

        static string SourceTemplate = @"using Privemex.Framework;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;

namespace Privemex.Controles
{
    public class ButtonsForBrowser 
    {
{0}
    }
}";

        public static void Load()
        {
            bool connected;
            var ado = new IdeaAdo(datasrc, out connected, false, false, 10);
            // This ordering decides which row wins when identifiers repeat, since only the first
            // is kept.
            var dt = ado.FindDataTable("select * from BrowserButtons Order By Tarteeb, ID ASC", false);

            var sb = new System.Text.StringBuilder();

            foreach (DataRow row in dt.Rows)
            {
                var ButtonIdentifer = row["ButtonIdentifer"].ToString();
                // Identifiers already present, whether from an earlier row or an earlier Load, are
                // skipped, so their code is not recompiled and their existing Method stays.
                if (BrowserButtonsArray.ContainsKey(ButtonIdentifer) == false)
                {
                    var ButtonCode = row["ButtonCode"].ToString();
                    // Adds the WPF presentation namespace to the opening Button tag so XamlReader
                    // can resolve the element.
                    var ButtonXaml = row["ButtonXaml"].ToString()
                                        .Replace("<Button ", "<Button xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
                    var BrowserID = row["BrowserID"].ToString();
                    sb.AppendLine(MethodTemplate.Replace("{0}", ButtonIdentifer)
                        .Replace("{1}", ButtonCode));
                        
                    

                    var button = (Button)XamlReader.Load(
                        new XmlTextReader(new StringReader(ButtonXaml)));

                    var info = new BrowserButtonInfo();
                    info.Identifer = ButtonIdentifer;
                    info.BrowserID = BrowserID;
                    info.Button = button;

                    BrowserButtonsArray.Add(info.Identifer, info);
                }
            }


            CSharpCodeProvider codeProvider = new CSharpCodeProvider();
            CompilerParameters compilerParams = new CompilerParameters()
            {
                GenerateInMemory = false,
                GenerateExecutable = false,
            };

            // Every non-dynamic loaded assembly is referenced so generated code can use host
            // types. Dynamic assemblies and any whose Location throws are skipped.
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < assemblies.Length; i++)
            {
                try
                {
                    var a = assemblies[i];
                    if (a.IsDynamic)
                    {
                        continue;
                    }
                    compilerParams.ReferencedAssemblies.Add(a.Location);
                }
                catch (Exception error)
                {

                }
            }

            compilerParams.ReferencedAssemblies.Add("Privemex.Framework.dll");

            var source = SourceTemplate.Replace("{0}", sb.ToString());

            CompilerResults results = codeProvider.CompileAssemblyFromSource(compilerParams, source);
            if (results.Errors.Count != 0)
            {
                // CompilerError.Line is 1-based within the generated source; 0 shows no source
                // text.
                var sourceLines = source.Split(new string[] { "\n" }, StringSplitOptions.None);
                var errorLine = results.Errors[0].Line;
                MessageBox.Show($"BrowserButtons error in the following line:\n\n{(errorLine > 0 ? sourceLines[errorLine-1].Trim() : string.Empty)}\n\n{results.Errors[0]}");
                // Errors also holds warnings; with only warnings the box is shown but loading
                // continues.
                if (results.Errors.HasErrors)
                    return;
            }
            Assembly dllAssembly = results.CompiledAssembly;
            var buttonsType = dllAssembly.CreateInstance("Privemex.Controles.ButtonsForBrowser", true).GetType();
            // GetMethods includes inherited methods such as ToString; only names matching a
            // dictionary key are bound.
            foreach (MethodInfo method in buttonsType.GetMethods())
            {
                if (BrowserButtonsArray.ContainsKey(method.Name))
                {
                    BrowserButtonsArray[method.Name].Method = method;
                }
            }
        }

        public class BrowserButtonInfo
        {
            public string Identifer;
            public Button Button;
            public string BrowserID;
            public int tarteeb = 0;
            public MethodInfo Method;
        }
    }


}
