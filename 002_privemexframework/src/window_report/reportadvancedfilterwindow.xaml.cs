/*
 * Lets the user build a report filter one column at a time and joins the choices into a single
 * where-clause string. Choosing a column shows the operators that fit its data type. Choosing an
 * operator shows either one value box or a from/to pair. Each box saves its text into that
 * column's ColumnInfo when it loses focus. Save then walks every column, turns each stored
 * operator and value into a condition, and joins the conditions with "and". Cancel leaves the
 * result empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;


namespace Privemex.Framework
{
    public partial class ReportAdvancedFilterWindow : IdeaWindow
    {
        /// <summary>
        /// Single-value box. It is created in Window_Loaded and is taken out of and put back into
        /// textBoxGrid each time an operator is picked.
        /// </summary>
        private IdeaTextbox whereBox = null;
        /// <summary>
        /// First box of a Between range. It is never added to the grid directly, only through
        /// panel, so it shows only while Between is the chosen operator.
        /// </summary>
        private IdeaTextbox fromBox = null;
        private IdeaTextbox toBox = null;
        /// <summary>
        /// Holds fromBox, a "To" label and toBox side by side for a Between range.
        /// </summary>
        private StackPanel panel;

        public ReportAdvancedFilterWindow()
        {
            InitializeComponent();
            Loaded += Window_Loaded;
            // The main window becomes the owner, so this dialog stays tied to the application's
            // main window.
            Owner = Application.Current.MainWindow;
        }

        /// <summary>
        /// Must be set before the window loads, because Window_Loaded binds the list to it. The
        /// operators and values the user enters are written back into these same ColumnInfo
        /// objects.
        /// </summary>
        public List<ColumnInfo> columns { get; set; }

        /// <summary>
        /// Read by the caller after the window closes. It is empty after Cancel, after a rejected
        /// number, or when no column has a usable filter.
        /// </summary>
        public string whereClause {get; private set;}


        /// <summary>
        /// The text boxes and panel must exist before SelectedIndex is set to 0, because that
        /// raises SelectionChanged, which sets their rules right away.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            whereBox = new IdeaTextbox();
            whereBox.LostFocus += TextBox_LostFocus;
            textBoxGrid.Children.Add(whereBox);
            whereBox.Visibility = Visibility.Hidden;

            fromBox = new IdeaTextbox();
            fromBox.LostFocus += fromBox_LostFocus;

            toBox = new IdeaTextbox();
            toBox.LostFocus += toBox_LostFocus;

            panel = new StackPanel();
            columnList.ItemsSource = columns;
            columnList.DisplayMemberPath = "Caption";
            columnList.SelectedIndex = 0;

            columnList.Focus();
        }

        /// <summary>
        /// Load existing where classes, display column captions, enable/disable operators
        /// </summary>
        private void columnList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Hides the boxes left over from the previous column until an operator is checked for
            // this one.
            whereBox.Visibility = Visibility.Hidden;
            panel.Visibility = Visibility.Hidden;

            var info = columnList.SelectedItem as ColumnInfo;
            if (info.DataType == typeof(string))
            {
                // A stored Operator is passed on so PopulateOperators can check it again. That
                // restores the saved filter when the user comes back to a column.
                PopulateOperators(true, string.IsNullOrEmpty(info.Operator) ? "" : info.Operator);
                // Only whereBox gets the string rule, since string columns offer no Between range.
                // Data types not matched below keep the rules from the column shown before.
                whereBox._Rule = RulesEnum.String;
            }
            else
            {
                PopulateOperators(false, string.IsNullOrEmpty(info.Operator) ? "" : info.Operator);
                if ((info.DataType == typeof(short)) || (info.DataType == typeof(int)))
                {
                    whereBox._Rule = RulesEnum.numbers_Int;
                    fromBox._Rule = RulesEnum.numbers_Int;
                    toBox._Rule = RulesEnum.numbers_Int;
                }
                else if(info.DataType == typeof(long))
                {
                    whereBox._Rule = RulesEnum.numbers_Long;
                    fromBox._Rule = RulesEnum.numbers_Long;
                    toBox._Rule = RulesEnum.numbers_Long;
                }
                else if ((info.DataType == typeof(double)) || (info.DataType == typeof(decimal)))
                {
                    whereBox._Rule = RulesEnum.numbers_Double;
                    fromBox._Rule = RulesEnum.numbers_Double;
                    toBox._Rule = RulesEnum.numbers_Double;
                }
                else if (info.DataType == typeof(DateTime))
                {
                    whereBox._Rule = RulesEnum.dateTime_dd_mm_yyyy;
                    fromBox._Rule = RulesEnum.dateTime_dd_mm_yyyy;
                    toBox._Rule = RulesEnum.dateTime_dd_mm_yyyy;
                }
            }

            if (!string.IsNullOrEmpty(info.WhereClause))
                whereBox.Text = info.WhereClause;
        }

        /// <summary>
        /// Display where boxes appropriate for the selected operator.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Clearing the grid also removes whereBox, which is added back below. This keeps each
            // operator row from showing a box twice.
            textBoxGrid.Children.Clear();
            var rb = e.OriginalSource as RadioButton;
            if (columnList.SelectedItems.Count == 0)
            {
                MessageBox.Show("Please select column first.");
                rb.IsChecked = false;
                return;
            }
            var info = columnList.SelectedItem as ColumnInfo;

            // The Tag has the form "row,operator". For example, "1,>" gives Operator ">" here, and
            // its first character gives row 1 below.
            info.Operator = rb.Tag.ToString().Remove(0, 2);
            /*
             int in the tag will determine the row in the Operators grid
             also determines how many text boxes to display to the user
            */
            int rowInt = Convert.ToInt32(rb.Tag.ToString().Remove(1));

            // Between gets two boxes. Its WhereClause is cleared, so Save builds only the range
            // condition for this column and not a single-value one as well.
            if (rb.Tag.ToString().Contains("Between"))
            {
                /*
                * Between operator requires 2 textboxes for the filter
                * row argument will determine which row to place them in the grid
                */
                info.WhereClause = "";
                panel.Visibility = Visibility.Visible;
                panel.Children.Clear();
                panel.Orientation = Orientation.Horizontal;
                panel.SetValue(Grid.RowProperty, rowInt);

                fromBox.Width = 65;
                fromBox.Margin = new Thickness(0, 5, 0, 0);
                if (!string.IsNullOrEmpty(info.FromClause))
                    fromBox.Text = info.FromClause;
                else
                    fromBox.Text = "";
                panel.Children.Add(fromBox);

                Label lbl = new Label();
                lbl.Content = "To ";
                panel.Children.Add(lbl);

                toBox.Width = 65;
                toBox.Margin = new Thickness(0, 5, 0, 0);
                if (!string.IsNullOrEmpty(info.ToClause))
                    toBox.Text = info.ToClause;
                else
                    toBox.Text = "";
                panel.Children.Add(toBox);

                textBoxGrid.Children.Add(panel);
                // Focus goes to the first range box, so a Tab moves on to toBox and its LostFocus
                // stores the typed value.
                fromBox.Focus();
            }
            else
            {
                /*
                 * equal, greater, less, etc row argument will determine which row to place the
                 * single textbox in the grid
                 */
                whereBox.Margin = new Thickness(0, 5, 0, 0);
                whereBox.Visibility = Visibility.Visible;
                whereBox.SetValue(Grid.RowProperty, rowInt);
                textBoxGrid.Children.Add(whereBox);
                if (!string.IsNullOrEmpty(info.WhereClause))
                    whereBox.Text = info.WhereClause;
                else
                    whereBox.Text = "";

                whereBox.Focus();
                whereBox.SelectAll();
            }
        }

        /// <summary>
        /// set the whrereclass member of the ColumnInfo to the WhereBox text when a keyboard tab is pressed
        /// and focus is removed
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The control that lost focus is read from the event source and kept in whereBox. Its
            // text becomes this column's WhereClause, even when the text is empty.
            whereBox = e.OriginalSource as IdeaTextbox;
            var info = columnList.SelectedItem as ColumnInfo;
            info.WhereClause = whereBox.Text;
        }

        /// <summary>
        /// set the Toclause member of the ColumnInfo to the Toclasuse when a keyboard tab is pressed
        /// and focus is removed
        /// </summary>
        private void toBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box is ignored, so the ToClause saved earlier is kept.
            if (toBox.Text.Equals(""))
                return;
            var info = columnList.SelectedItem as ColumnInfo;
            info.ToClause = toBox.Text;
        }

        /// <summary>
        /// set the Fromclause member of the ColumnInfo to the FromBox text when a keyboard tab is pressed
        /// and focus is removed
        /// </summary>
        private void fromBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same as toBox: empty text leaves the saved FromClause unchanged.
            if (fromBox.Text.Equals(""))
                return;
            var info = columnList.SelectedItem as ColumnInfo;
            info.FromClause = fromBox.Text;
        }

        /// <summary>
        /// Build the where string from the columnsInfo list and close the window
        /// </summary>
        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Every condition ends in "and" so they can be chained, and the last one is cut off
            // after the loop. Example: City with "LIKE*" and value O'Brien adds " City LIKE
            // 'O''Brien*' and ".
            whereClause = "";
            foreach (ColumnInfo info in columns)
            {
                if (string.IsNullOrEmpty(info.WhereClause) == false && string.IsNullOrEmpty(info.Operator) == false)
                {
                    if (info.DataType == typeof(string))
                    {
                        // Only the two string operators build a condition. The "*" marks are taken
                        // out of the operator and used as wildcards in the literal, at the end for
                        // Starts With and at both ends for Contains.
                        if (info.Operator.Equals("LIKE*"))
                            whereClause = whereClause + " " + info.Name + " " + info.Operator.Replace("*", "") + " '" + EscapeQuotes(info.WhereClause) + "*' and ";
                        else if (info.Operator.Equals("*LIKE"))
                            whereClause = whereClause + " " + info.Name + " " + info.Operator.Replace("*", "") + " '*" + EscapeQuotes(info.WhereClause) + "*' and ";

                    }
                    else if (info.DataType == typeof(DateTime))
                        whereClause = whereClause + " " + info.Name + " " + info.Operator + " '" + EscapeQuotes(info.WhereClause) + "' and ";
                    else
                    {
                        string number;
                        // A number that cannot be read stops the whole save with an empty result,
                        // and the window stays open so the user can fix it.
                        if (!TryFormatNumber(info.WhereClause, out number))
                        {
                            whereClause = "";
                            MessageBox.Show("Please enter a valid number.");
                            return;
                        }
                        whereClause = whereClause + " " + info.Name + " " + info.Operator + " " + number + " and ";
                    }
                }
                // Between is checked on its own. It uses FromClause and ToClause and becomes a
                // pair of >= and <= conditions. Example: Qty from 10 to 20 gives " Qty >= 10 and
                // Qty <= 20 and".
                if (string.IsNullOrEmpty(info.Operator) == false && info.Operator.Contains("Between"))
                {
                    if (info.DataType == typeof(DateTime))
                    {
                        whereClause = whereClause + " " + info.Name + " >=  '" + EscapeQuotes(info.FromClause) + "' and "
                           + info.Name + " <= '" + EscapeQuotes(info.ToClause) + "' and";

                    }
                    else
                    {
                        string fromNumber;
                        string toNumber;
                        if (!TryFormatNumber(info.FromClause, out fromNumber) || !TryFormatNumber(info.ToClause, out toNumber))
                        {
                            whereClause = "";
                            MessageBox.Show("Please enter a valid number.");
                            return;
                        }
                        whereClause = whereClause + " " + info.Name + " >= " + fromNumber + " and "
                            + info.Name + " <= " + toNumber + " and";
                    }

                }
            }
            // Cutting at the last "and" removes the trailing joiner. That "and" always ends the
            // string, so it is the last match even when a value contains "and".
            if (whereClause.Contains("and"))
                whereClause = whereClause.Remove(whereClause.LastIndexOf("and"));
            Close();
        }

        /// <summary>
        /// Double single quotes so a value stays inside its quoted literal
        /// </summary>
        private static string EscapeQuotes(string value)
        {
            // Example: O'Brien becomes O''Brien. Null or empty input is returned unchanged.
            return string.IsNullOrEmpty(value) ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Read a numeric filter value and write it back as an invariant number literal
        /// </summary>
        private static bool TryFormatNumber(string value, out string number)
        {
            decimal parsed;
            // The invariant culture is tried first, then the current culture. NumberStyles.Float
            // does not allow thousands separators, so "1,5" fails the invariant parse but can pass
            // where a comma is the decimal mark, giving "1.5".
            if (value != null &&
                (decimal.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) ||
                 decimal.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out parsed)))
            {
                // Decimal keeps its scale, so "12.50" is written back as "12.50", always with a
                // period as the decimal mark.
                number = parsed.ToString(CultureInfo.InvariantCulture);
                return true;
            }
            number = null;
            return false;
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            whereClause = "";
            Close();
        }

        /// <summary>
        /// Depending on string or int data type, display the appropriate operators the user can select
        /// </summary>
        private void PopulateOperators(bool isString, string columnOperator)
        {
            // equalTo and greater are reused for both kinds of column. Their caption and Tag are
            // rewritten here so their operator matches the column type.
            operatorsGrid.Children.Clear();
            if (isString)
            {
                equalTo.Content = "Starts With";
                equalTo.Tag = "0,LIKE*";
                operatorsGrid.Children.Add(equalTo);

                greater.Content = "Contains";
                greater.Tag = "1,*LIKE";
                operatorsGrid.Children.Add(greater);
            }
            else
            {
                equalTo.Content = "Equal To";
                equalTo.Tag = "0,=";
                operatorsGrid.Children.Add(equalTo);

                greater.Content = "Greater than";
                greater.Tag = "1,>";
                operatorsGrid.Children.Add(greater);

                operatorsGrid.Children.Add(greaterEqual);
                operatorsGrid.Children.Add(less);
                operatorsGrid.Children.Add(lessEqual);
                operatorsGrid.Children.Add(notEqual);
                operatorsGrid.Children.Add(fromTo);
            }

            foreach (FrameworkElement child in operatorsGrid.Children)
            {
                // Each button goes to the grid row named by the first character of its Tag, so
                // rows are single digits.
                child.SetValue(Grid.RowProperty, Convert.ToInt32(child.Tag.ToString().Remove(1)));

                //for editing, if the column already has a where clause, read the operator used to develop the clause
                // and display the appropriate operator if the user wants to make a change
                if (child.Tag.ToString().Remove(0, 2).Equals(columnOperator) && !columnOperator.Equals(""))
                {
                    // A button that is already checked is unchecked and checked again. This raises
                    // Checked once more, so RadioButton_Checked shows the value boxes for the
                    // newly selected column.
                    if (Convert.ToBoolean(child.GetValue(RadioButton.IsCheckedProperty)))
                    {
                        child.SetValue(RadioButton.IsCheckedProperty, false);
                        child.SetValue(RadioButton.IsCheckedProperty, true);
                    }
                    else
                    {
                        child.SetValue(RadioButton.IsCheckedProperty, true);
                    }
                }
                else
                {
                    // Every other button is unchecked, including all of them when the column has
                    // no saved operator, so no value box shows until the user picks one.
                    child.SetValue(RadioButton.IsCheckedProperty, false);
                }
            }
        }
    }
}
