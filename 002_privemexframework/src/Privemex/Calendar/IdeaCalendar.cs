/*
 * Shows one month as a WPF grid of day cells, with weeks starting on Saturday, and lets callers
 * read and write each day's text. OnApplyTemplate finds the templated "MainGrid" and calls
 * _DrawMonth, which rebuilds a DayControl for every day of _Year/_Month and binds each cell's font
 * size and alignment to this control. _SetDayContent, _GetDayContent and _Clear then find cells by
 * the day number each one shows. Changing _Year or _Month does not redraw anything; _DrawMonth
 * must be called again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace Privemex.Framework
{
    public class IdeaCalendar : UserControl
    {
        /// <summary>
        /// Defaults to 10. Every DayControl made by _DrawMonth binds its _FontSizeProperty to this
        /// value, so changing it restyles every existing cell.
        /// </summary>
        public static readonly DependencyProperty _DataFontSizeProperty =
        DependencyProperty.Register("_DataFontSize", typeof(int),
            typeof(IdeaCalendar), new UIPropertyMetadata(10));


        public static readonly DependencyProperty _HeaderMarginProperty =
        DependencyProperty.Register("_HeaderMargin", typeof(Thickness),
            typeof(IdeaCalendar), new UIPropertyMetadata(new Thickness(2)));

        public static readonly DependencyProperty _BGHeaderProperty =
        DependencyProperty.Register("_BGHeader", typeof(Brush),
            typeof(IdeaCalendar), new UIPropertyMetadata(Brushes.Transparent));

        /// <summary>
        /// Bound into every DayControl the same way as _DataFontSize.
        /// </summary>
        public static readonly DependencyProperty _DataTextAlignmentProperty =
        DependencyProperty.Register("_DataTextAlignment", typeof(TextAlignment),
            typeof(IdeaCalendar), new UIPropertyMetadata(TextAlignment.Left));

        /// <summary>
        /// Null until OnApplyTemplate finds the template part, and every method checks for that
        /// before using it.
        /// </summary>
        Grid MainGrid;
        public int _DataFontSize
        {
            get
            {
                return (int)GetValue(_DataFontSizeProperty);
            }
            set
            {
                SetValue(_DataFontSizeProperty, value);
            }
        }

        public Thickness _HeaderMargin
        {
            get
            {
                return (Thickness)GetValue(_HeaderMarginProperty);
            }
            set
            {
                SetValue(_HeaderMarginProperty, value);
            }
        }

        public Brush _BGHeader
        {
            get
            {
                return (Brush)GetValue(_BGHeaderProperty);
            }
            set
            {
                SetValue(_BGHeaderProperty, value);
            }
        }

       

        public TextAlignment _DataTextAlignment
        {
            get
            {
                return (TextAlignment)GetValue(_DataTextAlignmentProperty);
            }
            set
            {
                SetValue(_DataTextAlignmentProperty, value);
            }
        }




        /// <summary>
        /// The constructor sets these to the current year and month. A month outside 1–12 makes
        /// firstDay, daysCount and lastDay throw ArgumentOutOfRangeException.
        /// </summary>
        public int _Year { get; set; }
        public int _Month { get; set; }

        private DateTime firstDay
        {
            get
            {
                return new DateTime(_Year, _Month, 1);
            }
        }
        private int daysCount
        {
            get
            {
                return DateTime.DaysInMonth(_Year, _Month);
            }
        }
        private DateTime lastDay
        {
            get
            {
                return new DateTime(_Year, _Month, daysCount);
            }
        }

        public delegate void DayMouseDown(int day);
        public event DayMouseDown OnDayMouseDown;
        public enum Skin
        {
            pharma,
            modern
        }
        /// <summary>
        /// Saturday is 0 and Friday is 6, so a weekday's value is also its grid column. The member
        /// names match DayOfWeek names, which lets _DrawMonth map between the two by name.
        /// </summary>
        public enum DayWeek
        {
            Saturday,
            Sunday,
            Monday,
            Tuesday,
            Wednesday,
            Thursday,
            Friday
        }

        public IdeaCalendar()
        {
            _Year = DateTime.Now.Year;
            _Month = DateTime.Now.Month;

        }
        /// <summary>
        /// Overrides the default style key, so WPF looks for a style keyed on IdeaCalendar to
        /// supply the template holding MainGrid.
        /// </summary>
        static IdeaCalendar()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IdeaCalendar), new FrameworkPropertyMetadata(typeof(IdeaCalendar)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Looks up the grid only once, so applying the template again keeps the first grid it
            // found.
            if (MainGrid == null)
            {
                MainGrid = GetTemplateChild("MainGrid") as Grid;
            }


            _DrawMonth();
        }
        public void _Clear()
        {
            if (MainGrid != null)
            {
                foreach (DayControl item in MainGrid.Children)
                {
                    if (item.DayContent != null)
                    {
                        item.DayContent.Text = "";
                    }

                }
            }

        }

        public void _DrawMonth()
        {
            if (MainGrid == null) return;
            MainGrid.Children.Clear();
            // Turns DayOfWeek into a column by name. For example, a month starting on Sunday gives
            // weekindex 1.
            int weekindex = (int)(DayWeek)Enum.Parse(typeof(DayWeek), firstDay.DayOfWeek.ToString());
            // Five rows hold 35 cells. A 31-day month starting on Friday needs 31+6=37 cells, so a
            // sixth star-sized row is added. Each call adds or removes only one row.
            if (daysCount + weekindex <= 35)
            {
                if (MainGrid.RowDefinitions.Count > 5)
                {
                    MainGrid.RowDefinitions.RemoveAt(5);
                }


            }
            else
            {
                if (MainGrid.RowDefinitions.Count <= 5)
                {
                    MainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Star) });
                }

            }


            int row = 1;
            int col = weekindex;
            // Walks the cell positions from the first day onward. i−weekindex+1 is the day number,
            // and days past daysCount are skipped.
            for (int i = weekindex; i < 7 * 6; i++)
            {

                if (i - weekindex + 1 <= daysCount && i >= col)
                {
                    // Moves to the next row when i reaches a multiple of 7. With weekindex 6, day
                    // 1 (i=6) sits in row 0, column 6, and day 2 (i=7) starts row 1 at column 0.
                    if (i + 1 > 7 * row)
                    {
                        row++;
                    }
                    DayControl day= new DayControl(i - weekindex + 1);

                    Binding b = new Binding("_DataFontSize") { Source = this };
                    BindingOperations.SetBinding(day, DayControl._FontSizeProperty, b);

                    Binding b1 = new Binding("_DataTextAlignment") { Source = this };
                    BindingOperations.SetBinding(day, DayControl._DataTextAlignmentProperty, b1);

                    // Reports the number shown in the cell's Daynum, not the loop variable.
                    day.MouseDown += (s, e) =>
                    {
                        if (OnDayMouseDown != null)
                        {
                            OnDayMouseDown(int.Parse(day.Daynum.Text));
                        }
                    };

                    Grid.SetColumn(day, col);
                    Grid.SetRow(day, row - 1);

                    // Wraps the column back to 0 after Friday (6), in step with the row change
                    // above.
                    if (col == 6)
                    {
                        col = 0;
                    }
                    else
                    {
                        col = col + 1;
                    }

                    MainGrid.Children.Add(day);

                }

            }

        }
        /// <summary>
        /// Hands the update to Engines.InvokeIfRequired with this control's Dispatcher at Normal
        /// priority. Only the first cell whose number matches gets the content. If no cell matches,
        /// or the grid is missing, nothing changes.
        /// </summary>
        public void _SetDayContent(int day, string content)
        {
            Engines.InvokeIfRequired(this.Dispatcher, delegate
            {
                if (MainGrid == null) return;
                if (MainGrid.Children != null)
                {

                    foreach (DayControl item in MainGrid.Children)
                    {
                        // Applies each cell's template before its Daynum is read.
                        item.ApplyTemplate();
                        if (item.Daynum != null && item.Daynum.Text == day.ToString())
                        {
                            item.DayContent.Text = content;
                            break;
                        }
                    }
                }

            }, DispatcherPriority.Normal);
        }
        /// <summary>
        /// Runs on the calling thread and does not apply templates. Returns an empty string if
        /// there is no grid or no cell matches the day.
        /// </summary>
        public string _GetDayContent(int day)
        {
            if (MainGrid == null) return "";
            foreach (DayControl item in MainGrid.Children)
            {
                if (item.Daynum != null && item.Daynum.Text == day.ToString())
                {

                    return item.DayContent.Text;


                }
            }
            return "";
        }



    }

}
