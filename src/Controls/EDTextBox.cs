/*
 * Extends the WPF TextBox with a default-text state, an optional deferred text-change event and a
 * validation pass that combines built-in checks with a subscriber hook. Each text change goes
 * through OnTextChanged. It starts a deferred timer, recomputes IsDefault against DefaultText,
 * revalidates only while an error is already shown, and refreshes IsEmpty. Validate runs its
 * checks in a fixed order, joins their messages into ValidationErrorMessage and sets
 * IsValidationError, which is copied to PlaceholderTextBox when one is assigned. Changes to
 * IsDefault raise ChangedToDefault or ChangedFromDefault.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using CloudConnector.Utilities;

namespace CloudConnector.Controls
{
    /// <summary>
    /// Custom rounded textbox that supports default texts
    /// </summary>
    public class EDTextBox : TextBox, IDefaultAwareControl, IValidationAwareControl
    {
        #region Variabler

        /// <summary>
        /// Counts how many text changes
        /// </summary>
        private volatile int textChangedCounter;

        #endregion

        #region Properties

        /// <summary>
        /// Property for the default text that will be shown when empty or
        /// determine if something is default
        /// </summary>
        internal static readonly DependencyProperty DefaultTextProperty =
            DependencyProperty.Register("DefaultText", typeof (string), typeof (EDTextBox),
                                        new FrameworkPropertyMetadata(String.Empty, OnDefaultTextPropertyChanged));

        /// <summary>
        /// Property if default or not
        /// </summary>
        internal static readonly DependencyProperty IsDefaultProperty =
            DependencyProperty.Register("IsDefault", typeof (bool), typeof (EDTextBox),
                                        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, OnIsDefaultPropertyChanged)
                                            {
                                                BindsTwoWayByDefault = true,
                                                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                            });


        /// <summary>
        /// Set by Validate and cleared when the control is disabled or reset. It binds two-way by
        /// default, so each change of the error state is written back to a bound source.
        /// </summary>
        internal static readonly DependencyProperty IsValidationErrorProperty =
            DependencyProperty.Register("IsValidationError", typeof (bool), typeof (EDTextBox),
                                        new FrameworkPropertyMetadata(false, OnValidationErrorPropertyChanged)
                                            {
                                                BindsTwoWayByDefault = true,
                                                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                            });

        /// <summary>
        /// Kept in step with Text by OnApplyTemplate and OnTextChanged; it is true when Text is
        /// null or empty.
        /// </summary>
        internal static readonly DependencyProperty IsEmptyProperty =
            DependencyProperty.Register("IsEmpty", typeof (bool), typeof (EDTextBox), new PropertyMetadata(false));

        /// <summary>
        /// No metadata is given, so the default is 0, which ValidateMinLength treats as no minimum
        /// length.
        /// </summary>
        private static readonly DependencyProperty MinLengthProperty =
            DependencyProperty.Register("MinLength", typeof (int), typeof (EDTextBox));

        private static readonly DependencyProperty MinLengthErrorMessageProperty =
            DependencyProperty.Register("MinLengthErrorMessage", typeof (string), typeof (EDTextBox));

        /// <summary>
        /// A null pattern disables the pattern check; any other value is matched with Regex.IsMatch
        /// in ValidateRegexp.
        /// </summary>
        private static readonly DependencyProperty RegexpProperty =
            DependencyProperty.Register("Regexp", typeof (string), typeof (EDTextBox));

        private static readonly DependencyProperty IsDateProperty =
            DependencyProperty.Register("IsDate", typeof (bool), typeof (EDTextBox));

        private static readonly DependencyProperty IsEmailProperty =
            DependencyProperty.Register("IsEmail", typeof (bool), typeof (EDTextBox));

        private static readonly DependencyProperty IsTelProperty =
            DependencyProperty.Register("IsTel", typeof (bool), typeof (EDTextBox));

        private static readonly DependencyProperty IsTelErrorMessageProperty =
            DependencyProperty.Register("IsTelErrorMessage", typeof (string), typeof (EDTextBox));

        private static readonly DependencyProperty RegexpErrorMessageProperty =
            DependencyProperty.Register("RegexpErrorMessage", typeof (string), typeof (EDTextBox));

        private static readonly DependencyProperty IsDateErrorMessageProperty =
            DependencyProperty.Register("IsDateErrorMessage", typeof (string), typeof (EDTextBox));

        private static readonly DependencyProperty IsEmailErrorMessageProperty =
            DependencyProperty.Register("IsEmailErrorMessage", typeof (string), typeof (EDTextBox));

        private static readonly DependencyProperty BindingErrorMessageProperty =
            DependencyProperty.Register("BindingErrorMessage", typeof (string), typeof (EDTextBox));

        private static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof (CornerRadius), typeof (EDTextBox),
                                        new FrameworkPropertyMetadata(new CornerRadius(0, 0, 0, 0)));

        private static readonly DependencyProperty ValidationErrorMessageProperty =
            DependencyProperty.Register("ValidationErrorMessage", typeof (string), typeof (EDTextBox),
                                        new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Delay in milliseconds before DeferredTextChange is raised; the default 0 turns the
        /// deferred event off, and then OnTextChanged creates no timers.
        /// </summary>
        private static readonly DependencyProperty DeferredTextChangeWaitProperty =
            DependencyProperty.Register("DeferredTextChangeWait", typeof (int), typeof (EDTextBox),
                                        new FrameworkPropertyMetadata(0));


        private static readonly DependencyProperty RemoveBordersOnReadOnlyProperty =
            DependencyProperty.Register("RemoveBordersOnReadOnly", typeof(bool), typeof(EDTextBox),
                                      new PropertyMetadata(false));


        private static readonly DependencyProperty ShowValidationErrorImageProperty =
          DependencyProperty.Register("ShowValidationErrorImage", typeof(bool), typeof(EDTextBox),
                                    new PropertyMetadata(true));

        private static readonly DependencyProperty SelectAllOnGotKeyboardFocusProperty =
          DependencyProperty.Register("SelectAllOnGotKeyboardFocus", typeof(bool), typeof(EDTextBox),
                                    new PropertyMetadata(false));
        #endregion


        #region Events

        /// <summary>
        /// Registered in the static constructor as a bubbling routed event; the accessors below
        /// attach and detach handlers on this element.
        /// </summary>
        internal static RoutedEvent DeferredTextChangedEvent;
        public event TextChangedEventHandler DeferredTextChange
        {
            add { AddHandler(DeferredTextChangedEvent, value); }
            remove { RemoveHandler(DeferredTextChangedEvent, value); }
        }

        /// <summary>
        /// Each of these events starts with an empty delegate, so the code invokes them without a
        /// null check even when nobody has subscribed.
        /// </summary>
        public event Action<CustomValidationArguments> CustomValidation = delegate { };

        public event EventHandler ChangedFromDefault = delegate { };

        public event EventHandler ChangedToDefault = delegate { };

        #endregion

        static EDTextBox()
        {
            DeferredTextChangedEvent = EventManager.RegisterRoutedEvent("DeferredTextChange", RoutingStrategy.Bubble,
                                                                         typeof(TextChangedEventHandler), typeof(EDTextBox));

            // Points the default style key at this type so the theme style defined for EDTextBox
            // is used instead of the plain TextBox style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EDTextBox), new FrameworkPropertyMetadata(typeof(EDTextBox)));

            // Text does not bind two-way unless a binding asks for it; when it does, the source is
            // updated on every change.
            TextProperty.OverrideMetadata(typeof(EDTextBox), new FrameworkPropertyMetadata
                                                                 {
                                                                     BindsTwoWayByDefault = false,
                                                                     Journal = true,
                                                                     DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                                                 });
        }

        public EDTextBox()
        {
            // Disabling the control clears any shown validation error. Enabling it again does not
            // revalidate, so the error stays cleared until Validate runs.
            IsEnabledChanged += (d, e) =>
                                    {
                                        if (!IsEnabled)
                                        {
                                            IsValidationError = false;
                                        }
                                    };
        }

        #region Properties

        public bool RemoveBordersOnReadOnly
        {
            get { return (bool)GetValue(RemoveBordersOnReadOnlyProperty); }
            set { SetValue(RemoveBordersOnReadOnlyProperty, value); }
        }
        public bool IsTel
        {
            get { return (bool)GetValue(IsTelProperty); }
            set { SetValue(IsTelProperty, value); }
        }

        public string IsTelErrorMessage
        {
            get { return (string)GetValue(IsTelErrorMessageProperty); }
            set { SetValue(IsTelErrorMessageProperty, value); }
        }

        public int DeferredTextChangeWait
        {
            get { return (int)GetValue(DeferredTextChangeWaitProperty); }
            set { SetValue(DeferredTextChangeWaitProperty, value); }
        }


        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Recomputes IsDefault when DefaultText changes: the result is true if the new value is
        /// null or equals the current Text. Example: with Text "abc", setting DefaultText to "abc"
        /// gives true, and setting it to "abd" gives false.
        /// </summary>
        private static void OnDefaultTextPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var textbox = sender as EDTextBox;
            if (textbox == null) return;

            var value = args.NewValue as string;
            textbox.IsDefault = (value != null && value == textbox.Text) || value == null;
        }

        /// <summary>
        /// Copies the new error state to PlaceholderTextBox, if one has been assigned, so both
        /// controls show the same state.
        /// </summary>
        private static void OnValidationErrorPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var textbox = sender as EDTextBox;
            if (textbox != null && textbox.PlaceholderTextBox != null)
            {
                textbox.PlaceholderTextBox.IsValidationError = (bool)args.NewValue;
            }
        }

        /// <summary>
        /// Raises ChangedToDefault or ChangedFromDefault to match the new value, but only while
        /// DefaultText is not null; with a null DefaultText neither event fires.
        /// </summary>
        private static void OnIsDefaultPropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var textbox = sender as EDTextBox;
            if (textbox != null && textbox.DefaultText != null)
            {
                // Invoke the event matching the new default state
                if ((bool)args.NewValue)
                {
                    textbox.ChangedToDefault(textbox, new EventArgs());
                }
                else
                {
                    textbox.ChangedFromDefault(textbox, new EventArgs());
                }
            }
        }

        public bool IsDefault
        {
            get { return (bool)GetValue(IsDefaultProperty); }
            set { SetValue(IsDefaultProperty, value); }
        }

        public virtual string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }

        public bool IsValidationError
        {
            get { return (bool)GetValue(IsValidationErrorProperty); }
            set { SetValue(IsValidationErrorProperty, value); }
        }

        public string ValidationErrorMessage
        {
            get { return (string)GetValue(ValidationErrorMessageProperty); }
            set { SetValue(ValidationErrorMessageProperty, value); }
        }


        public int MinLength
        {
            get { return (int)GetValue(MinLengthProperty); }
            set { SetValue(MinLengthProperty, value); }
        }

        public string MinLengthErrorMessage
        {
            get { return (string)GetValue(MinLengthErrorMessageProperty); }
            set { SetValue(MinLengthErrorMessageProperty, value); }
        }

        public string Regexp
        {
            get { return (string)GetValue(RegexpProperty); }
            set { SetValue(RegexpProperty, value); }
        }

        public bool IsDate
        {
            get { return (bool)GetValue(IsDateProperty); }
            set { SetValue(IsDateProperty, value); }
        }

        public string IsDateErrorMessage
        {
            get { return (string)GetValue(IsDateErrorMessageProperty); }
            set { SetValue(IsDateErrorMessageProperty, value); }
        }

        public string RegexpErrorMessage
        {
            get { return (string)GetValue(RegexpErrorMessageProperty); }
            set { SetValue(RegexpErrorMessageProperty, value); }
        }

        public bool IsEmail
        {
            get { return (bool)GetValue(IsEmailProperty); }
            set { SetValue(IsEmailProperty, value); }
        }

        public string IsEmailErrorMessage
        {
            get { return (string)GetValue(IsEmailErrorMessageProperty); }
            set { SetValue(IsEmailErrorMessageProperty, value); }
        }

        public string BindingErrorMessage
        {
            get { return (string)GetValue(BindingErrorMessageProperty); }
            set { SetValue(BindingErrorMessageProperty, value); }
        }


        public bool ShowValidationErrorImage
        {
            get { return (bool)GetValue(ShowValidationErrorImageProperty); }
            set { SetValue(ShowValidationErrorImageProperty, value); }
        }

        public bool SelectAllOnGotKeyboardFocus
        {
            get { return (bool)GetValue(SelectAllOnGotKeyboardFocusProperty); }
            set { SetValue(SelectAllOnGotKeyboardFocusProperty, value); }
        }

        #endregion

        #region DependancyProperties


        public bool IsEmpty
        {
            get { return (bool)GetValue(IsEmptyProperty); }
            set { SetValue(IsEmptyProperty, value); }
        }

        #endregion
        #region Unregistrated Dependancy Properties
        /// <summary>
        /// A companion EDTextBox assigned from outside this class; here it only receives the
        /// mirrored IsValidationError value, and it stays null until it is set.
        /// </summary>
        internal EDTextBox PlaceholderTextBox { get; set; }


        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Sets IsEmpty from the text present when the template is applied, so the flag is
            // right even if no text change has happened yet.
            IsEmpty = string.IsNullOrEmpty(Text);
        }

        /// <summary>
        /// Tick handler for the timers started in OnTextChanged. Each timer carries the counter
        /// value of the change that created it, and only a timer whose value still equals
        /// textChangedCounter raises DeferredTextChange. Example: with a 300 ms wait, changes at 0
        /// ms and 100 ms tag timers 1 and 2. Timer 1 fires at 300 ms, sees counter 2 and stays
        /// silent; timer 2 fires at 400 ms and raises the event.
        /// </summary>
        private void DeferredTextChangeTick(object sender, EventArgs args)
        {
            var timer = sender as DispatcherTimer;
            if (timer == null) return;
            var counter = (int) timer.Tag;

            // Only the timer started by the latest text change raises the event
            if (counter == textChangedCounter)
            {
                // The raised arguments carry an empty change list and UndoAction.None, so handlers
                // have to read Text itself.
                var newargs = new TextChangedEventArgs(DeferredTextChangedEvent,
                                                        UndoAction.None,
                                                        new List<TextChange>());

                RaiseEvent(newargs);
            }

            // Every timer runs for a single tick; stopping it here keeps an outdated timer from
            // firing again.
            timer.Stop();
            timer.IsEnabled = false;
        }

        /// <summary>
        /// Runs on every text change, before the base class raises TextChanged to handlers.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (DeferredTextChangeWait > 0)
            {
                // Wraps the counter back to 0 before it can overflow; the increment below then
                // makes it 1, so tags still match only the latest change.
                if (textChangedCounter == int.MaxValue)
                {
                    textChangedCounter = 0;
                }

                textChangedCounter++;
                // A new timer is created for each change instead of restarting one; the Tag
                // comparison in DeferredTextChangeTick decides which timer raises the event.
                var timer = new DispatcherTimer(DispatcherPriority.Input);
                timer.Tick += DeferredTextChangeTick;
                timer.Interval = TimeSpan.FromMilliseconds(DeferredTextChangeWait);
                timer.Tag = textChangedCounter;
                timer.Start();
            }

            // Update the default state
            if (DefaultText != null)
            {
                // IsDefault is true only while the text exactly equals DefaultText, and changing
                // it raises ChangedToDefault or ChangedFromDefault through
                // OnIsDefaultPropertyChanged.
                IsDefault = Text == DefaultText;
            }

            // Revalidate while in validation error state
            if (IsValidationError)
            {
                // Revalidation happens only after a failed Validate. An error therefore disappears
                // as soon as the input becomes valid, while a control that was never validated is
                // not flagged during typing.
                Validate();
            }

            base.OnTextChanged(e);
            // IsEmpty is updated after the base call, so TextChanged handlers still see the
            // previous IsEmpty value.
            IsEmpty = string.IsNullOrEmpty(Text);
        }

        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // A triple click selects all text; single and double clicks keep the standard TextBox
            // behavior.
            if (e.ClickCount == 3)
            {
                SelectAll();
            }

            base.OnPreviewMouseDown(e);
        }

        #region Validation
        /// <summary>
        /// Forces validation of the textbox.
        /// </summary>
        /// <returns>True: Validation successful, False: Validation failure.</returns>
        public virtual bool Validate()
        {
            // Hidden or collapsed boxes pass without touching IsValidationError or
            // ValidationErrorMessage.
            if (Visibility != Visibility.Visible)
            {
                // Don't validate if hidden.
                return true;
            }

            // Stays null while every check passes, so a valid result sets ValidationErrorMessage
            // to null. Each failure adds its message through AppendLine in a fixed order: pattern,
            // minimum length, telephone, date, e-mail, binding, then the custom hook.
            string totalErrorMessages = null;
            bool valid = true;

            if (!ValidateRegexp())
            {
                valid = false;
                totalErrorMessages = totalErrorMessages.AppendLine(RegexpErrorMessage);
            }

            if (!ValidateMinLength())
            {
                valid = false;
                totalErrorMessages = totalErrorMessages.AppendLine(MinLengthErrorMessage);
            }

            if (!ValidateIsTel())
            {
                valid = false;
                totalErrorMessages = totalErrorMessages.AppendLine(IsTelErrorMessage);
            }

            if (!ValidateIsDate())
            {
                valid = false;
                totalErrorMessages = totalErrorMessages.AppendLine(IsDateErrorMessage);
            }

            if (!ValidateIsEmail())
            {
                valid = false;
                totalErrorMessages = totalErrorMessages.AppendLine(IsEmailErrorMessage);
            }

            // ValidateDataBinding returns true when the binding reports an error, so unlike the
            // other checks this condition is not negated.
            if (ValidateDataBinding())
            {
                valid = false;
                totalErrorMessages = totalErrorMessages.AppendLine(this.BindingErrorMessage);
            }

            var customValArgs = new CustomValidationArguments();
            customValArgs.Value = Text;
            // Every CustomValidation subscriber receives the same arguments holding the current
            // text; any subscriber can set Invalid and ErrorMessage, and the values left at the
            // end decide the outcome.
            CustomValidation(customValArgs);
            if (customValArgs.Invalid)
            {
                valid = false;
                totalErrorMessages = totalErrorMessages.AppendLine(customValArgs.ErrorMessage);
            }

            ValidationErrorMessage = totalErrorMessages;

            // Setting the flag also copies it to PlaceholderTextBox through
            // OnValidationErrorPropertyChanged.
            IsValidationError = !valid;
            return valid;
        }

        private bool ValidateIsEmail()
        {
            // The e-mail, date and telephone checks skip text that is empty or only whitespace, so
            // an empty box can fail only through MinLength, Regexp, the binding or custom rules.
            if (!IsEmail || Text.Trim() == string.Empty)
            {
                return true;
            }

            return Text.IsValidEmailAddress();
        }

        private bool ValidateRegexp()
        {
            // Regex.IsMatch accepts a match anywhere in the text unless the pattern is anchored;
            // for example the pattern \d accepts "a1b".
            return Regexp == null || System.Text.RegularExpressions.Regex.IsMatch(Text, Regexp);
        }

        private bool ValidateMinLength()
        {
            // Counts UTF-16 characters: with MinLength 4, "abc" has 3 and fails, while "abcd"
            // passes.
            return MinLength == 0 || Text.Count() >= MinLength;
        }

        private bool ValidateIsDate()
        {
            if (!IsDate || Text.Trim() == string.Empty)
            {
                return true;
            }

            DateTime res;
            // TryParse uses the current culture, so which strings count as dates depends on the
            // machine's regional settings.
            return DateTime.TryParse(Text, out res);
        }

        private bool ValidateIsTel()
        {
            // Same rule as the other format checks: the check is skipped unless IsTel is set and
            // the text has non-whitespace content.
            if (!IsTel|| Text.Trim() == string.Empty)
            {
                return true;
            }

            return Text.IsValidTelefoneNumber();
        }

        /// <summary>
        /// Tries to update the data source if there is a databinding linked
        /// to the textbox. Returns a new state of the Validation.GetHasError property.
        /// </summary>
        private bool ValidateDataBinding()
        {
            // Force the textbox to update the data source
            BindingExpression binding = GetBindingExpression(TextBox.TextProperty);
            if (binding != null)
            {
                // Pushes the current text to the bound source so its validation rules run now,
                // even if the binding would not update yet. Without a binding, only errors already
                // recorded on the element are reported.
                binding.UpdateSource();
            }

            // Check for any registered bindingerrors
            return Validation.GetHasError(this);
        }
        #endregion

        /// <summary>
        /// Makes the current text the new default text and clears the validation error.
        /// </summary>
        public void SetCurrentToDefault()
        {
            if (DefaultText != null)
            {
                // Assigning DefaultText reruns OnDefaultTextPropertyChanged, which sets IsDefault
                // to true because the new default equals Text. With a null DefaultText nothing
                // changes, and IsDefault keeps its value.
                DefaultText = Text;
            }


            // The error flag is cleared without running Validate again.
            IsValidationError = false;
        }

        /// <summary>
        /// Resets the current value to the default Text, so no user input (postfix) will be included.
        /// </summary>
        public virtual void ResetDefaultValue()
        {
            if (DefaultText != null)
            {
                // Setting Text runs OnTextChanged, which sets IsDefault to true and revalidates if
                // an error was shown.
                Text = DefaultText;
            }

            // Clearing the flag after the assignment makes sure it ends false even if that
            // revalidation inside OnTextChanged failed.
            IsValidationError = false;
        }
    }
}
