using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace Privemex.Framework
{
    public delegate void MessageReceivedEventHandler(object sender, MessageReceivedEventArgs e);
    public delegate void AnnounceReceivedEventHandler(object sender, AnnounceReceivedEventArgs e);
    public delegate void InstructionReceivedEventHandler(string operation);

    /// <summary>A record that IdeaBrowser, SelectorWindow and IdeaSelectorControl can list.</summary>
    public interface IBrowserable
    {
        int Id { get; set; }
        string Name { get; set; }
        bool IsActive { get; set; }
    }

    /// <summary>A window that adds or edits one record of an IdeaBrowser.</summary>
    public interface IBrowserDataWindow
    {
        IdeaBrowser _BrowserRef { set; }
        int _Id { set; }
        bool _Load();
    }

    /// <summary>A grid column of the framework, found by its identifier or its kind.</summary>
    public interface IdeaCustomControle
    {
        string columnIdentifier { get; set; }
        ColumnType columnType { get; set; }
        bool isInitiallyEditable { get; set; }
        bool Stretch { get; set; }
        int BeginStretchWidth { get; set; }
    }

    /// <summary>Everything IdeaBrowser needs to show one browser (one BROWSERS row of the loader).</summary>
    public class BrowserObject
    {
        public string Identifier;
        public string Title;
        public IdeaDataSourceClass DataSource;
        public List<string> HeaderCaptions;
        public List<TextAlignment> ColumnsAlignment;
        public string TableName;
        public string BrowserDataTableName;
        public List<string> SelectedColumns;
        public string WhereClause;
        public int IdIndex;
        public string BrowserDataXaml;
        public string BrowserDataCode;
        public int BrowserDataWidth = 500;
        public string IsActiveColumnName = "IsActive";
        public string SearchColumnName = "Name";
        public List<string> NotToDeleteWhen;
        public List<string> ExtraRowsFromOtherTablesToBeDeleted;
        public string OtherSQL;
        public List<string> BarracudaTablesExcludedFromCache;
        public string BarracudaOrderByClauseAfterUpdate;
        public bool HideID;
        public string AddEditWindow;
    }

    /// <summary>The main table of a printed template and the identifiers of its columns.</summary>
    public class TableDataClass
    {
        public string[] Identifiers { get; set; }
        public DataTable Data { get; set; }
    }

    /// <summary>Rows printed under a main-table row whose column MainTableColumnIdentifier equals IdToFind.</summary>
    public class SubTableClass
    {
        public string MainTableColumnIdentifier { get; set; }
        public long IdToFind { get; set; }
        public string[] Identifiers { get; set; }
        public DataTable Data { get; set; }
    }

    /// <summary>One value printed on a label: what it is and its text.</summary>
    public class labelItems
    {
        public LabelItemType Type { get; set; }
        public string data { get; set; }
    }
}

namespace Privemex.Framework
{
    /// <summary>Time-outs that IdeaMessage.MessageBox takes by name: an error stays until the user closes it.</summary>
    public enum MessageTypes { ErrorOK = 0 }
}

namespace Privemex.Framework
{
    /// <summary>Seconds a passing notice stays on screen.</summary>
    public enum MessageBoxWindowTimeOut { shortTimeOut = 3 }
}
