/*
 * Lists, adds, edits and deletes the elements of one label template. It works on the LabelData
 * dictionary of the LabelDesigner's paginator and copies each saved change into the LabelItems
 * table for TemplateID. LabelDesigner must be set, through init or the public field, before the
 * window loads, because the Loaded handler fills the grid from it. Picking a grid row highlights
 * that element, copies its settings into the editor fields and shows a fresh XPS preview. Edit
 * applies field changes straight to the live element, keeping a snapshot that Cancel restores,
 * while Add builds a new element only on Save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;
using Privemex.Framework;
using static Privemex.Framework.IdeaTemplatePrintingLabel;

namespace Fly
{  
    public partial class LabelElements : IdeaWindow
    {
        /// <summary>
        /// 1 while an existing element is being edited, otherwise 0. GetLabelFromWindow writes the
        /// fields back into an element only when this is 1.
        /// </summary>
        int editMode = 0;
        public int TemplateID { get; set; }
        public LabelDesigner LabelDesigner;
        /// <summary>
        /// Copy of the element's settings taken when Edit is pressed. Cancel copies it back into
        /// the live element, because edits are applied to that element as they are typed.
        /// </summary>
        LabelSettingType OrignalElemnt;
        /// <summary>
        /// The preview package now shown in the designer's viewer. It is kept so it can be closed
        /// when the next preview replaces it.
        /// </summary>
        XpsDocument previewXps;

        public LabelElements()
        {
            this.InitializeComponent();
            this.Loaded += LabelElements_Loaded;
            ElemntsGrid.SelectionChanged += ElemntsGrid_SelectionChanged;

        }
        private void ElemntsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reset first: filling the fields below fires their change handlers, and with editMode
            // at 0 those handlers leave the element untouched.
            editMode = 0;
            if (ElemntsGrid.SelectedIndex > -1)
            {
                // Clears every highlight so that only the selected element is marked in the
                // preview.
                foreach (var item in this.LabelDesigner.Lastpaginator.LabelData)
                {
                    item.Value.HighLight = false;
                }
                // Column 1 is the hidden ID column and holds the element type's integer value.
                var typeID = (ElemntsGrid._GetCellValue(ElemntsGrid.SelectedIndex, 1)).ToInt();
                var Label = this.LabelDesigner.Lastpaginator.LabelData[(LabelItemType)typeID];
                Label.HighLight = true;


                // TypeList items are numbered by their position in Enum.GetValues. Using the enum
                // value as the index therefore matches only while the enum values run 0, 1, 2… in
                // that order.
                TypeList.SelectedIndex = typeID;
                TypeList.ScrollIntoView(TypeList.SelectedItem);
               


                var IsFont = false;
                try
                {
                    // The System.Drawing.FontFamily constructor throws when no installed family
                    // has that name. The exception is swallowed, and the font list is then left as
                    // it was.
                    new FontFamily(Label.FontName);
                    IsFont = true;  
                }
                catch (Exception ex)
                {
                    
                }


                if (IsFont)
                {
                    // FontList was built from Families in the same order, so a position in
                    // Families is also a position in FontList. A result of -1 clears the list
                    // selection.
                    var index= System.Drawing.FontFamily.Families.ToList().IndexOf(new FontFamily( Label.FontName)) ;
                    FontList.SelectedIndex = index;
                    FontList.ScrollIntoView(FontList.SelectedItem);

                }


                // Values are shown with two decimals. For example, an angle of 90 appears as
                // "90.00".
                FontSizeTxt._Text = Label.FontSize.ToString("n2");
                AngelText._Text = Label.Angle.ToString("n2");
                IsBold.IsChecked = Label.FontBold;
                Exampletext._Text = Label.Example;
                XPostion._Text = Label.dblX.ToString("n2");
                YPostion._Text =Label. dblY.ToString("n2");
                AlignmentList.SelectedIndex = Label.Alignment;


                // A short GUID in the name gives each preview its own temp file, for example
                // FlyPrintPreview-(…)-7.xps for template 7.
                var xpsDocumentPath = Path.GetTempPath() + $"FlyPrintPreview-({Privemex.Framework.Engines.GetGuidShort()})-{this.TemplateID}.xps";

                var xpsDocument = new XpsDocument(xpsDocumentPath, FileAccess.ReadWrite);
                {

                    var xpsDocumentWriter = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
                    xpsDocumentWriter.Write(this.LabelDesigner.Lastpaginator);
                    this.LabelDesigner.viewer.Document = xpsDocument.GetFixedDocumentSequence();


                    // The previous package is closed only after the viewer has been given the new
                    // one.
                    previewXps?.Close();
                    previewXps = xpsDocument;
                }
            }

        }
        public void init(LabelDesigner LD)
        {

            this.LabelDesigner = LD;

        }


        private void LabelElements_Loaded(object sender, RoutedEventArgs e)
        {

            // The second column has width 0. It carries the element type's integer value, which
            // every handler reads back with _GetCellValue(row, 1).
            ElemntsGrid._AddColumn("elements", "elemnts", 250, ColumnDataTypesEnum.String, TextAlignment.Left, false, false, null, TextWrapping.NoWrap, null, null);
            ElemntsGrid._AddColumn("ID", "ID", 0, ColumnDataTypesEnum.String, TextAlignment.Left, true, false, null, TextWrapping.NoWrap, null, null);
            // One grid row for each element already in the template, showing the type name and its
            // integer value.
            foreach (var item in this.LabelDesigner.Lastpaginator.LabelData)
            {

                ElemntsGrid.AddDataWithNewRow(new object[] { item.Key.ToString(), (int)item.Key });

            }




            var typeListItems = new ObservableCollection<KeyValuePair<int, string>>();
            var itemTypes = Enum.GetValues(typeof(LabelItemType));
            var i = 0;
            // Every enum value is offered, including types the template already uses. SaveButton
            // rejects duplicates.
            foreach (var item in itemTypes)
            {
                typeListItems.Add(new KeyValuePair<int, string>(i, item.ToString()));
                i++;

            }
            this.TypeList.ItemsSource = typeListItems;



            var FontListitems = new ObservableCollection<KeyValuePair<int, string>>();
            i = 0;
            foreach (var item in System.Drawing.FontFamily.Families)
            {
                FontListitems.Add(new KeyValuePair<int, string>(i, item.Name));
                i++;

            }
            this.FontList.ItemsSource = FontListitems;



            // Each field change pushes the form into the selected element and refreshes the
            // preview. This only takes effect in edit mode; otherwise GetLabelFromWindow returns
            // null.
            XPostion.Textbox.TextChanged += (s1, e1) => { GetLabelFromWindow(); };
            YPostion.Textbox.TextChanged += (s1, e1) => { GetLabelFromWindow(); };
            Exampletext.Textbox.TextChanged += (s1, e1) => { GetLabelFromWindow(); };
            AngelText.Textbox.TextChanged += (s1, e1) => { GetLabelFromWindow(); };
            FontSizeTxt.Textbox.TextChanged += (s1, e1) => { GetLabelFromWindow(); };
            IsBold.Checked += (s1, e1) => { GetLabelFromWindow(); };
            IsBold.Unchecked += (s1, e1) => { GetLabelFromWindow(); };
            AlignmentList.SelectionChanged += (s1, e1) => { GetLabelFromWindow(); };

        }

        /// <summary>
        /// In edit mode, copies every editor field into the selected element's object in LabelData
        /// and re-renders the preview. It returns that element, or null when not editing.
        /// </summary>
        private LabelSettingType GetLabelFromWindow()
        {
            if (editMode == 1)
            {
                var typeID = (ElemntsGrid._GetCellValue(ElemntsGrid._SelectedRow, 1)).ToInt();
                var Label = this.LabelDesigner.Lastpaginator.LabelData[(LabelItemType)typeID];

                Label.Alignment = AlignmentList.SelectedIndex;
                Label.Angle = AngelText._Text.ToDouble();
                Label.dblX = XPostion._Text.ToDouble();
                Label.dblY = YPostion._Text.ToDouble();
                Label.FontBold = (bool)IsBold.IsChecked;
                // The font size is read as an integer, even though it is displayed with two
                // decimals.
                Label.FontSize = FontSizeTxt._Text.ToInt();
                // Falls back to "Segoe UI" when no font is selected in the list.
                Label.FontName = "Segoe UI";
                if (FontList.SelectedItem != null)
                {
                    Label.FontName = ((KeyValuePair<int, string>)FontList.SelectedItem).Value;

                }
                Label.Example = Exampletext._Text;
                // The dictionary key is not changed here. TypeList is disabled during edit, so
                // this assigns the type the element already has.
                Label.ItemType = (LabelItemType)TypeList.SelectedIndex;



                this.LabelDesigner.PreviewLabel(TemplateID);
                return Label;


            }
            else
            {
                return null;
            }



        }

        private void AddButton_Click(object sender, RoutedEventArgs e) //New
        {
            // Kept at 0 so that resetting the fields does not overwrite the element selected in
            // the grid.
            editMode = 0;

            // Hides the grid and the action buttons so that only Save or Cancel can end the add.
            // TypeList stays enabled so a type can be picked.
            Buttons.Visibility = ElemntsGrid.Visibility = Visibility.Hidden;
            OptionGrid.IsEnabled = true;
            // New elements start at position 0,0 with angle 0, bold, size 12 and the first
            // alignment.
            YPostion._Text = AngelText._Text = XPostion._Text = "0";

            IsBold.IsChecked = true;
            FontSizeTxt._Text = "12";
            AlignmentList.SelectedIndex = 0;

            ExitButton.Visibility = Visibility.Collapsed;
            SaveButton.Visibility = Visibility.Visible;
            CancelButton.Visibility = Visibility.Visible;
            Exampletext._Text = "";

        }
        private void EditButton_Click(object sender, RoutedEventArgs e)//Edit
        {
            // Set before anything else so that later field changes go straight into the selected
            // element.
            editMode = 1;
            var typeID = (ElemntsGrid._GetCellValue(ElemntsGrid._SelectedRow, 1)).ToInt();
            LabelSettingType label = this.LabelDesigner.Lastpaginator.LabelData[(LabelItemType)typeID];

            // Field-by-field copy, so that live edits to label do not also change the snapshot.
            OrignalElemnt = new LabelSettingType
            {
                Alignment = label.Alignment,
                Angle = label.Angle,
                dblX = label.dblX,
                dblY = label.dblY,
                FontBold = label.FontBold,
                FontSize = label.FontSize,
                FontName = label.FontName,
                Example = label.Example,
                ItemType = label.ItemType,
                HighLight = label.HighLight,

            };




            // The type is the dictionary key and, together with LabelID, identifies the database
            // row, so it cannot change during an edit.
            TypeList.IsEnabled = false;
            Buttons.Visibility = ElemntsGrid.Visibility = Visibility.Hidden;
            OptionGrid.IsEnabled = true;

            ExitButton.Visibility = Visibility.Collapsed;
            SaveButton.Visibility = Visibility.Visible;
            CancelButton.Visibility = Visibility.Visible;

        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {

            var typeID = (ElemntsGrid._GetCellValue(ElemntsGrid._SelectedRow, 1)).ToInt();
            // Asks for confirmation and shows the element's type name in the prompt.
            if (new IdeaMessage().Confirm("هل تود حذف " + "\n" + " " + (LabelItemType)typeID, false))
            {
                var bulk = new IdeaBulkSql();
                if (bulk.OpenConnection())
                {
                    // The row is addressed by element type and template ID.
                    bulk.Exec("delete from LabelItems where ItemType = " + typeID + " and LabelID = " + this.TemplateID, "", "");
                    bulk.Execute();
                }

                // The grid, the dictionary and the preview are updated whether or not the database
                // connection opened.
                ElemntsGrid._DeleteRow(ElemntsGrid._SelectedRow);

                this.LabelDesigner.Lastpaginator.LabelData.Remove((LabelItemType)typeID);
                this.LabelDesigner.PreviewLabel(this.TemplateID);

            }

        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // An element cannot be saved with empty example text.
            if (Exampletext._Text.Length == 0)
            {
                new IdeaMessage().MessageBox("يجب اضافه عينه للعنصر", IdeaMessage.DialogIcons.error);
                return;
            }
            if (editMode == 0)
            {
                // LabelData holds at most one element per type, and Dictionary.Add would throw on
                // a repeated key.
                if (this.LabelDesigner.Lastpaginator.LabelData.ContainsKey((LabelItemType)TypeList.SelectedIndex))
                {
                    new IdeaMessage().MessageBox("نوع العنصر موجود من قبل", IdeaMessage.DialogIcons.error);
                    return;
                }

                var label = new LabelSettingType
                {
                    Alignment = AlignmentList.SelectedIndex,
                    Angle = AngelText._Text.ToDouble(),

                    dblX = XPostion._Text.ToDouble(),
                    dblY = YPostion._Text.ToDouble(),
                    FontBold = (bool)IsBold.IsChecked,
                    FontSize = FontSizeTxt._Text.ToInt(),
                    FontName = FontList.SelectedItem != null ? ((KeyValuePair<int, string>)FontList.SelectedItem).Value : "Segoe UI",
                    Example = Exampletext._Text,
                    ItemType = (LabelItemType)TypeList.SelectedIndex,


                };



                this.LabelDesigner.Lastpaginator.LabelData.Add((LabelItemType)TypeList.SelectedIndex, label);

                var bulk = new IdeaBulkSql();
                if (bulk.OpenConnection())
                {
                    // Doubles are formatted with the invariant culture so the decimal separator is
                    // always a dot; an angle of 12.5 becomes 12.5, not 12,5. Single quotes in text
                    // values are doubled before they go into the SQL text.
                    bulk.Exec(@"INSERT INTO LabelItems (Alignment, Angle, ExampleData, FontBold, FontName, FontSize, ItemType, LabelID, X, Y)" +
                        "VALUES(" + label.Alignment + ", " + label.Angle.ToString(CultureInfo.InvariantCulture) + ", '" + label.Example.Replace("'", "''") + "', " + (label.FontBold ? "1" : "0") + ", '" + label.FontName.Replace("'", "''") + "', " + label.FontSize + ", " + (int)label.ItemType + ", " + this.TemplateID + "," + label.dblX.ToString(CultureInfo.InvariantCulture) + ", " + label.dblY.ToString(CultureInfo.InvariantCulture) + ")", "", "");
                    bulk.Execute();
                }


                // The new grid row follows the same layout as in Loaded: type name, then integer
                // value.
                ElemntsGrid.AddDataWithNewRow(new object[] { ((LabelItemType)TypeList.SelectedIndex).ToString(), TypeList.SelectedIndex });
            }
            else
            {
                // In edit mode the element in LabelData already holds the new values from the live
                // edits, so only the database row is updated.
                var bulk = new IdeaBulkSql();
                if (bulk.OpenConnection())
                {
                    string fontName = FontList.SelectedItem != null ? ((KeyValuePair<int, string>)FontList.SelectedItem).Value : "Segoe UI";
                    // string.Format with the invariant culture keeps doubles such as 3.5 in dot
                    // form inside the SQL.
                    bulk.Exec(string.Format(CultureInfo.InvariantCulture, "UPDATE LabelItems SET Alignment={0}, Angle={1}, ExampleData='{2}', FontBold={3}, FontName='{4}', FontSize={5}, X={6}, Y={7} Where ItemType={8} And LabelID={9}", AlignmentList.SelectedIndex, AngelText._Text.ToDouble(), Exampletext._Text.Replace("'", "''"), (bool)IsBold.IsChecked ? 1 : 0, fontName.Replace("'", "''"), FontSizeTxt._Text.ToInt(), XPostion._Text.ToDouble(), YPostion._Text.ToDouble(), TypeList.SelectedIndex, TemplateID), "", "");
                    bulk.Results +=(s1, e1) => {  };
                    bulk.Execute();


                }
            }




            // Returns the window to browsing state and leaves edit mode.
            TypeList.IsEnabled = true;
            Buttons.Visibility = ElemntsGrid.Visibility = Visibility.Visible;
            OptionGrid.IsEnabled = false;


            ExitButton.Visibility = Visibility.Visible;
            SaveButton.Visibility = Visibility.Collapsed;
            CancelButton.Visibility = Visibility.Collapsed;

            this.LabelDesigner.PreviewLabel(this.TemplateID);
            editMode = 0;

        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Only an edit changed a live element. An add did not touch LabelData, so it needs no
            // restore.
            if (editMode == 1)
            {
                TypeList.IsEnabled = true;
                var typeID = (ElemntsGrid._GetCellValue(ElemntsGrid._SelectedRow, 1)).ToInt();
                LabelSettingType label = this.LabelDesigner.Lastpaginator.LabelData[(LabelItemType)typeID];
                // Every property is copied back from the snapshot into the same object, so the
                // dictionary entry and the preview show the pre-edit values again.
                label.Alignment = OrignalElemnt.Alignment;
                label.Angle = OrignalElemnt.Angle;

                label.dblX = OrignalElemnt.dblX;
                label.dblY = OrignalElemnt.dblY;
                label.FontBold = OrignalElemnt.FontBold;
                label.FontSize = OrignalElemnt.FontSize;
                label.FontName = OrignalElemnt.FontName;
                label.Example = OrignalElemnt.Example;
                label.ItemType = OrignalElemnt.ItemType;
                label.HighLight = OrignalElemnt.HighLight;
                this.LabelDesigner.PreviewLabel(this.TemplateID);
            }
            Buttons.Visibility = ElemntsGrid.Visibility = Visibility.Visible;
            OptionGrid.IsEnabled = false;

            ExitButton.Visibility = Visibility.Visible;
            SaveButton.Visibility = Visibility.Collapsed;
            CancelButton.Visibility = Visibility.Collapsed;
            // Selecting row 0 runs the grid's selection handler again when the selection actually
            // changes. That handler refills the fields and rebuilds the preview.
            ElemntsGrid.SelectedIndex= 0;
            editMode = 0;


        }

        /// <summary>
        /// Handler for TypeList selection changes; it changes the element only in edit mode.
        /// </summary>
        private void TypeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GetLabelFromWindow();
        }

        /// <summary>
        /// Handler for FontList selection changes; it changes the element only in edit mode.
        /// </summary>
        private void FontList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GetLabelFromWindow();


        }
    }
}
