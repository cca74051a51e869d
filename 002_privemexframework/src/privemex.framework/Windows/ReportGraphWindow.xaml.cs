using System.Windows;

namespace Privemex.Framework
{
    /// <summary>ReportWindow's chart view: the report's first two columns as a bar, line or pie chart.</summary>
    public partial class ReportGraphWindow : IdeaWindow
    {
        public ReportGraphWindow()
        {
            InitializeComponent();
        }

        private void Bar_Checked(object sender, RoutedEventArgs e) { if (Columns != null) Columns._chartType = ChartsTypesEnum.Bar; }

        private void Line_Checked(object sender, RoutedEventArgs e) { if (Columns != null) Columns._chartType = ChartsTypesEnum.Line; }

        private void Pie_Checked(object sender, RoutedEventArgs e) { if (Columns != null) Columns._chartType = ChartsTypesEnum.Pie; }

        private void ExitButton_Click(object sender, RoutedEventArgs e) => Close();
    }
}
