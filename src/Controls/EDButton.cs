/*
 * Provides a WPF button whose look comes from a default style found by its own type. Colours,
 * corner rounding and an icon-font glyph are exposed as dependency properties. After the template
 * is applied, the control finds the part named FontIconBlock and sets its margin from
 * OnlyFontIcon, and the OnlyFontIcon change callback repeats that whenever the value changes
 * later. Mouse-down turns Focusable off before the base button handles the press, and mouse-up
 * turns it back on, so a click leaves keyboard focus where it was.
 */
using CloudConnector.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CloudConnector.Controls
{
    public class EDButton : Button
    {
        public static readonly Color Black10PercentColor = ColorUtility.FromString("#e5e5e5");
        /// <summary>
        /// Font family loaded from a pack URI pointing at the assembly's Resources folder. It is
        /// the default value of IconFontFamily.
        /// </summary>
        public static readonly FontFamily FontAwesome = new FontFamily(new Uri("pack://application:,,,/CloudConnector;component/Resources/"), "./#FontAwesome");

        /// <summary>
        /// Registered with a default of true; the CLR wrapper below offers only a getter.
        /// </summary>
        private static readonly DependencyProperty IsDefaultButtonProperty = DependencyProperty.Register("IsDefaultButton", typeof(bool), typeof(EDButton),
            new FrameworkPropertyMetadata(true));

        private static readonly DependencyProperty UseBrightForegroundProperty = DependencyProperty.Register("UseBrightForeground", typeof(bool), typeof(EDButton),
            new FrameworkPropertyMetadata(false));

        private static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register("BackgroundColor", typeof(Color?), typeof(EDButton), 
            new FrameworkPropertyMetadata(Black10PercentColor));

        private static readonly DependencyProperty MouseOverBackgroundColorProperty = DependencyProperty.Register("MouseOverBackgroundColor", typeof(Color?), typeof(EDButton),
            new PropertyMetadata(ColorUtility.FromString("#0C000000")));

        private static readonly DependencyProperty IsPressedBackgroundColorProperty = DependencyProperty.Register("IsPressedBackgroundColor", typeof(Color?), typeof(EDButton),
            new PropertyMetadata(ColorUtility.FromString("#1B000000")));

        private static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(EDButton),
            new PropertyMetadata(new CornerRadius()));

        private static readonly DependencyProperty FontIconProperty = DependencyProperty.Register("FontIcon", typeof(string), typeof(EDButton),
            new PropertyMetadata(null));

        public bool OnlyFontIcon
        {
            get { return (bool)GetValue(OnlyFontIconProperty); }
            set { SetValue(OnlyFontIconProperty, value); }
        }

        private static readonly DependencyProperty IconFontFamilyProperty = DependencyProperty.Register("IconFontFamily", typeof(FontFamily), typeof(EDButton),
            new PropertyMetadata(FontAwesome));

        /// <summary>
        /// Declared after the OnlyFontIcon wrapper. This works because the wrapper only reads the
        /// field at run time, after all static fields have been initialised.
        /// </summary>
        private static readonly DependencyProperty OnlyFontIconProperty = DependencyProperty.Register("OnlyFontIcon", typeof(bool), typeof(EDButton),
            new PropertyMetadata(false, OnlyFontIconChangedCallback));

        private static readonly DependencyProperty FontIconForegroundColorProperty = DependencyProperty.Register("FontIconForegroundColor", typeof(Color?), typeof(EDButton),
            new PropertyMetadata(ColorUtility.FromString("#FF4d4d4d")));

        /// <summary>
        /// The change callback keeps FontIconMouseOverForegroundColorIsSet equal to whether the
        /// newly assigned brush is non-null. Assigning a brush sets it to true, and clearing back
        /// to null sets it to false.
        /// </summary>
        private static readonly DependencyProperty FontIconMouseOverForegroundColorProperty = DependencyProperty.Register("FontIconMouseOverForegroundColor", typeof(Brush), typeof(EDButton),
            new PropertyMetadata(null, (o, args) => (o as EDButton).FontIconMouseOverForegroundColorIsSet = args.NewValue != null));

        private static readonly DependencyProperty FontIconMouseOverForegroundColorIsSetProperty = DependencyProperty.Register("FontIconMouseOverForegroundColorIsSet", typeof(bool), typeof(EDButton),
            new PropertyMetadata(false));

        public Color? BackgroundColor
        {
            get { return (Color?)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public Color? MouseOverBackgroundColor
        {
            get { return (Color?)GetValue(MouseOverBackgroundColorProperty); }
            set { SetValue(MouseOverBackgroundColorProperty, value); }
        }

        public Color? IsPressedBackgroundColor
        {
            get { return (Color?)GetValue(IsPressedBackgroundColorProperty); }
            set { SetValue(IsPressedBackgroundColorProperty, value); }
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public bool IsDefaultButton
        {
            get => (bool)GetValue(IsDefaultButtonProperty);
        }

        public bool UseBrightForeground
        {
            get => (bool)GetValue(UseBrightForegroundProperty);
        }

        public string FontIcon
        {
            get { return (string)GetValue(FontIconProperty); }
            set { SetValue(FontIconProperty, value); }
        }

        public FontFamily IconFontFamily
        {
            get { return (FontFamily)GetValue(IconFontFamilyProperty); }
            set { SetValue(IconFontFamilyProperty, value); }
        }

        public Color? FontIconForegroundColor
        {
            get { return (Color?)GetValue(FontIconForegroundColorProperty); }
            set { SetValue(FontIconForegroundColorProperty, value); }
        }

        public Brush FontIconMouseOverForegroundColor
        {
            get { return (Brush)GetValue(FontIconMouseOverForegroundColorProperty); }
            set { SetValue(FontIconMouseOverForegroundColorProperty, value); }
        }

        public bool FontIconMouseOverForegroundColorIsSet
        {
            get { return (bool)GetValue(FontIconMouseOverForegroundColorIsSetProperty); }
            set { SetValue(FontIconMouseOverForegroundColorIsSetProperty, value); }
        }


        static EDButton()
        {
            // Makes WPF look up the default style keyed by the EDButton type instead of reusing
            // the style of the base Button.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EDButton), new FrameworkPropertyMetadata(typeof(EDButton)));
        }

        /// <summary>
        /// Cached by OnApplyTemplate. It stays null until a template containing a TextBlock named
        /// FontIconBlock is applied.
        /// </summary>
        private TextBlock FontIconBlock { get; set; }

        

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            FontIconBlock = Template.FindName("FontIconBlock", this) as TextBlock;
            if (FontIconBlock != null)
            {
                // An icon-only button gets no margin. When text follows the icon, a right margin
                // of 5 separates the glyph from the content: OnlyFontIcon false gives Thickness(0,
                // 0, 5, 0). The change callback uses the same rule, so the two must stay in step.
                FontIconBlock.Margin = OnlyFontIcon ? new Thickness(0) : new Thickness(0, 0, 5, 0);
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Set before base handling, because the base button's mouse-down handling would
            // otherwise move keyboard focus onto it.
            Focusable = false;

            base.OnPreviewMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Restores focusability so Tab navigation can still reach the button. This sets true
            // on every mouse-up, whatever Focusable was before the press.
            Focusable = true;

            base.OnMouseUp(e);
        }

        private static void OnlyFontIconChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var edButton = d as EDButton;
            // Before the template is applied FontIconBlock is null, so nothing happens here.
            // OnApplyTemplate later sets the margin from the current OnlyFontIcon value.
            if (edButton != null && edButton.FontIconBlock != null)
            {
                edButton.FontIconBlock.Margin = edButton.OnlyFontIcon ? new Thickness(0) : new Thickness(0, 0, 5, 0);
            }
        }
    }
}
