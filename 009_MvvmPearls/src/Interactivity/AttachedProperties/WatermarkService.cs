/*
 * Setting the attached Watermark property on a TextBox hooks the box's Loaded and TextChanged
 * events to Update. Update removes any watermark adorner from the box's adorner layer and adds a
 * new one while the text is empty and a watermark is set. Elements that are not text boxes are
 * ignored.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MvvmPearls.Interactivity.AttachedProperties
{
    /// <summary>
    /// Shows a watermark (a grey hint text) over an empty text box.
    /// </summary>
    public static class WatermarkService
    {
        /// <summary>
        /// The default is null, which shows no watermark.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.RegisterAttached("Watermark", typeof(object), typeof(WatermarkService),
                new FrameworkPropertyMetadata(null, OnWatermarkChanged));

        public static object GetWatermark(DependencyObject d)
        {
            return d.GetValue(WatermarkProperty);
        }

        public static void SetWatermark(DependencyObject d, object value)
        {
            d.SetValue(WatermarkProperty, value);
        }

        private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = d as TextBox;
            if (textBox == null)
                return;

            // Removing before adding keeps repeated property changes from stacking the handlers.
            // The handlers stay attached after the watermark is set back to null, and Update then
            // just adds nothing.
            textBox.Loaded -= OnUpdate;
            textBox.TextChanged -= OnUpdate;
            textBox.Loaded += OnUpdate;
            textBox.TextChanged += OnUpdate;
            // Before the box is in a visual tree it has no adorner layer and Update returns early;
            // the Loaded handler runs it again once the box is loaded.
            Update(textBox);
        }

        private static void OnUpdate(object sender, RoutedEventArgs e)
        {
            Update((TextBox)sender);
        }

        /// <summary>
        /// Puts the watermark adorner on the text box while it is empty, and takes it off otherwise.
        /// </summary>
        private static void Update(TextBox textBox)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(textBox);
            if (layer == null)
                return;

            Adorner[] adorners = layer.GetAdorners(textBox);
            if (adorners != null)
            {
                foreach (Adorner adorner in adorners)
                {
                    // Only watermark adorners are removed; other adorners on the box stay.
                    if (adorner is WatermarkAdorner)
                        layer.Remove(adorner);
                }
            }

            object watermark = GetWatermark(textBox);
            // Any watermark object is shown through its ToString.
            if (watermark != null && string.IsNullOrEmpty(textBox.Text))
                layer.Add(new WatermarkAdorner(textBox, watermark.ToString()));
        }

        private class WatermarkAdorner : Adorner
        {
            private readonly string m_text;

            public WatermarkAdorner(TextBox textBox, string text)
                : base(textBox)
            {
                m_text = text;
                // Not hit-testable, so clicks on the watermark reach the text box beneath it.
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                var textBox = (TextBox)AdornedElement;
                var text = new FormattedText(m_text, CultureInfo.CurrentUICulture, textBox.FlowDirection,
                    new Typeface(textBox.FontFamily, FontStyles.Italic, textBox.FontWeight, textBox.FontStretch),
                    textBox.FontSize, Brushes.Gray);
                // The text starts inside the border and padding, offset 2 across and 1 down.
                var origin = new Point(textBox.BorderThickness.Left + textBox.Padding.Left + 2,
                    textBox.BorderThickness.Top + textBox.Padding.Top + 1);
                drawingContext.DrawText(text, origin);
            }
        }
    }
}
