using System;

namespace CloudConnector.Controls
{
    /// <summary>
    /// A control that validates its value and shows the validation error.
    /// </summary>
    public interface IValidationAwareControl
    {
        event Action<CustomValidationArguments> CustomValidation;

        bool IsValidationError { get; set; }

        string ValidationErrorMessage { get; set; }

        bool Validate();
    }
}
