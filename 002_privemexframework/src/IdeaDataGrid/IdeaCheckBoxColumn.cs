/*
 * Extends the DataGrid checkbox column so its cells use the "CoulmnCheack" style, sit vertically
 * centred with no cell border, and ignore mouse presses unless isclickable is true. The header is
 * rebuilt by Create from Title and Alignment whenever either is set. Each setter reads the other's
 * current value, so they may be assigned in any order.
 */
using System.Windows.Controls;
using System.Windows;
using System;
using System.Xml;
using System.IO;
using System.Windows.Markup;
using System.Windows.Input;
using System.Security;

namespace Privemex.Framework
{
    public class IdeaCheckBoxColumn : DataGridCheckBoxColumn, IdeaCustomControle
    {
        private string _header = "";
        private TextAlignment _Alignment = TextAlignment.Center;

        /// <summary>
        /// Public field that stays false unless set, so by default every mouse press on a display
        /// checkbox is swallowed in CheckBox_PreviewMouseDown.
        /// </summary>
        public bool isclickable;

        /// <summary>
        /// Called by the grid for each display cell. It hooks the preview handler on every
        /// generated checkbox and turns off focus so keyboard navigation skips it. FindResource
        /// throws if the style key is not found up the resource tree.
        /// </summary>
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            CheckBox checkBox = (CheckBox)base.GenerateElement(cell, dataItem);
            checkBox.Focusable = false;
            checkBox.PreviewMouseDown += CheckBox_PreviewMouseDown;
            checkBox.VerticalAlignment = VerticalAlignment.Center;
            checkBox.Style = (System.Windows.Style)checkBox.FindResource(
                  "CoulmnCheack");

            cell.BorderThickness = new Thickness(0);


            return checkBox;
        }

        /// <summary>
        /// Marking the tunnelling preview event as handled stops the press before the checkbox's
        /// own mouse handling, so the value does not toggle.
        /// </summary>
        private void CheckBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!isclickable)
            {
                e.Handled = true;
 
            }
        
        }

        /// <summary>
        /// Editing cells get the same styled checkbox from the base display generator, but without
        /// the preview guard or the focus change.
        /// </summary>
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            CheckBox checkBox = (CheckBox)base.GenerateElement(cell, dataItem);

            checkBox.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            checkBox.Style = (System.Windows.Style)checkBox.FindResource(
                  "CoulmnCheack");

            cell.BorderThickness = new Thickness(0);

            return checkBox;
        }
        public string Title
        {
            get { return _header; }
            set
            {
                _header = value;
                // Incase we aren't using a DataTemplate, add the content as the column header
                Header = value;

                HeaderTemplate = Create(typeof(TextBlock), Title, Alignment);
            }
        }
        public TextAlignment Alignment
        {
            get { return _Alignment; }
            set
            {
                _Alignment = value;

                HeaderTemplate = Create(typeof(TextBlock), Title, Alignment);
            }
        }
        public string dbColumnName { get; set; }
        public string dbTableName { get; set; }
        public bool isInitiallyEditable { get; set; }
        public string columnIdentifier { get; set; }
        public int BeginStretchWidth { get; set; }
        public bool Stretch { get; set; }
        public ColumnDataTypesEnum colDataType { get; set; }
        public ColumnType columnType { get; set; }
        public string CalculationString { get; set; }

        /// <summary>
        /// SecurityElement.Escape makes the title XML-safe, so "A &amp; B" becomes "A &amp;amp; B"
        /// and still parses. The Grid pushes its own HorizontalAlignment, Stretch by default, onto
        /// the enclosing ContentPresenter through a OneWayToSource binding, so the header spans the
        /// column and TextAlignment has room to act.
        /// </summary>
        DataTemplate Create(Type type, string text, TextAlignment aligment)
        {
            var xaml = @"<DataTemplate xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""   xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""> 
                  <Grid HorizontalAlignment=""{Binding Path=HorizontalAlignment, RelativeSource={RelativeSource FindAncestor, AncestorType={x:Type ContentPresenter}}, Mode=OneWayToSource}"" >
                        <" + type.Name + "  TextAlignment=\"" + aligment.ToString() + "\" TextWrapping=\"Wrap\"  Text=\"" + SecurityElement.Escape(text) + "\"/> \r\n                  </Grid>\r\n              </DataTemplate>";

            return XamlReader.Load(XmlReader.Create(new StringReader(xaml))) as DataTemplate;
        }


    }
}
