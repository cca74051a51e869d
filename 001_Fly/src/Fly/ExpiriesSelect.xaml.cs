/*
 * Lets the user set the expiry date on the caller-supplied ReturnItem, either from the first
 * column of the selected row in ExpiriesGrid or by typing a date into an input box, and then
 * closes. The caller must assign ReturnItem before showing the window, because both paths write to
 * it.
 */
using Privemex.Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Fly
{
    /// <summary>
    /// Interaction logic for ExpiriesSelect.xaml
    /// </summary>
    public partial class ExpiriesSelect : IdeaWindow
    {
        public Boolean _AllowExpired { get; set; }

        public ItemClass ReturnItem;

        IdeaMessage msg = new IdeaMessage();

        public ExpiriesSelect()
        {
            InitializeComponent();
        }

        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            // The cell text must parse as a date, or DateTime.Parse throws and the window stays
            // open.
            this.ReturnItem.ExpiryDate = DateTime.Parse(ExpiriesGrid._GetCellValue(ExpiriesGrid._SelectedRow, 0));
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            var ret = msg.InputBox("Please supply a valid expiry date", "", RulesEnum.String, 100);
            // Only a reply exactly 7 characters long is considered; any other length goes straight
            // to the final Close and leaves ExpiryDate unchanged.
            if (ret.Length == 7)
            {
              DateTime result;
              if (DateTime.TryParse(ret, out result))
              {
                  if (_AllowExpired)
                  {
                      if(DateTime.Compare(new DateTime(DateTime.Now.Year, DateTime.Now.Month, 28), result.AddDays(27))==1)
                      {
                          msg.MessageBox("Expired Product", IdeaMessage.DialogIcons.info);
                          Close();
                      }
                  }

                  ReturnItem.ExpiryDate = result;
                  this.Close();
              }
              else
              {
                  Close();
              }
            }
            Close();
        }

        private void ExpiriesGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key==Key.Return)
            {
                // Marking Return as handled stops the grid from processing that key any further.
                e.Handled = true;
            }
        }
    }
}
