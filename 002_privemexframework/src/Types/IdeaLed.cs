using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Privemex.Framework
{
    /// <summary>A status light: green while _On, grey while off (the Barracuda link, a phone line).</summary>
    public class IdeaLed : Shape
    {
        public static readonly DependencyProperty _OnProperty = DependencyProperty.Register("_On", typeof(bool), typeof(IdeaLed),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, (d, e) => ((IdeaLed)d).Fill = (bool)e.NewValue ? Brushes.LimeGreen : Brushes.Gray));

        public bool _On
        {
            get { return (bool)GetValue(_OnProperty); }
            set { SetValue(_OnProperty, value); }
        }

        public IdeaLed()
        {
            Fill = Brushes.Gray;
            Stroke = Brushes.DimGray;
            StrokeThickness = 1;
            Width = 12;
            Height = 12;
        }

        protected override Geometry DefiningGeometry
            => new EllipseGeometry(new Rect(0, 0, double.IsNaN(Width) ? 12 : Width, double.IsNaN(Height) ? 12 : Height));
    }
}
