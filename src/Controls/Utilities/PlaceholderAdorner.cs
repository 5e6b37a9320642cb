using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace CloudConnector.Controls.Utilities
{
    /// <summary>
    /// Adorner that is presented over the top of the designated element.
    /// </summary>
    public class PlaceholderAdorner : Adorner
    {
        /// <summary>
        /// Content of the presenter.
        /// </summary>
        private readonly ContentPresenter contentPresenter;

        /// <summary>
        /// Constructs a new placeholder adorner.
        /// </summary>
        /// <param name="adornedElement">Element to which this adorner is to be applied.</param>
        /// <param name="watermark">Watermark of the designated element.</param>
        /// <param name="optionalImage">An optional potential image displayed.</param>
        public PlaceholderAdorner(UIElement adornedElement, TextBox watermark, Image optionalImage) : base(adornedElement)
        {
            IsHitTestVisible = false;

            contentPresenter = new ContentPresenter();

            if (optionalImage == null)
            {
                contentPresenter.Content = watermark;
            }
            else
            {
                var grid = new Grid();

                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(20)});

                grid.Children.Add(watermark);
                grid.Children.Add(optionalImage);

                Grid.SetColumn(watermark, 0);
                Grid.SetColumn(optionalImage, 1);
                optionalImage.VerticalAlignment = VerticalAlignment.Center;
                contentPresenter.Content = grid;
            }

            // Bind the adorner's visibility to the adorned element's visibility
            var binding = new Binding("IsVisible") { Source = adornedElement, Converter = new BooleanToVisibilityConverter() };
            SetBinding(VisibilityProperty, binding);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        private Control Control
        {
            get { return (Control) AdornedElement; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return contentPresenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            contentPresenter.Measure(Control.RenderSize);
            return Control.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
