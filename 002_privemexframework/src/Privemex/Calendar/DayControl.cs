/*
 * Renders one day cell of the month grid: the constructor stores the day number, and until
 * OnApplyTemplate runs, Daynum and DayContent stay null. OnApplyTemplate fetches the template
 * parts, styles the content text from the current theme and writes the number that IdeaCalendar
 * later reads back to find the cell. The two dependency properties are filled by bindings that
 * IdeaCalendar sets on each cell.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Privemex.Framework
{
    public class DayControl : UserControl
    {
        private int _day = 0;

        public TextBlock Daynum;
        public IdeaTextblock DayContent;

        public static readonly DependencyProperty _FontSizeProperty =
        DependencyProperty.Register("_FontSize", typeof(int),
            typeof(DayControl), new UIPropertyMetadata(10));

        public static readonly DependencyProperty _DataTextAlignmentProperty =
        DependencyProperty.Register("_DataTextAlignment", typeof(TextAlignment),
            typeof(DayControl), new UIPropertyMetadata(TextAlignment.Left));

        public int _FontSize
        {
            get
            {
                return (int)GetValue(_FontSizeProperty);
            }
            set
            {
                SetValue(_FontSizeProperty, value);
            }
        }

        public int _DataTextAlignment
        {
            get
            {
                return (int)GetValue(_DataTextAlignmentProperty);
            }
            set
            {
                SetValue(_DataTextAlignmentProperty, (TextAlignment)value);
            }
        }

        
        public DayControl(int daynum)
        {
            _day = daynum;
            
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must provide a TextBlock named Daynum and an IdeaTextblock named
            // DayContent, because both are dereferenced below without a null check.
            Daynum = GetTemplateChild("Daynum") as TextBlock;
            DayContent = GetTemplateChild("DayContent") as IdeaTextblock;
            DayContent.FontFamily = new FontFamily("Digital Readout Upright");
            DayContent.FontSize = 24;
            DayContent.Fill = Extensions.ToBrush(IdeaSettings.ThemeCurrent.AccentColor1);
            DayContent.Stroke = Extensions.ToBrush(IdeaSettings.ThemeCurrent.WindowForegroundNegative);
            Daynum.Text = _day.ToString();

        }
    }
}
