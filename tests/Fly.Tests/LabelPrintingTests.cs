using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
using Privemex.Framework;
using IdeaTemplatePrintingLabel = Fly.windows.IdeaTemplatePrintingLabel;
using Xunit;

namespace Fly.Tests
{
    /// <summary>Printing the label bag and dosing labels through Fly.windows.IdeaTemplatePrintingLabel.</summary>
    public class LabelPrintingTests
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>A design as LoadLabel reads it from Labels and LabelItems: 5 x 3 cm labels with the item's name and its barcode.</summary>
        static IdeaTemplatePrintingLabel Design(int rows, int columns, bool labelPrinter)
        {
            var label = new IdeaTemplatePrintingLabel("", labelPrinter);
            void Set(string field, object value) => typeof(IdeaTemplatePrintingLabel).GetField(field, Private).SetValue(label, value);
            Set("Rows", rows);
            Set("Columns", columns);
            Set("LabelWidth", 5f);
            Set("LabelHeight", 3f);
            var items = (Dictionary<LabelItemType, IdeaTemplatePrintingLabel.LabelSettingType>)typeof(IdeaTemplatePrintingLabel).GetField("LabelData", Private).GetValue(label);
            items[LabelItemType.ItemName] = new IdeaTemplatePrintingLabel.LabelSettingType { ItemType = LabelItemType.ItemName, FontName = "Arial", FontSize = 8, dblX = 0.3, dblY = 0.3 };
            items[LabelItemType.barCode] = new IdeaTemplatePrintingLabel.LabelSettingType { ItemType = LabelItemType.barCode, FontName = "Arial", FontSize = 8, dblX = 0.3, dblY = 1.5 };
            return label;
        }

        /// <summary>One row of LabalBag's grid as its Print button hands it over.</summary>
        static List<labelItems> Bag(string code, string name) => new List<labelItems>
        {
            new labelItems { Type = LabelItemType.barCode, data = code },
            new labelItems { Type = LabelItemType.ItemName, data = name },
            new labelItems { Type = LabelItemType.Price, data = "25.00 EGP" },
        };

        /// <summary>Pixels per millimetre as the graphics draws text in millimetres (libgdiplus takes them as pixels).</summary>
        static float PixelsPerMm()
        {
            using (var b = new Bitmap(450, 60))
            using (var g = Graphics.FromImage(b))
            using (var font = new Font("Arial", 8))
            {
                g.Clear(Color.White);
                g.PageUnit = GraphicsUnit.Millimeter;
                g.DrawString("|", font, Brushes.Black, 100, 0);
                for (int x = 0; x < b.Width; x++)
                    for (int y = 0; y < b.Height; y++)
                        if (b.GetPixel(x, y).R < 128) return x / 100f;
                return 0;
            }
        }

        /// <summary>Prints the next page and tells which cells of the sheet got ink, top row first ("#" printed, "." empty).</summary>
        static string[] PrintPage(IdeaTemplatePrintingLabel label, out bool morePages)
        {
            int rows = (int)typeof(IdeaTemplatePrintingLabel).GetField("Rows", Private).GetValue(label);
            int columns = (int)typeof(IdeaTemplatePrintingLabel).GetField("Columns", Private).GetValue(label);
            float pixelsPerCm = PixelsPerMm() * 10;
            using (var page = new Bitmap((int)(columns * 5 * pixelsPerCm), (int)((rows + 1) * 3 * pixelsPerCm)))
            using (var g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                var e = new PrintPageEventArgs(g, Rectangle.Empty, Rectangle.Empty, null);
                typeof(IdeaTemplatePrintingLabel).GetMethod("pd_PrintPage", Private).Invoke(label, new object[] { null, e });
                morePages = e.HasMorePages;

                var sheet = new string[rows];
                for (int r = 0; r < rows; r++)
                    for (int c = 0; c < columns; c++)
                    {
                        bool ink = false;
                        for (int x = (int)(c * 5 * pixelsPerCm); x < (int)((c + 1) * 5 * pixelsPerCm) && !ink; x++)
                            for (int y = (int)(r * 3 * pixelsPerCm); y < (int)((r + 1) * 3 * pixelsPerCm) && !ink; y++)
                                ink = page.GetPixel(x, y).R < 128;
                        sheet[r] += ink ? "#" : ".";
                    }
                return sheet;
            }
        }

