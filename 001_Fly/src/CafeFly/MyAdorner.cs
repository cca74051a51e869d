/*
 * Draws a dark orange frame around a category button and places two small buttons just right of
 * it. The "x" button removes the category button from its parent StackPanel. The "o" button opens
 * MenuCategoryData on it and then copies its caption and colors into the matching category of the
 * menu. Both small buttons live in a VisualCollection that the overrides expose to WPF as this
 * adorner's children, and ArrangeOverride positions them on each layout pass.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Privemex.Framework;

namespace Fly
{
    public class MyAdorner : Adorner
    {
        VisualCollection visualChildren;
        Button deleteButton = new Button();
        Button propertiesButton = new Button();

        public MyAdorner(FrameworkElement targetElement, Menus.MenuClass menu) : base(targetElement)
        {
            this.visualChildren = new VisualCollection(this);
            // Delete Button
            this.deleteButton.Width = 14;
            this.deleteButton.Height = 14;
            this.deleteButton.FontSize = 8;
            this.deleteButton.Content = "x";
            // The cast means the adorned element's parent must be a StackPanel.
            this.deleteButton.Click += (sender2, e2) => ((StackPanel)targetElement.Parent).Children.Remove(targetElement);
            // Properties Button
            this.propertiesButton.Width = 14;
            this.propertiesButton.Height = 14;
            this.propertiesButton.FontSize = 8;
            this.propertiesButton.Content = "o";
            this.propertiesButton.Click += (s2, e2) =>
            {
                new MenuCategoryData() { _buttonRef = (Button)targetElement }.ShowDialog();
                // ShowDialog blocks until the dialog closes, so this lookup sees the button after
                // Save or Cancel; the category is matched by comparing its Guid with the button's
                // Tag.
                var d = menu.Categories.FirstOrDefault(c => c.Guid == ((Button)targetElement).Tag.ToString());
                if (d == null)
                {
                    return;
                }
                if (((Button)targetElement).Content is TextBlock t)
                {
                    // The record is removed and re-added, so the edited category moves to the end
                    // of the list.
                    menu.Categories.Remove(d);
                    d.Name = t.Text;
                    d.ForeColor = t.Foreground.BrushToHex();
                    d.BackColor = ((Button)targetElement).Background.BrushToHex();
                    menu.Categories.Add(d);
                }
            };
            // Add the buttons
            this.visualChildren.Add(deleteButton);
            this.visualChildren.Add(propertiesButton);
        }

        protected override int VisualChildrenCount
        {
            // Without these two overrides WPF would neither render nor hit-test the buttons.
            get { return this.visualChildren.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.visualChildren[index];
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            const int horizontalOffset = 2;
            Rect adornedElementRect = new Rect(this.AdornedElement.RenderSize);

            // Both sit 2 units right of the element; for a 100 by 40 element the delete button's
            // top-left is at (102, 26), flush with the bottom, and the properties button's is at
            // (102, 10), leaving a 2-unit gap between them.
            this.deleteButton.Arrange(new Rect(adornedElementRect.Right + horizontalOffset, adornedElementRect.Bottom - this.deleteButton.Height, deleteButton.Width, deleteButton.Height));
            this.propertiesButton.Arrange(new Rect(adornedElementRect.Right + horizontalOffset, adornedElementRect.Bottom - 30, propertiesButton.Width, propertiesButton.Height));

            return finalSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect adornedElementRect = new Rect(this.AdornedElement.RenderSize);
            Pen renderPen = new Pen(Brushes.DarkOrange, 2);
            // A null fill draws only the outline, so the adorned button stays visible beneath it.
            drawingContext.DrawRectangle(null, renderPen, adornedElementRect);
        }
    }
}
