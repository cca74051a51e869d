/*
 * Defines attached properties that let any DependencyObject, typically an element in XAML, carry
 * database-mapping metadata. The metadata covers source table and column, field role, database and
 * grid column names, an identifier, and required and unique flags. Each property is registered
 * with RegisterAttached under owner IdeaField, so the values live on the target element. The
 * static Get/Set pair beside each property is how code reads or writes that value on an element.
 */
using System.Windows;


namespace Privemex.Framework
{
    /// <summary>
    /// All members are static, so no instance of this class is needed to tag an element.
    /// </summary>
    public class IdeaField : DependencyObject
    {
        /// <summary>
        /// Role a tagged element plays, stored through FieldTypeProperty; an element never tagged
        /// reads back as None.
        /// </summary>
        public enum FieldType
        {
            None,
            DBElemnt,
            Header,
            Total,
            NewButton,
            ExitButton,
            SearchButton,
            F2SearchButton,
            EditButton


        }


        /// <summary>
        /// The default is string.Empty, so reading an untagged element gives an empty string rather
        /// than null, unless null was set explicitly.
        /// </summary>
        public static readonly DependencyProperty LoadedFromTableNameProperty =
        DependencyProperty.RegisterAttached("LoadedFromTableName",
        typeof(string), typeof(IdeaField), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The registration fixes the value type to string, so SetValue rejects other types and
        /// this cast only sees strings or null.
        /// </summary>
        public static string GetLoadedFromTableName(DependencyObject obj)
        {
            return (string)obj.GetValue(LoadedFromTableNameProperty);
        }
        public static void SetLoadedFromTableName(DependencyObject obj, string value)
        {
            obj.SetValue(LoadedFromTableNameProperty, value);
        }

        /// <summary>
        /// Same shape as the table-name property: a string, empty by default; test for an empty
        /// string, not null, to detect an unset value.
        /// </summary>
        public static readonly DependencyProperty LoadedFromColumnName =
        DependencyProperty.RegisterAttached("LoadedFromColumnName",
        typeof(string), typeof(IdeaField), new PropertyMetadata(string.Empty));

        public static string GetLoadedFromColumnName(DependencyObject obj)
        {
            return (string)obj.GetValue(LoadedFromColumnName);
        }
        public static void SetLoadedFromColumnName(DependencyObject obj, string value)
        {
            obj.SetValue(LoadedFromColumnName, value);
        }

        /// <summary>
        /// The default is FieldType.None, and the registered type is the enum, so the unboxing cast
        /// in GetFieldType always has a FieldType to unbox.
        /// </summary>
        public static readonly DependencyProperty FieldTypeProperty =
                    DependencyProperty.RegisterAttached("FieldType",
                    typeof(FieldType), typeof(IdeaField), new PropertyMetadata(FieldType.None));
        public static FieldType GetFieldType(DependencyObject obj)
        {
            return (FieldType)obj.GetValue(FieldTypeProperty);
        }
        public static void SetFieldType(DependencyObject obj, FieldType value)
        {
            obj.SetValue(FieldTypeProperty, value);
        }

        /// <summary>
        /// Another string tag, empty by default; the getter returns it as stored, with no trimming
        /// or case change.
        /// </summary>
        public static readonly DependencyProperty DbColumnNameProperty =
                           DependencyProperty.RegisterAttached("DbColumnName",
                           typeof(string), typeof(IdeaField), new PropertyMetadata(string.Empty));
        public static string GetDbColumnName(DependencyObject obj)
        {
            return (string)obj.GetValue(DbColumnNameProperty);
        }
        public static void SetDbColumnName(DependencyObject obj, string value)
        {
            obj.SetValue(DbColumnNameProperty, value);
        }


        /// <summary>
        /// The registered name and both accessors keep the lower-case spelling, so XAML must write
        /// it exactly as IdeaField.foreignkeyName.
        /// </summary>
        public static readonly DependencyProperty foreignkeyNameProperty =
                           DependencyProperty.RegisterAttached("foreignkeyName",
                           typeof(string), typeof(IdeaField), new PropertyMetadata(string.Empty));
        public static string GetforeignkeyName(DependencyObject obj)
        {
            return (string)obj.GetValue(foreignkeyNameProperty);
        }
        public static void SetforeignkeyName(DependencyObject obj, string value)
        {
            obj.SetValue(foreignkeyNameProperty, value);
        }


        /// <summary>
        /// String tag for the table name, empty by default like the column-name tags above.
        /// </summary>
        public static readonly DependencyProperty DbTableNameProperty =
                    DependencyProperty.RegisterAttached("DbTableName",
                    typeof(string), typeof(IdeaField), new PropertyMetadata(string.Empty));
        public static string GetDbTableName(DependencyObject obj)
        {
            return (string)obj.GetValue(DbTableNameProperty);
        }
        public static void SetDbTableName(DependencyObject obj, string value)
        {
            obj.SetValue(DbTableNameProperty, value);
        }

        /// <summary>
        /// String identifier tag, empty by default; nothing here enforces that values differ
        /// between elements.
        /// </summary>
        public static readonly DependencyProperty IdentifierProperty =
                            DependencyProperty.RegisterAttached("Identifier",
                            typeof(string), typeof(IdeaField), new PropertyMetadata(string.Empty));
        public static string GetIdentifier(DependencyObject obj)
        {
            return (string)obj.GetValue(IdentifierProperty);
        }
        public static void SetIdentifier(DependencyObject obj, string value)
        {
            obj.SetValue(IdentifierProperty, value);
        }


        /// <summary>
        /// String tag naming a grid column, empty by default, kept separate from DbColumnName so
        /// the two can differ.
        /// </summary>
        public static readonly DependencyProperty GridColumnNameProperty =
                            DependencyProperty.RegisterAttached("GridColumnName",
                            typeof(string), typeof(IdeaField), new PropertyMetadata(string.Empty));
        public static string GetGridColumnName(DependencyObject obj)
        {
            return (string)obj.GetValue(GridColumnNameProperty);
        }
        public static void SetGridColumnName(DependencyObject obj, string value)
        {
            obj.SetValue(GridColumnNameProperty, value);
        }



        /// <summary>
        /// The registered type is bool and the default is false, so GetRequired never meets null
        /// when unboxing.
        /// </summary>
        public static readonly DependencyProperty RequiredProperty =
                DependencyProperty.RegisterAttached("Required",
                typeof(bool), typeof(IdeaField), new PropertyMetadata(false));
        public static bool GetRequired(DependencyObject obj)
        {
            return (bool)obj.GetValue(RequiredProperty);
        }
        public static void SetRequired(DependencyObject obj, bool value)
        {
            obj.SetValue(RequiredProperty, value);
        }


        /// <summary>
        /// The registered name keeps this spelling, so XAML must use IdeaField.Uniqe; it defaults
        /// to false like Required.
        /// </summary>
        public static readonly DependencyProperty UniqeProperty =
        DependencyProperty.RegisterAttached("Uniqe",
        typeof(bool), typeof(IdeaField), new PropertyMetadata(false));
        public static bool GetUniqe(DependencyObject obj)
        {
            return (bool)obj.GetValue(UniqeProperty);
        }
        public static void SetUniqe(DependencyObject obj, bool value)
        {
            obj.SetValue(UniqeProperty, value);
        }


    }
}
