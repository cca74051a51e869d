/*
 * Supplies WPF binding converters for grid text and for visibility. The multi-value converter
 * reads the column named by the converter parameter from the DataRowView behind a
 * DataGridCellInfo. When that row's first column is empty, it reads the same column from the item
 * just before the collection's current position instead. The two boolean converters turn a bool
 * into Visible or Collapsed, one directly and one inverted, and map a Visibility back to a bool.
 */
using System;
using Privemex.Framework;

using System.Data;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace Fly
{
    #region Converters

    /// <summary>
    /// values[0] must be a DataGridCellInfo and values[2] an ItemCollection, and the parameter must
    /// be a column name; values[1] is never read.
    /// </summary>
    public class MConverter : IMultiValueConverter
    {
        /// <summary>
        /// Held on the instance and overwritten by every Convert call, so each call leaves the last
        /// row it looked at here.
        /// </summary>
        private DataRowView item;

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values[0] is DataGridCellInfo)
                {
                    var value = (DataGridCellInfo)values[0];

                    item = value.Item as DataRowView;

                    if (item != null)
                    {
                        // An empty first column makes the row take its text from the neighbouring
                        // item rather than from itself.
                        if (string.IsNullOrEmpty(item[0].ToString()) || string.IsNullOrEmpty(item[0].ToString()))
                        {
                            var view = (values[2] as ItemCollection);

                            if (view != null)
                            {
                                // A CurrentPosition of 0 or less has no item before it, so the
                                // call falls through and returns null.
                                if (view.CurrentPosition - 1 >= 0)
                                {
                                    if (parameter.ToString() == "Workunits")
                                    {
                                        if (string.IsNullOrEmpty(view[view.CurrentPosition - 1].ToString()) == false)
                                        {
                                            // The "Workunits" column gets a " : " prefix when it
                                            // has text, so a value of 3 shows as " : 3" and an
                                            // empty value shows as "".
                                            return (view[view.CurrentPosition - 1] as DataRowView)[(string)parameter].ToString().Length > 0 ? " : " + (view[view.CurrentPosition - 1] as DataRowView)[(string)parameter].ToString() : "";
                                        }
                                        else
                                        {
                                            return "";
                                        }
                                    }
                                    else
                                    {
                                        return (view[view.CurrentPosition - 1] as DataRowView)[(string)parameter].ToString();
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (parameter.ToString() == "Workunits")
                            {
                                // Same prefix rule as the fallback branch, applied to the cell's
                                // own row.
                                return item[(string)parameter].ToString().Length > 0 ? " : " + item[(string)parameter].ToString() : "";
                            }
                            else
                            {
                                return item[(string)parameter].ToString();
                            }
                        }
                    }
                }
            }
            catch { }

            // Any cast failure, missing column or exception swallowed above ends here, and the
            // binding receives null.
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding back to the source is not supported, so this always returns null.
            return null;
        }

    }
    public class IdeaBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a bool, including null, leaves the flag false, so Convert
            // returns Collapsed.
            bool flag = false;
            if (value is bool)
            {
                flag = (bool)value;
            }
            else if (value is bool?)
            {
                bool? nullable = (bool?)value;
                flag = nullable.HasValue ? nullable.Value : false;
            }
            return (flag ? Visibility.Visible : Visibility.Collapsed);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Visibility)
            {
                // Only Visible gives true, so Hidden and Collapsed both give false.
                return (((Visibility)value) == Visibility.Visible);
            }
            return false;
        }
    }
    public class IdeaBooleanToInverseVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool flag = false;
            if (value is bool)
            {
                flag = (bool)value;
            }
            else if (value is bool?)
            {
                bool? nullable = (bool?)value;
                flag = nullable.HasValue ? nullable.Value : false;
            }
            return (flag ? Visibility.Collapsed : Visibility.Visible);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Visibility)
            {
                // Hidden and Collapsed both count as true, which mirrors how Convert maps true to
                // Collapsed.
                if ((((Visibility)value) == Visibility.Collapsed) || (((Visibility)value) == Visibility.Hidden))
                {
                    return true;
                }
                return false;
            }
            return false;
        }
    }
    #endregion
}
