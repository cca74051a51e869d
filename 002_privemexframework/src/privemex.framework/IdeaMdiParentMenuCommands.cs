/*
 * Builds menu command methods at run time from C# method bodies stored in a local SQLite loader
 * database and compiles them into one assembly. Load reads code-type rows from menuitems and
 * submenuitems, wraps each body in a static method named after its Identifier, and records a
 * CommandInfo per identifier in MenusCommandsArray. After compilation, each generated method's
 * MethodInfo is attached to its entry, so Load must run before any code invokes a command's
 * Method.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.Text;

namespace Privemex.Framework
{
    /// <summary>
    /// Helper Class to work with DatabaseMdiComamnds imported from design
    /// DatabaseMdiCommands will call Methods from the current compiled project only
    /// To Import Methods call MdiParentMenuCommands.Load() before calling MdiParentMenuCommands Methods
    /// </summary>
    public static class IdeaMdiParentMenuCommands
    {
        /// <summary>
        /// Per-command record; Load fills Identifer and Method, and leaves Menu unset.
        /// </summary>
        public class CommandInfo
        {
            public string Identifer;
            public MethodInfo Method;
            public MenuItem Menu;
        }
        /// <summary>
        /// Keyed by Identifier; entries are added before compilation, so their Method stays null if
        /// compilation fails.
        /// </summary>
        public static Dictionary<string, CommandInfo> MenusCommandsArray = new Dictionary<string, CommandInfo>();

        /// <summary>
        /// The loader database file is named after the application and sits in the working
        /// directory.
        /// </summary>
        private static IdeaDataSourceClass datasrc = new IdeaDataSourceClass
        {
            SqliteDbPath = ".\\" + Engines.GetApplicationName + ".loader",
            DatabaseType = DatabaseTypesEnum.Sqlite
        };
        /// <summary>
        /// Filled with string.Replace rather than string.Format because the template contains
        /// literal braces.
        /// </summary>
        private static string MethodTemplate = "public static void {0} (MenuItem menuItem = null)\r\n        {\r\n            {1}\r\n        }";
        private static string SourceTemplate =
        @"using Privemex.Framework;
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
using System.Windows.Threading;
using System.Xml;

namespace Privemex.Controls
{
    public class MdiParentMenuCommands
    {
{0}
    }
}";
        public static void Load()
        {
            bool IsSuccessful;
            IdeaAdo Ado = new IdeaAdo(datasrc, out IsSuccessful, false, false, 10);
            // Methodlist contains now an array of our Retreived menu item Methods
            DataTable MethodList = Ado.FindDataTable(
                "select * from menuitems where type = " + (int)MenuTypes.Code +
                " and Identifier Is Not Null and Identifier !='' and TYPEIDENTIFIER Is Not Null and TYPEIDENTIFIER !=''", false);
            DataTable SubMethodList = Ado.FindDataTable(
                "select * from SUBMENUITEMS where type = " + (int)MenuTypes.Code +
                " and Identifier Is Not Null and Identifier !='' and TYPEIDENTIFIER Is Not Null and TYPEIDENTIFIER !=''", false);
            StringBuilder MethodsToBeLoad = new StringBuilder();

            // Identifiers already present, from an earlier Load or from menuitems, are skipped, so
            // a submenu row with the same Identifier as a menu row is ignored.
            foreach (DataRow rw in MethodList.Rows)
            {
                string ID = rw["Identifier"].ToString();
                if (!MenusCommandsArray.ContainsKey(ID))
                {
                    string methodBody = rw["TYPEIDENTIFIER"].ToString();
                    MethodsToBeLoad.AppendLine(MethodTemplate.Replace("{0}", ID).Replace("{1}", methodBody));
                    CommandInfo cmdinfo = new CommandInfo();
                    cmdinfo.Identifer = ID;
                    MenusCommandsArray.Add(cmdinfo.Identifer, cmdinfo);
                }
            }

            foreach (DataRow rw in SubMethodList.Rows)
            {
                string ID = rw["Identifier"].ToString();
                if (!MenusCommandsArray.ContainsKey(ID))
                {
                    string methodBody = rw["TYPEIDENTIFIER"].ToString();
                    MethodsToBeLoad.AppendLine(MethodTemplate.Replace("{0}", ID).Replace("{1}", methodBody));
                    CommandInfo cmdinfo = new CommandInfo();
                    cmdinfo.Identifer = ID;
                    MenusCommandsArray.Add(cmdinfo.Identifer, cmdinfo);
                }
            }
            // Compile the code of methods 
            var compiler = new CSharpCodeProvider();
            // GenerateInMemory is false, so the assembly is written to a file on disk.
            var parameters = new CompilerParameters { GenerateInMemory = false, GenerateExecutable = false };
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            // Every loaded assembly is referenced by its location; dynamic ones have none and
            // throw, and the empty catch skips them.
            foreach (var assembly in assemblies)
            {
                try
                {
                    parameters.ReferencedAssemblies.Add(assembly.Location);
                }
                catch
                {
                    //Dynamic assemblies can't be used.
                }
            }
            parameters.ReferencedAssemblies.Add("Privemex.Framework.dll");
            string code = SourceTemplate.Replace("{0}", MethodsToBeLoad.ToString());

            CompilerResults results = compiler.CompileAssemblyFromSource(parameters, new[] { code });
            // Errors also holds warnings, so every entry is shown, but only real errors stop Load.
            if (results.Errors.Count != 0)
            {
                foreach (var err in results.Errors)
                    MessageBox.Show(err.ToString());
            }
            if (results.Errors.HasErrors)
                return;

            // An instance is created only to reach the type; GetMethods also returns object's
            // members, and only names found in the dictionary are linked.
            foreach (MethodInfo method in results.CompiledAssembly.CreateInstance("Privemex.Controls.MdiParentMenuCommands", true).GetType().GetMethods())
            {
                if (MenusCommandsArray.ContainsKey(method.Name))
                {
                    MenusCommandsArray[method.Name].Method = method;
                }
            }
        }
    }
}
