/*
 * Edits one delivery charge row of the settings window's DeliveryChargesGrid, or appends a new
 * one. The caller sets _Ref to the owning SettingsWindow and _Row to the row index, or to -1 for a
 * new row, before showing the window. Saving checks Name, writes Name and Value into that grid and
 * closes.
 */
using Privemex.Framework;
using System.Windows;
using System.Windows.Threading;


namespace Fly
{
    public partial class DeliveryChargeData : IdeaWindow
    {
        public DeliveryChargeData()
        {
            InitializeComponent();
            // Focus moves to Name once the window has loaded, queued at Loaded priority so the
            // control can take it.
            this.Loaded += (s1,e1) => {
                Engines.InvokeIfRequired(Dispatcher, () => {
                    Name.Focus();
                }, DispatcherPriority.Loaded);
            };
        }

        internal int _Row { get; set; }

        internal SettingsWindow _Ref { get; set; }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!Engines.IsVaildated(Name, default(controlsValidationEnum), Name))
                return;
            // -1 appends a row at index equal to the current row count, so with 3 rows the new one
            // is row 3 with ID 4, and it becomes the selected row.
            if (_Row == -1)
            {
                _Row = _Ref.DeliveryChargesGrid._Rows;
                _Ref.DeliveryChargesGrid._Rows++;
                _Ref.DeliveryChargesGrid._SetCellValue(_Row, "ID", (_Row + 1).ToString());
                _Ref.DeliveryChargesGrid._SetCellValue(_Row, "Name", Name._Text);
                _Ref.DeliveryChargesGrid._SetCellValue(_Row, "Value", Value._Text);
                _Ref.DeliveryChargesGrid._SelectedRow = _Row;
            }
            else
            {
                _Ref.DeliveryChargesGrid._SetCellValue(_Row, "Name", Name._Text);
                _Ref.DeliveryChargesGrid._SetCellValue(_Row, "Value", Value._Text);
            }
            this.Close();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
