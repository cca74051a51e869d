/*
 * Extends the DataGrid text column. Display cells are vertically centred TextBlocks with no cell
 * border. Editing cells are IdeaTextbox controls whose input rule follows colDataType and whose
 * text goes through the column's own Binding. The header is not a template but a Grid element that
 * Create parses from XAML each time Title, Alignment or TextWrapping changes. The TextWrapping
 * setter then searches that Grid with FindVisualChildren to set the wrapping on its TextBlock.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Linq;
using System.IO;
using System.Xml;
using System.Windows.Markup;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Data;
using System.Security;

namespace Privemex.Framework
{
    public class IdeaTextColumn : DataGridTextColumn, IdeaCustomControle
    {
        private string _header = "";
        private TextAlignment _Alignment = TextAlignment.Center;
        private TextWrapping _TextWrapping = TextWrapping.NoWrap;

        public string Title
        {
            get { return _header; }
            set
            {
                _header = value;
                // Incase we aren't using a DataTemplate, add the content as the column header
                Header = value;

                // Replaces the plain string just assigned with the parsed Grid, so the header ends
                // up as a visual element holding the text.
                Header = Create(typeof(TextBlock), Title, Alignment);

            }
        }
        public TextAlignment Alignment
        {
            get { return _Alignment; }
            set
            {
                _Alignment = value;
                // Rebuilds the header with the current Title, so Alignment can be set before or
                // after it.
                Header = Create(typeof(TextBlock), Title, Alignment);

            }
        }
        public TextWrapping TextWrapping
        {
            get { return _TextWrapping; }
            set
            {
                _TextWrapping = value;

                // Starts from a fresh Grid built from the stored title and alignment, changes only
                // the wrapping of its TextBlock, then installs it as the header.
                Grid tblock = Create(typeof(TextBlock), _header, _Alignment);

                this.FindVisualChildren<TextBlock>(tblock).FirstOrDefault().TextWrapping = _TextWrapping;

                Header = tblock;
            }
        }
        public int BeginStretchWidth { get; set; }
        public string dbColumnName { get; set; }
        public string dbTableName { get; set; }
        public bool isInitiallyEditable { get; set; }
        public string columnIdentifier { get; set; }
        public ColumnType columnType { get; set; }

        public bool Stretch { get; set; }
        public string CalculationString { get; set; }
        public ColumnDataTypesEnum colDataType { get; set; }
        public object DefaultValue { get; set; }
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            TextBlock textBlock = (TextBlock)base.GenerateElement(cell, dataItem);

            textBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;

            cell.BorderThickness = new Thickness(0);


            return textBlock;
        }


        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            // Replaces the base editing TextBox with an IdeaTextbox that has all three of its
            // flags turned off.
            IdeaTextbox textBox = new IdeaTextbox()
            {
                _ArrowKeysMovesFocus = false,
                _ReturnKeyMovesFocus = false,
                _DontMoveIfNotVaildated = false
            };

            // Stretch alignment together with an automatic Height (NaN) lets the box fill the
            // cell. The font is copied from the cell so editing text matches displayed text. The
            // text is always centred, whatever Alignment holds, because that property only shapes
            // the header.
            textBox.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            textBox.TextAlignment = System.Windows.TextAlignment.Center;
            textBox.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            textBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            textBox.Height = Double.NaN;
            textBox.FontSize = cell.FontSize;
            textBox.FontWeight = cell.FontWeight;
            textBox.FontFamily = cell.FontFamily;
            // Chooses the validation rule from the column's data type; for example, expiryDate
            // gives dateTime_mm_yyyy. Any value not listed leaves _Rule as IdeaTextbox set it.
            switch (colDataType)
            {
                case ColumnDataTypesEnum.doubleNumber:

                    textBox._Rule = RulesEnum.numbers_Double;

                    break;
                case ColumnDataTypesEnum.expiryDate:

                    textBox._Rule = RulesEnum.dateTime_mm_yyyy;


                    break;
                case ColumnDataTypesEnum.simpleDate:

                    textBox._Rule = RulesEnum.dateTime_dd_mm_yyyy;

                   
                    break;
                case ColumnDataTypesEnum.intNumber:

                    textBox._Rule = RulesEnum.numbers_Int;

                    break;
                case ColumnDataTypesEnum.String:

                    textBox._Rule = RulesEnum.String;

                    break;
                case ColumnDataTypesEnum.longInt:

                    textBox._Rule = RulesEnum.numbers_Long;
                    break;
                default:
                    break;
            }
            // Reusing the column's Binding makes edits write back to the same source that the
            // display TextBlock reads.
            textBox.SetBinding(TextBox.TextProperty, Binding);



            return textBox;
        }

        /// <summary>
        /// Uses the same XAML approach as a header template, but the root is the Grid itself and
        /// the TextBlock inside it is named tblock. The title is escaped so characters such as
        /// &amp; or &lt; still parse.
        /// </summary>
        Grid Create(Type type, string text, TextAlignment aligment)
        {
            var xaml = @"
                  <Grid xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""   xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" HorizontalAlignment=""{Binding Path=HorizontalAlignment, RelativeSource={RelativeSource FindAncestor, AncestorType={x:Type ContentPresenter}}, Mode=OneWayToSource}"" >
                        <" + type.Name + " x:Name='tblock' TextAlignment=\"" + aligment.ToString() + "\" TextWrapping=\"Wrap\"  Text=\"" + SecurityElement.Escape(text) + "\"/> \r\n                  </Grid>\r\n              ";

            return XamlReader.Load(XmlReader.Create(new StringReader(xaml))) as Grid;
        }
        /// <summary>
        /// Depth-first search that yields each match before its descendants and walks every branch.
        /// A null start yields nothing, and matching children are still searched, so nested matches
        /// are returned too.
        /// </summary>
        IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }



    }
}
