/*
 * Keeps an editable list of ID and text pairs shown in a templated ListBox, with add and delete
 * buttons taken from the template. Adding asks for text through an input dialog, lets
 * OnNewValueAdd subscribers cancel the entry, and appends accepted entries with ID 0, while Add
 * loads entries with their own keys. Deleting removes the selected entry from _Values and, when
 * its ID is above 0, records it in _Deleted, so a caller can tell new rows from removed keyed
 * ones. OnApplyTemplate must run before the buttons or list work.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Privemex.Framework
{

    public class IdeaListBox : UserControl
    {
        public class ListBoxEventArgs : EventArgs
        {
            /// <summary>
            /// Set by an OnNewValueAdd subscriber to keep the entered value out of _Values.
            /// </summary>
            public Boolean IsCancel { get; set; }
            public String Value { get; set; }

        }

        public class values
        {
            public int ID { get; set; }
            public string value { get; set; }
        }

        /// <summary>
        /// Bound as the ListBox's ItemsSource in OnApplyTemplate, so additions and removals show in
        /// the list at once.
        /// </summary>
        public ObservableCollection<values> _Values = new ObservableCollection<values>();
        public List<values> _Deleted = new List<values>();
        private ListBox MyList;
        private Button addButton;

        public event EventHandler<ListBoxEventArgs> OnNewValueAdd;

        public static readonly DependencyProperty _AddButtonQuestionProperty = DependencyProperty.Register(
            "_AddButtonQuestion",
            typeof(string),
            typeof(IdeaListBox));

        public string _AddButtonQuestion
        {
            get { return (string)GetValue(_AddButtonQuestionProperty); }
            set { SetValue(_AddButtonQuestionProperty, value); }
        }

        /// <summary>
        /// Defaults are applied on Initialized, after markup has set properties, so a question left
        /// null is filled in and any rule equal to String is replaced with numbers_Long.
        /// </summary>
        public IdeaListBox()
        {
            Initialized += (s4, e4) =>
            {
                if (_AddButtonQuestion == null)
                {
                    _AddButtonQuestion = "Enter New Telephone Number";
                }
                if (_Rule == RulesEnum.String)
                {
                    _Rule = RulesEnum.numbers_Long;
                }


            };

        }

        public RulesEnum _Rule { get; set; }

        public override void OnApplyTemplate()
        {
            addButton = GetTemplateChild("ADDButton") as Button;
            addButton.Click += AddButton_Click;
            var deleteButton = GetTemplateChild("DeleteButton") as Button;
            deleteButton.Click += DeleteButton_Click;


            MyList = this.GetTemplateChild("MyList") as ListBox;
            MyList.ItemsSource = _Values;

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Focus is moved through the application dispatcher, and any exception reaching this call
        /// is ignored.
        /// </summary>
        public void Focus()
        {
            try
            {
                Application.Current.Dispatcher.InvokeIfRequired(() =>
                  {
                      addButton.Focus();
                  });
            }
            catch
            {

            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {

            ListBoxEventArgs args = new ListBoxEventArgs();
            args.Value = new IdeaMessage().InputBox(_AddButtonQuestion, "", _Rule, 100);
            // An empty reply counts as no entry: no event is raised and nothing is added.
            if (args.Value.Length == 0)
            {
                return;
            }
            if (OnNewValueAdd != null)
            {
                OnNewValueAdd(this, args);
            }
            if (!args.IsCancel)
            {
                _Values.Add(new values() { ID = 0, value = args.Value });
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (MyList.SelectedItem is values)
            {
                var v = (values)MyList.SelectedItem;
                // Entries added through the button carry ID 0 and are just removed; entries with a
                // positive ID are recorded in _Deleted before removal.
                if (v.ID > 0)
                {
                    _Deleted.Add(v);
                }
                _Values.Remove(v);
            }
        }

        public void Add(int key, string value)
        {
            _Values.Add(new values() { ID = key, value = value });
        }
    }
}
