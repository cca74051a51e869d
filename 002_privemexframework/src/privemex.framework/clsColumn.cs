/*
 * Plain data holder pairing a column's header and numeric value with a WPF brush and formatted
 * header text.
 */
namespace Privemex.Framework
{
    public class Column
    {
        public string Header { get; set; }
        public double Value { get; set; }
        public System.Windows.Media.Brush Color { get; set; }
        public System.Windows.Media.FormattedText FormattedHeader { get; set; }
    }
}
