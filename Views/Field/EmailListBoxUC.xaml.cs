using System.Text;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using ViewModel.Validation;
using System.Collections;
using Shared.Models.ActivityItem;
using System.Windows.Data;
using System;
using Shared;
using System.Text.RegularExpressions;

namespace Views.Field
{
    public partial class EmailListBoxUC
    {
        /// <summary>
        /// Typing any of these ends a token. Each is one character long, which
        /// GetTokenFromInputText relies on. The first, ";", joins values in LostFocus.
        /// </summary>
        private readonly string[] _delimiters = { ";", " ", ",", };

        public EmailListBoxUC()
        {
            InitializeComponent();

            // Subscribed in code rather than XAML so that ReplaceTextWithToken can detach and
            // reattach this same handler.
            EmailListBoxControl.TextChanged += TokenizingControl_OnInputTextChanged;
        }

        private void TokenizingControl_LostFocus(object sender, RoutedEventArgs e)
        {
            var fieldValue = new StringBuilder();
            var delimiter = _delimiters.First();
            var document = EmailListBoxControl.Document;

            foreach (var block in document.Blocks)
            {
                if (block is Paragraph paragraph)
                {
                    foreach (var inline in paragraph.Inlines)
                    {
                        var displayText = string.Empty;
                        if (inline is InlineUIContainer container)
                        {
                            // Token case
                            if (container.Child is ContentPresenter contentPresenter)
                            {
                                // Only string content counts. CreateTokenContainer always stores
                                // the email as a string.
                                displayText = contentPresenter.Content as string; 
                                if (!string.IsNullOrEmpty(displayText))
                                {
                                    fieldValue.Append(displayText).Append(delimiter); 
                                }
                            }
                        }
                        else if (inline is Run run)
                        {
                            // Text case (non-token)
                            displayText = run.Text;
                            // A Run is appended as it stands, so an empty Run adds a lone ";".
                            fieldValue.Append(displayText).Append(delimiter);
                        }
                    }
                }
            }

            FieldValue = fieldValue.ToString();
        }

        private string GetTokenFromInputText(string inputText)
        {
            var endsWithDelimiter = _delimiters.Any(delimiter =>
                inputText.EndsWith(delimiter));
            if (!endsWithDelimiter)
            {
                return null;
            }

            var extractToken = inputText.Substring(0, inputText.Length - 1);
            return extractToken; // Remove the delimiter
        }

        private void TokenizingControl_OnInputTextChanged(object sender, TextChangedEventArgs e)
        {
            // Reads only the text run behind the caret, so earlier tokens are not re-examined.
            var inputText = EmailListBoxControl.CaretPosition.GetTextInRun(LogicalDirection.Backward);
            var token = GetTokenFromInputText(inputText);
            // Text that ends with a delimiter but fails the email check stays plain text.
            if (token != null && IsValidEmail(token))
            {
                ReplaceTextWithToken(inputText, token);
            }
        }

        /// <summary>
        /// The handler is detached because the inline edits below raise TextChanged, which would
        /// re-enter this method. It is reattached whether or not a Run is found.
        /// </summary>
        private void ReplaceTextWithToken(string inputText, string token)
        {
            // Temporarily remove text changed handler so there is no effect when it is added back in later
            EmailListBoxControl.TextChanged -= TokenizingControl_OnInputTextChanged;

            var caretRun = EmailListBoxControl.CaretPosition.Paragraph;
            // The first Run in the caret's paragraph whose text ends with inputText is used.
            var inlineRun = caretRun.Inlines.FirstOrDefault(inline =>
               (inline as Run)?.Text.EndsWith(inputText) == true) as Run;

            if (inlineRun != null)
            {
                // Create a new token object
                var tokenContainer = CreateTokenContainer(token);

                // Insert the token before the token text
                caretRun.Inlines.InsertBefore(inlineRun, tokenContainer);

                // When the Run is exactly the typed text, the token simply replaces it.
                if (inlineRun.Text == inputText)
                {
                    // Remove the original inline
                    caretRun.Inlines.Remove(inlineRun);
                }
                else
                {
                    // Where to split the incomplete token
                    var splitIndex = (inlineRun.Text.IndexOf(inputText) + inputText.Length);

                    // Split the incomplete token from the user input
                    var splitRun = new Run(inlineRun.Text.Substring(splitIndex));

                    // Add the incomplete token back
                    caretRun.Inlines.InsertAfter(inlineRun, splitRun);

                    // Remove the original inline
                    caretRun.Inlines.Remove(inlineRun);
                }
            }

            // Add back text changed handler
            EmailListBoxControl.TextChanged += TokenizingControl_OnInputTextChanged;
        }

        /// <summary>
        /// Content is the plain email string that LostFocus reads back. EmailTemplate only controls
        /// its look.
        /// </summary>
        private InlineUIContainer CreateTokenContainer(string token)
        {
            // Token
            InlineUIContainer tokenContainer = new InlineUIContainer(new ContentPresenter
            {
                Content = token,
                ContentTemplate = EmailTemplate,
                Margin = new Thickness(2)
            });
            // Aligns the token with the bottom of the surrounding text line.
            tokenContainer.BaselineAlignment = BaselineAlignment.TextBottom;

            return tokenContainer;
        }

