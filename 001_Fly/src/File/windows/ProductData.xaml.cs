using Privemex.Framework;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;


namespace Fly
{
    /// <summary>
    /// Interaction logic for ProductData.xaml
    /// </summary>
    public partial class ProductData : IdeaMdiChild
    {
        public ProductData()
        {
            InitializeComponent();
            Title = TranslateExtension.Translate("productCard"); // Products2 looks for an open item card by this title
        }
    }
}
