using System;

namespace CloudConnector.Controls
{
    /// <summary>
    /// A control that knows whether its value is still the default value.
    /// </summary>
    public interface IDefaultAwareControl
    {
        event EventHandler ChangedFromDefault;

        event EventHandler ChangedToDefault;

        bool IsDefault { get; set; }

        string DefaultText { get; set; }

        void SetCurrentToDefault();

        void ResetDefaultValue();
    }
}
