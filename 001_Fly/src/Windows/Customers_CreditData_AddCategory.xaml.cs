using Privemex.Framework;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Fly
{
    public class CustomersCreditDataAddCategory : IdeaWindow, System.Windows.Markup.IComponentConnector
    {
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal IdeaSelectorControl Categorytxt;

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal IdeaTextBoxControl Discount;

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal System.Windows.Controls.Button SaveButton;

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal System.Windows.Controls.Button ExitButton;

        private bool _contentLoaded;

        IdeaMessage msg = new IdeaMessage();

        internal IdeaGrid _CategoriesDiscountGridRef { get; set; }

        public CustomersCreditDataAddCategory()
        {
            InitializeComponent();
            this.Loaded += (s, e) =>
            {
                Categorytxt.Focus();
            };
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!Engines.IsVaildated(Categorytxt, controlsValidationEnum.sString, Categorytxt))
                return;

            if (Discount._Text.ToDouble() > 100)
                return;

            for (int i = 0; i < _CategoriesDiscountGridRef._Rows; i++)
            {
                if (_CategoriesDiscountGridRef._GetCellValue(i, "CategoryID").ToInt() == Categorytxt._ID)
                {
                    msg.MessageBox(Categorytxt._Text + "\n" + "alreadyExists".Translate(), 10);
                    return;
                }
            }

            _CategoriesDiscountGridRef._Rows++;
            _CategoriesDiscountGridRef._SetCellValue(_CategoriesDiscountGridRef._Rows - 1, "CategoryName", Categorytxt._Text);
            _CategoriesDiscountGridRef._SetCellValue(_CategoriesDiscountGridRef._Rows - 1, "CategoryID", Categorytxt._ID.ToString());
            _CategoriesDiscountGridRef._SetCellValue(_CategoriesDiscountGridRef._Rows - 1, "DiscountPercent", Discount._Text);


            this.Close();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }




        /// <summary>
        /// InitializeComponent
        /// </summary>
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Fly;component/windows/customerscreditdataaddcategory.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {

                case 1:
                    this.Categorytxt = (Privemex.Framework.IdeaSelectorControl)target;
                    return;
                case 2:
                    this.Discount = (Privemex.Framework.IdeaTextBoxControl)target;
                    return;
                case 3:
                    this.SaveButton = (System.Windows.Controls.Button)target;
                    this.SaveButton.Click += new System.Windows.RoutedEventHandler(this.SaveButton_Click);
                    return;

                case 4:
                    this.ExitButton = (System.Windows.Controls.Button)target;
                    this.ExitButton.Click += new System.Windows.RoutedEventHandler(this.ExitButton_Click);
                    return;
            }
            this._contentLoaded = true;
        }
    }
}