        private static bool IsValidEmail(string proposedEmail)
        {
            var result = Regex.IsMatch(proposedEmail,
                @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
            return result;
        }

        #region Token descendents

        // This is how email component is inserted.
        public static readonly DependencyProperty EmailTemplateProperty =
            DependencyProperty.Register(name: nameof(EmailTemplate),
                propertyType: typeof(DataTemplate),
                ownerType: typeof(EmailListBoxUC),
                typeMetadata: new FrameworkPropertyMetadata(defaultValue: null,
                    // This says when it is rendered to re-render this element
                    flags: FrameworkPropertyMetadataOptions.AffectsRender,

                    // Callback when the value of this value is changed
                    propertyChangedCallback: OnEmailTemplatePropertyChanged));

        public DataTemplate EmailTemplate
        {
            get => (DataTemplate)GetValue(EmailTemplateProperty);
            set => SetValue(EmailTemplateProperty, value);
        }

        /// <summary>
        /// Rebuilds the whole document, and only when the template changes. It reads the
        /// DataContext's FieldValue, which must be an ArrayList, not this control's string
        /// FieldValue.
        /// </summary>
        public static void OnEmailTemplatePropertyChanged(DependencyObject dObject, DependencyPropertyChangedEventArgs args)
        {
            var editor = (EmailListBoxUC)dObject;
            editor.EmailTemplate = (DataTemplate)args.NewValue;

            var flowDocument = new FlowDocument();

            var paragraph = new Paragraph();

            // There should be a ViewModel.Field object where the value isn't a string
            if (!(((dynamic)editor.DataContext)?.FieldValue is ArrayList emailList))
            {
                // Without an ArrayList, the existing document is left as it is.
                return;
            }

            foreach (var email in emailList)
            {
                // Entries that are not EventInvitee, or whose email is blank, are skipped.
                var value = (email as EventInvitee)?.GetEmail();

                if (string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }

                paragraph.Inlines.Add(editor.CreateTokenContainer(value));
            }

            flowDocument.Blocks.Add(paragraph);
            // Replacing the document discards any text typed so far.
            editor.EmailListBoxControl.Document = flowDocument;
        }

        // Value that passes from backend needs to be a string
        public static readonly DependencyProperty FieldValueProperty =
            DependencyProperty.Register(name: nameof(FieldValue), propertyType: typeof(string), ownerType: typeof(EmailListBoxUC));

        /// <summary>
        /// Written on lost focus as the ";"-joined string.
        /// </summary>
        public string FieldValue
        {
            get => (string)GetValue(FieldValueProperty);
            set => SetValue(FieldValueProperty, value);
        }

        /// <summary>
        /// Read-only control
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyViewProperty =
                                    DependencyProperty.Register(name: nameof(IsReadOnlyView),
                propertyType: typeof(bool),
                ownerType: typeof(EmailListBoxUC),
                typeMetadata: new PropertyMetadata(defaultValue: false));

        public bool IsReadOnlyView
        {
	        get => (bool)GetValue(IsReadOnlyViewProperty);
	        set => SetValue(IsReadOnlyViewProperty, value);
        }

        public static readonly DependencyProperty TextBoxStyleProperty =
            DependencyProperty.Register(name: nameof(TextBoxStyle),
                propertyType: typeof(Style),
                ownerType: typeof(EmailListBoxUC)
            );

        public Style TextBoxStyle
        {
            get => (Style)GetValue(TextBoxStyleProperty);
            set => SetValue(TextBoxStyleProperty, value);
        }

        #endregion

        #region Validation handling

        /// <summary>
        /// Callback that handlex the input error.
        /// Tells WPF to handle this type of error and show the message, etc.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnInputErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Same rules as ComboBoxUC, but the mark is placed on BgTextBox's Text binding, not on
            // the rich text box.
            if (!(d is EmailListBoxUC obj))
            {
                return;
            }

            if (e.NewValue is ValidationMessage ve)
            {
                // Validation error occurs when value is DependencyProprty.UnsetValue
                // UnSetValue is default value set with PropertyMetaData
                // Called AFTER value from source is assigned to this control

                // Create validation error for WPF using error content.

                // Validation.PropertyName is string
                var validationError = new ValidationError(
                    new DataTemplates.PseudoValidator(),
                    // This is where the binding is to computer source name by Name=FieldValue
                    // {Binding FieldValue, Mode=TwoWay, Source={x:Reference root}, ValidatesOnDataErrors=True}
                    obj.BgTextBox.GetBindingExpression(TextBox.TextProperty))
                {
                    ErrorContent = ve.ErrorMessage,
                };

                // Inserts red picture in control to flag error. Shows tooltip with error message
                Validation.MarkInvalid(
                    // From WPF in control (TextBox for textbox controls)
                    obj.BgTextBox.GetBindingExpression(TextBox.TextProperty),

                    // Local created (above) validation error object
                    validationError);

                if (!ve.ShouldScrollToView)
                {
                    return;
                }

                if (obj.Parent is FrameworkElement frameworkElement)
                {
                    // Brings this control halfway into focus
                    frameworkElement.BringIntoView();
                }
                else
                {
                    obj.BringIntoView();
                }
            }
            else
            {
                Validation.ClearInvalid(
                    obj.BgTextBox.GetBindingExpression(TextBox.TextProperty));
            }
        }

        /// <summary>
        /// Setting null clears the mark. An equal message set twice does not fire the callback
        /// again.
        /// </summary>
        public ValidationMessage InputError
        {
            get => (ValidationMessage)GetValue(InputErrorProperty);
            set => SetValue(value: value,
                dp: InputErrorProperty);
        }

        // Using a DependencyProperty as the backing store for InputError.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty InputErrorProperty =
            DependencyProperty.Register(nameof(InputError),
                typeof(ValidationMessage),
                typeof(EmailListBoxUC),
                new FrameworkPropertyMetadata(null, // must be null for this to work
                    OnInputErrorChanged)
            );
        #endregion
    }
}
