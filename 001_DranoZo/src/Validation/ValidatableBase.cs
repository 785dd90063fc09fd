using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DranoZo.Validation
{
    /// <summary>
    /// Base of the form view models: raises PropertyChanged and checks a property's data
    /// annotations each time its value changes.
    /// </summary>
    public class ValidatableBase : IValidatableBase, INotifyPropertyChanged
    {
        private readonly Validator _errors;

        public ValidatableBase()
        {
            _errors = new Validator(this);
            _errors.ErrorsChanged += (sender, e) => ErrorsChanged?.Invoke(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool IsValidationEnabled
        {
            get { return _errors.IsValidationEnabled; }
            set { _errors.IsValidationEnabled = value; }
        }

        public Validator Errors => _errors;

        public ReadOnlyDictionary<string, ReadOnlyCollection<string>> GetAllErrors() => _errors.GetAllErrors();

        public bool ValidateProperties() => _errors.ValidateProperties();

        public void SetAllErrors(IDictionary<string, ReadOnlyCollection<string>> entityErrors) => _errors.SetAllErrors(entityErrors);

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            OnPropertyChanged(propertyName);
            _errors.ValidateProperty(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