        [Fact]
        public void ASheetIsFilledFromItsBottomRowAndWhatDoesNotFitGoesOnTheNextPage()
        {
            var label = Design(2, 3, false);
            label.AddLabelData(Bag("6221", "Vit C"), 4);
            label.AddLabelData(Bag("6222", "Zinc"), 3);
            // LabalBag's row and column boxes left empty: SetPostion(0, 0) keeps the start at 0, 0

            Assert.Equal(new[] { "###", "###" }, PrintPage(label, out bool more));
            Assert.True(more);
            Assert.Equal(new[] { "...", "#.." }, PrintPage(label, out more));
            Assert.False(more);
        }

        [Fact]
        public void PrintingStartsAtTheChosenColumnAndALabelPrinterPrintsOneDesignPerPage()
        {
            var sheet = Design(2, 3, false);
            sheet.AddLabelData(Bag("6221", "Vit C"), 4);
            typeof(IdeaTemplatePrintingLabel).GetField("StartingColumn", Private).SetValue(sheet, 2);   // as SetPostion(0, 2) sets it (its body names IdeaMessage)
            Assert.Equal(new[] { "##.", ".##" }, PrintPage(sheet, out bool more));
            Assert.False(more);

            // A design with a left margin of one label's width: the sheet's first label prints in its second column.
            var margin = Design(1, 2, false);
            typeof(IdeaTemplatePrintingLabel).GetField("LeftMargin", Private).SetValue(margin, 5f);   // as LoadLabel reads it
            margin.AddLabelData(Bag("6221", "Vit C"), 1);
            Assert.Equal(new[] { ".#" }, PrintPage(margin, out more));

            // A gap between columns of one label's width (LabelEditWindow's ColumnsGap, read as VGap) comes between each two labels.
            var gap = Design(1, 3, false);
            typeof(IdeaTemplatePrintingLabel).GetField("VGap", Private).SetValue(gap, 5f);
            gap.AddLabelData(Bag("6221", "Vit C"), 2);
            Assert.Equal(new[] { "#.#" }, PrintPage(gap, out more));

            // Right-aligned texts end at the right edge of their own label, in every column.
            var right = Design(1, 2, false);
            var settings = (Dictionary<LabelItemType, IdeaTemplatePrintingLabel.LabelSettingType>)typeof(IdeaTemplatePrintingLabel).GetField("LabelData", Private).GetValue(right);
            foreach (var setting in settings.Values) { setting.Alignment = 2; setting.dblX = 0; }
            right.AddLabelData(Bag("6221", "Vit C"), 2);
            Assert.Equal(new[] { "##" }, PrintPage(right, out more));

            var roll = Design(1, 1, true);
            roll.AddLabelData(Bag("6221", "Vit C"), 2);
            Assert.Equal(new[] { "#" }, PrintPage(roll, out more));
            Assert.True(more);
            Assert.Equal(new[] { "#" }, PrintPage(roll, out more));
            Assert.False(more);
        }

        [Fact]
        public void TheBarcodeIsTheInterleaved2of5TextOfTheDigitsOfTheCode()
        {
            var label = new IdeaTemplatePrintingLabel("", false);
            // LabalBag: the item code followed by the expiry month and year; an odd count of digits gets a leading 0
            Assert.Equal("{&6* %;}", label.Get2of5I2("6221000" + "05" + "27"));
            Assert.Equal("{\u00C3\u00C7}", label.Get2of5I2("9599"));
            // codes with letters, and the dosing label's pharmacist line (sent as Bar_Code): only the digits are coded
            Assert.Equal("{,B}", label.Get2of5I2("AB-1234"));
            Assert.Equal("{}", label.Get2of5I2("الصيدلى : أحمد"));
        }
    }
}
