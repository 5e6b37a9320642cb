namespace CloudConnector.Controls
{
    /// <summary>
    /// Handed to the CustomValidation event: Value is the control's value, a handler sets Invalid and ErrorMessage.
    /// </summary>
    public class CustomValidationArguments
    {
        public string Value { get; set; }

        public bool Invalid { get; set; }

        public string ErrorMessage { get; set; }
    }
}
