/*
 * Loads and shows a customer's name, and lets the user open sales for that customer. On load, the
 * first callback passed to the wait message queries the name for _Id, and the second shows it or
 * reports an error. The sales button opens a sales monitor for the same customer and then closes
 * this window.
 */
using Privemex.Framework;
using System.Data;
using System.Linq;
using System.Windows;

namespace Fly
{
    /// <summary>
    /// Interaction logic for CustomerOptions.xaml
    /// </summary>
    public partial class CustomerOptions : IdeaWindow
    {
        public CustomerOptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set this before the window loads, because both the name query and the sales monitor use
        /// it.
        /// </summary>
        public int _Id { get; set; }

        private IdeaMessage msg = new IdeaMessage();
        private void IdeaWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // This starts empty, so a failed connection or an unsuccessful result leaves zero
            // rows, and the display step then shows the error message.
            DataTable customerDt = new DataTable();
            //load
            msg.PleasewaitShow((n) =>
            {
                IdeaBulkSql sql = new IdeaBulkSql();
                if (sql.OpenConnection())
                {
                    sql.Get("Select Name from Customers " +
                            "Where ID=" + _Id + ""
                            );
                    // The handler is attached before Execute, so the result of the query can be
                    // stored in customerDt.
                    sql.Results += (s1, e1) =>
                    {
                        if (e1.Result.IsSuccessful)
                        {
                            customerDt = e1.Result.Gets[0].Table;
                        }
                    };
                    sql.Execute();
                }
            },
            (n) =>
            {
                //display
                if (customerDt.Rows.Count == 0)
                {
                    msg.MessageBox("errorLoading".Translate());
                    return;
                }

                // The name is set through the control's dispatcher, so the display callback does
                // not write to the text box directly.
                CustomerName.Dispatcher.InvokeIfRequired(() =>
                {
                    CustomerName._Text = customerDt.Rows[0]["Name"].ToString();
                }, System.Windows.Threading.DispatcherPriority.Normal);

            });
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void SalesMonitor_Click(object sender, RoutedEventArgs e)
        {
            //open in monitor
            IdeaMdiChild child;
            // If a monitor with the translated title is already open, it is reused; otherwise a
            // new one is created without the filter panel and added to the main canvas.
            if ((Application.Current.MainWindow as IdeaMdiParent).IsLoadedAlready("salesMonitor".Translate(), out child))
            {
                (child as SalesMonitor).MonitorNew(SalesMonitor.SalesTypesEnum.none,
                                                   _Id, 0);
            }
            else
            {
                SalesMonitor n = new SalesMonitor();
                n.openFilter = false;
                n.MonitorNew(SalesMonitor.SalesTypesEnum.none,
                             _Id, 0);

                (Application.Current.MainWindow as IdeaMdiParent)._MainCanvas.Children.Add(n);
            }

            // This window closes in both cases.
            this.Close();
        }
    }
}
