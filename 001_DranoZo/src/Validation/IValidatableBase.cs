/*
 * Contract for models whose validation can be switched on or off. It exposes a Validator of errors
 * and raises ErrorsChanged. It validates all properties and reads or replaces the error lists,
 * kept per property as read-only collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DranoZo.Validation
{
    public interface IValidatableBase
    {
        bool IsValidationEnabled { get; set; }

        Validator Errors { get; }

        event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        ReadOnlyDictionary<string, ReadOnlyCollection<string>> GetAllErrors();
        bool ValidateProperties();

        void SetAllErrors(IDictionary<string, ReadOnlyCollection<string>> entityErrors);
    }
}
