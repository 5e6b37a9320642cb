/*
 * Wraps a templated PasswordBox part so the password can be bound through a Password dependency
 * property, and adds a placeholder, default-value tracking and validation. Until OnApplyTemplate
 * finds PART_PasswordBox, every step that touches the inner box is skipped. The password flows
 * both ways: the inner box's PasswordChanged writes Password, and the Password change callback
 * writes the inner box only when the two differ, which ends the round trip. That same callback
 * recomputes IsDefault against DefaultText, and the IsDefault change callback raises
 * ChangedToDefault or ChangedFromDefault. The placeholder is an adorner over the inner box that
 * holds a shared, read-only EDTextBox.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using CloudConnector.Controls.Utilities;
using CloudConnector.Utilities;

namespace CloudConnector.Controls
{
    /// <summary>
    /// A password box with placeholder text, default value tracking and validation.
    /// </summary>
    public class EDPasswordBox : System.Windows.Controls.Control, IDefaultAwareControl, IValidationAwareControl
    {
        /// <summary>
        /// DependencyProperty to get the state of the validation error for this control.
        /// </summary>
        internal static readonly DependencyProperty IsValidationErrorProperty =
                        DependencyProperty.RegisterAttached("IsValidationError",
                                            typeof(bool),
                                             typeof(EDPasswordBox),
                                             new FrameworkPropertyMetadata
                                             (
                                               false,
                                               OnIsValidationErrorPropertyChanged
                                             )
                                             {
                                                 BindsTwoWayByDefault = true,
                                                 DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                             });

        /// <summary>
        /// DependencyProperty to store the message of the current validation error for this control.
        /// </summary>
        private static readonly DependencyProperty ValidationErrorMessageProperty =
            DependencyProperty.Register("ValidationErrorMessage",
                typeof(string), typeof(EDPasswordBox),
                new FrameworkPropertyMetadata(null));
                                        
        /// <summary>
        /// DependencyProperty that indicates the minimum length for the password.
        /// </summary>
        private static readonly DependencyProperty MinLengthProperty =
            DependencyProperty.Register("MinLength", typeof (int), typeof (EDPasswordBox));

        /// <summary>
        /// DependencyProperty to store the message shown when the password is shorter than the minimum length.
        /// </summary>
        private static readonly DependencyProperty MinLengthErrorMessageProperty =
            DependencyProperty.Register("MinLengthErrorMessage", typeof(string), typeof(EDPasswordBox));

        /// <summary>
        /// DependencyProperty to store the placeholder text of an empty password box.
        /// </summary>
        private static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.Register("PlaceholderText",
                typeof(string), typeof(EDPasswordBox),
                new FrameworkPropertyMetadata(null));
                         
        /// <summary>
        /// DependencyProperty to store the current password.
        /// </summary>
        private static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password",
                typeof(string),
                typeof(EDPasswordBox),
                new FrameworkPropertyMetadata
                (
                   (string)null,
                   OnPasswordPropertyChanged)
                );

        /// <summary>
        /// DependencyProperty to store if the current text is the default text.
        /// </summary>
        internal static readonly DependencyProperty IsDefaultProperty =
            DependencyProperty.Register("IsDefault",
                typeof(bool),
                typeof(EDPasswordBox),
                new FrameworkPropertyMetadata
                (
                   true,
                   OnIsDefaultPropertyChanged
                ));

        /// <summary>
        /// DependencyProperty to store the default text.
        /// </summary>
        internal static readonly DependencyProperty DefaultTextProperty =
            DependencyProperty.Register("DefaultText",
                typeof(string),
                typeof(EDPasswordBox),
                new FrameworkPropertyMetadata
                (
                   string.Empty,
                   OnDefaultTextPropertyChanged
                ));
                
        static EDPasswordBox()
        {
            // Makes the control use the default style keyed by its own type. That style must
            // supply a template containing a PasswordBox named PART_PasswordBox for
            // OnApplyTemplate to find.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (EDPasswordBox),
                new FrameworkPropertyMetadata(typeof (EDPasswordBox)));
        }

        /// <summary>
        /// Event to perform custom validation of the control by the programmer.
        /// </summary>
        public event Action<CustomValidationArguments> CustomValidation = delegate
        {
        };

        /// <summary>
        /// Event to trigger when the control changes from its default text to user value.
        /// </summary>
        public event EventHandler ChangedFromDefault = delegate
        {
        };

        /// <summary>
        /// Event to trigger when the control changes from any user value to the default text.
        /// </summary>
        public event EventHandler ChangedToDefault = delegate
        {
        };

        /// <summary>
        /// Event to trigger when the password changes.
        /// </summary>
        public event Action<string> PasswordChanged = delegate
        {
        };

        /// <summary>
        /// Constructor in classes that derives from this class require a default constructor.
        /// </summary>
        public EDPasswordBox()
        {
            // Enabling or disabling the control rebuilds the placeholder, removing it first so
            // AddWatermark does not stack a second adorner. Disabling also clears the error state,
            // so a field is not left marked invalid when it becomes disabled.
            IsEnabledChanged += delegate
                                {
                                    RemoveWatermark();
                                    AddWatermark();

                                    if (!IsEnabled)
                                    {
                                        IsValidationError = false;
                                    }
                                };
        }

        /// <summary>
        /// Gets or sets the current password.
        /// </summary>
        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        /// <summary>
        /// Gets the validation state of the control.
        /// </summary>
        public bool IsValidationError
        {
            get { return (bool)GetValue(IsValidationErrorProperty); }
            set { SetValue(IsValidationErrorProperty, value); }
        }

        /// <summary>
        /// Gets the validation error message of the control.
        /// </summary>
        public string ValidationErrorMessage
        {
            get { return (string)GetValue(ValidationErrorMessageProperty); }
            set { SetValue(ValidationErrorMessageProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minimum length of the password.
        /// </summary>
        public int MinLength
        {
            get { return (int) GetValue(MinLengthProperty); }
            set { SetValue(MinLengthProperty, value); }
        }

        /// <summary>
        /// Validate reports this message when the password has fewer characters than MinLength.
        /// MinLength defaults to 0, so that check cannot fail until MinLength is set.
        /// </summary>
        public string MinLengthErrorMessage
        {
            get { return (string) GetValue(MinLengthErrorMessageProperty); }
            set { SetValue(MinLengthErrorMessageProperty, value); }
        }

        /// <summary>
        /// Gets or sets the placeholder text of the control.
        /// </summary>
        public string PlaceholderText
        {
            get { return (string)GetValue(PlaceholderTextProperty); }
            set { SetValue(PlaceholderTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the current password box.
        /// </summary>
        private PasswordBox InternalPasswordBox { get; set; }
      
        /// <summary>
        /// Gets or sets the place holder text box for this control.
        /// </summary>
        private EDTextBox PlaceholderTextBox { get; set; }

        /// <summary>
        /// Development-first approach: gets or sets a value that indicates if the current text is the default text.
        /// "Default" meaning that the user either didn't touch the field or resettet it.
        /// </summary>
        public bool IsDefault
        {
            get { return (bool)GetValue(IsDefaultProperty); }
            set { SetValue(IsDefaultProperty, value); }
        }

        /// <summary>
        /// Development-first approach: gets or sets the default text.
        /// ATTENTION: When DefaultText is set to null, it is set to an empty string instead.
        /// </summary>
        public virtual string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            // A null assigned here is stored as an empty string, so a value set through this
            // setter is never null.
            set { SetValue(DefaultTextProperty, value ?? string.Empty); }
        }

        /// <summary>
        /// Handles changes to the IsValidationError state of the control.
        /// </summary>
        private static void OnIsValidationErrorPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // ReSharper disable once UseNullPropagation
            var passwordBox = sender as EDPasswordBox;
            // Acts only after GetPlaceholderAdorner has created the placeholder text box; before
            // that there is nothing to update.
            if (passwordBox != null && passwordBox.PlaceholderTextBox != null)
            {
                passwordBox.PlaceholderTextBox.IsValidationError = (bool) args.NewValue;
            }
        }

        private static void OnPasswordPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var passwordBox = sender as EDPasswordBox;
            if (passwordBox == null)
                return;

            // IsDefault is recomputed only once the template has been applied. Example: with
            // DefaultText left at its default "", the user types "a", so IsDefault becomes false
            // and ChangedFromDefault fires. Deleting the "a" makes Password "" again, so IsDefault
            // becomes true and ChangedToDefault fires.
            if (passwordBox.InternalPasswordBox != null && passwordBox.DefaultText != null)
            {
                passwordBox.IsDefault = passwordBox.Password == passwordBox.DefaultText;
            }

            // The inner box is written only when its value differs. It then raises
            // PasswordChanged, and PasswordBoxPasswordChanged writes the same value back to
            // Password. Because the dependency property does not change, this callback does not
            // run a second time.
            if (passwordBox.InternalPasswordBox != null && passwordBox.InternalPasswordBox.Password != (string) args.NewValue)
            {
                passwordBox.InternalPasswordBox.Password = (string) args.NewValue;
            }

            if (passwordBox.InternalPasswordBox != null)
            {
                // A non-empty password removes the placeholder. An empty one rebuilds it even
                // while the box has focus, so clearing the field while typing brings the
                // placeholder back.
                if (!string.IsNullOrEmpty(passwordBox.InternalPasswordBox.Password))
                {
                    passwordBox.RemoveWatermark();
                }
                else
                {
                    passwordBox.RemoveWatermark();
                    passwordBox.AddWatermark();
                }
            }

            // Raised on every change of Password, whether the change came from typing or from
            // code. The empty delegate assigned at declaration means no null check is needed here.
            passwordBox.PasswordChanged(passwordBox.Password);
        }

        /// <summary>
        /// Handles changes to the IsDefaultProperty of the control and triggers events.
        /// </summary>
        private static void OnIsDefaultPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // This callback runs only when IsDefault actually flips, so each event fires once per
            // transition rather than on every keystroke.
            var passwordBox = d as EDPasswordBox;
            if (passwordBox != null && passwordBox.DefaultText != null)
            {
                if ((bool)e.NewValue)
                {
                    passwordBox.ChangedToDefault(passwordBox, new EventArgs());
                }
                else
                {
                    passwordBox.ChangedFromDefault(passwordBox, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Handles changes to the DefaultTextProperty of the control.
        /// </summary>
        private static void OnDefaultTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = d as EDPasswordBox;
            if (passwordBox == null)
                return;

            var text = e.NewValue as string;

            // A null default makes any value count as default; otherwise the flag follows equality
            // with the current Password. Example: with Password "secret", setting DefaultText to
            // "secret" sets IsDefault to true and, if it was false, raises ChangedToDefault.
            passwordBox.IsDefault = text == null || text == passwordBox.Password;
        }


        /// <summary>
        /// Gets the PasswordBox out of the visual tree and triggers the creation of the placeholder.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Forces stretching every time the template is applied, overriding any
            // HorizontalAlignment set on the control. The placeholder text box later copies this
            // value.
            HorizontalAlignment = HorizontalAlignment.Stretch;

            // FindName returns null when the template has no PasswordBox with this name. The
            // control then has no inner box, shows no placeholder, and skips the sync steps.
            InternalPasswordBox = Template.FindName("PART_PasswordBox", this) as PasswordBox;
            if (InternalPasswordBox != null)
            {
                // Copies a Password that was set before the template existed into the inner box.
                // This happens before the PasswordChanged handler is attached, so the initial copy
                // is not echoed back through PasswordBoxPasswordChanged.
                InternalPasswordBox.Password = Password;

                InternalPasswordBox.GotFocus += PasswordBoxGotFocus;
                InternalPasswordBox.LostFocus += PasswordBoxLostFocus;

                InternalPasswordBox.PasswordChanged += PasswordBoxPasswordChanged;

                // Shows the placeholder at once if the password is empty. If no adorner layer
                // exists yet, AddWatermark adds nothing.
                AddWatermark();
            }
        }

        private void PasswordBoxPasswordChanged(object sender, RoutedEventArgs args)
        {
            // Pushes each edit made in the inner box into the Password property, which in turn
            // drives IsDefault, the placeholder and the PasswordChanged event.
            Password = InternalPasswordBox.Password;
        }

        private void PasswordBoxGotFocus(object sender, RoutedEventArgs args)
        {
            // The placeholder is hidden while the box has focus. It returns when focus leaves, but
            // only if the password is still empty.
            RemoveWatermark();
        }

        private void PasswordBoxLostFocus(object sender, RoutedEventArgs args)
        {
            AddWatermark();
        }

        /// <summary>
        /// Adds the watermark to the control if the password is empty and a placeholder text is set.
        /// </summary>
        internal void AddWatermark()
        {
            if (InternalPasswordBox == null)
                return;

            // Only an exactly empty inner password qualifies. An empty but non-null
            // PlaceholderText still adds an adorner. Each call adds a new adorner, so callers
            // remove any existing placeholder first when one may already be shown.
            if (InternalPasswordBox.Password == string.Empty && PlaceholderText != null)
            {
                var layer = AdornerLayer.GetAdornerLayer(InternalPasswordBox);
                if (layer != null)
                {
                    layer.Add(GetPlaceholderAdorner());
                }
            }
        }

        /// <summary>
        /// Removes the adorner with the placeholder text of the control.
        /// </summary>
        internal void RemoveWatermark()
        {
            if (InternalPasswordBox == null)
                return;

            var layer = AdornerLayer.GetAdornerLayer(InternalPasswordBox);

            if (layer != null)
            {
                // GetAdorners returns null when nothing is attached to the inner box, which is why
                // the method returns early here.
                var adornerArray = layer.GetAdorners(InternalPasswordBox);

                if (adornerArray == null)
                    return;

                foreach (var adorner in adornerArray)
                {
                    // Only placeholder adorners are removed; any other adorners on the inner box
                    // stay in place.
                    if (adorner is PlaceholderAdorner)
                    {
                        adorner.Visibility = Visibility.Collapsed;

                        layer.Remove(adorner);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the PlaceholderAdorner for the EDPasswordBox
        /// </summary>
        /// <returns>PlaceholderAdorner instance</returns>
        internal virtual PlaceholderAdorner GetPlaceholderAdorner()
        {
            // The placeholder text box is built once and reused by every adorner created later.
            // Its height, alignments and text are copied at that moment, so later changes to
            // PlaceholderText or to layout properties do not reach it.
            if (PlaceholderTextBox == null)
            {
                PlaceholderTextBox = new EDTextBox
                {
                    Foreground = new SolidColorBrush(Colors.Silver),
                    IsReadOnly = true,
                    DefaultText = null,
                    Height = Height,
                    ShowValidationErrorImage = false,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    VerticalAlignment = VerticalAlignment,
                    BorderThickness = new Thickness(0),
                    HorizontalAlignment = HorizontalAlignment,
                    HorizontalContentAlignment = HorizontalContentAlignment,
                    Text = PlaceholderText,
                };

                var validationErrorBinding = new Binding("IsValidationError");

                validationErrorBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                validationErrorBinding.Source = this;

                // Binds the IsValidationError attached value on the placeholder text box to this
                // control's IsValidationError, with this control set explicitly as the binding
                // source.
                PlaceholderTextBox.SetBinding(IsValidationErrorProperty, validationErrorBinding);

                var placeHolderEnabledBinding = new Binding { Path = new PropertyPath(IsEnabledProperty) };
                placeHolderEnabledBinding.Mode = BindingMode.TwoWay;
                placeHolderEnabledBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                placeHolderEnabledBinding.Source = this;

                // A two-way binding keeps the placeholder's IsEnabled equal to this control's
                // IsEnabled.
                BindingOperations.SetBinding(PlaceholderTextBox, IsEnabledProperty, placeHolderEnabledBinding);
            }

            // Every call wraps the shared text box in a new adorner, which is why each
            // AddWatermark is preceded by RemoveWatermark wherever a placeholder may already be
            // shown.
            var placeholderAdorner = new PlaceholderAdorner(
                InternalPasswordBox,
                PlaceholderTextBox,
                null);

            return placeholderAdorner;
        }

        /// <summary>
        /// Validates the control. Sets the validation error state and error message and sets the watermark if invalid.
        /// </summary>
        /// <returns>Whether the validation succeded or not.</returns>
        public bool Validate()
        {
            // A hidden or collapsed control passes validation without any change to
            // IsValidationError or ValidationErrorMessage.
            if (Visibility != Visibility.Visible)
            {
                return true;
            }

            string errorMessage = null;
            var success = true;
            
            // Example: with MinLength 8, a 5-character password fails here and takes
            // MinLengthErrorMessage. This line reads the inner box directly, so Validate requires
            // that OnApplyTemplate has already found the inner box.
            if (MinLength > InternalPasswordBox.Password.Length)
            {
                success = false;

                errorMessage = MinLengthErrorMessage;
            }

            var customValidationArgs = new CustomValidationArguments();
            customValidationArgs.Value = Password;

            // Subscribers receive the current Password in Value and may set Invalid and
            // ErrorMessage. Their message is combined with any minimum-length message through
            // TextUtility.AppendLine, so both failures can be reported together.
            CustomValidation(customValidationArgs);

            if (customValidationArgs.Invalid)
            {
                errorMessage = TextUtility.AppendLine(errorMessage, customValidationArgs.ErrorMessage);
                success = false;
            }

            // A success clears the error state but leaves the previous ValidationErrorMessage in
            // place; only a failure writes a new message.
            IsValidationError = !success;

            if (IsValidationError)
            {
                ValidationErrorMessage = errorMessage;

                // On failure the placeholder is rebuilt, which adds it back when the password is
                // empty.
                RemoveWatermark();
                AddWatermark();
            }

            return success;
        }

        /// <summary>
        /// Sets the current value as the default value.
        /// </summary>
        public void SetCurrentToDefault()
        {
            // ReSharper disable once UseNullPropagation
            if (DefaultText != null)
            {
                // Assigning DefaultText runs OnDefaultTextPropertyChanged, which compares the new
                // default with Password and sets IsDefault. That raises ChangedToDefault if the
                // field had been marked as changed.
                DefaultText = Password;
            }

            // Clears any earlier validation error, whether or not a default exists.
            IsValidationError = false;
        }

        /// <summary>
        /// Resets the current value from the default value.
        /// </summary>
        public void ResetDefaultValue()
        {
            // ReSharper disable once UseNullPropagation
            if (DefaultText != null)
            {
                // Assigning Password goes through OnPasswordPropertyChanged, which updates the
                // inner box, IsDefault and the placeholder and raises PasswordChanged, just as
                // typing would.
                Password = DefaultText;
            }

            // Clears any earlier validation error, whether or not a default exists.
            IsValidationError = false;
        }
    }
}
