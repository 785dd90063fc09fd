using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace DranoZo.Validation
{
    /// <summary>
    /// Holds the validation errors of one entity, keyed by property name, and checks the entity's
    /// data annotations. Bindings read it by property name (Errors[Email]).
    /// </summary>
    public class Validator : INotifyPropertyChanged
    {
        public static readonly ReadOnlyCollection<string> EmptyErrorsCollection = new ReadOnlyCollection<string>(new List<string>());

        private readonly object _entity;
        private IDictionary<string, ReadOnlyCollection<string>> _errors = new Dictionary<string, ReadOnlyCollection<string>>();

        public Validator(object entity)
        {
            _entity = entity;
            IsValidationEnabled = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool IsValidationEnabled { get; set; }

        public ReadOnlyCollection<string> this[string propertyName]
        {
            get { return _errors.TryGetValue(propertyName, out var errors) ? errors : EmptyErrorsCollection; }
            set
            {
                if (value == null || value.Count == 0)
                {
                    _errors.Remove(propertyName);
                }
                else
                {
                    _errors[propertyName] = value;
                }
                OnErrorsChanged(propertyName);
            }
        }

        public ReadOnlyDictionary<string, ReadOnlyCollection<string>> GetAllErrors()
        {
            return new ReadOnlyDictionary<string, ReadOnlyCollection<string>>(_errors);
        }

        public void SetAllErrors(IDictionary<string, ReadOnlyCollection<string>> entityErrors)
        {
            var changed = _errors.Keys.Union(entityErrors?.Keys ?? Enumerable.Empty<string>()).ToList();
            _errors = new Dictionary<string, ReadOnlyCollection<string>>(entityErrors ?? new Dictionary<string, ReadOnlyCollection<string>>());
            changed.ForEach(OnErrorsChanged);
        }

        /// <summary>
        /// Checks one property against its attributes; returns true when it has no errors.
        /// </summary>
        public bool ValidateProperty(string propertyName)
        {
            if (!IsValidationEnabled)
            {
                return true;
            }
            var property = _entity.GetType().GetRuntimeProperty(propertyName);
            if (property == null || !property.GetCustomAttributes<ValidationAttribute>(true).Any())
            {
                return true;
            }
            var results = new List<ValidationResult>();
            var context = new ValidationContext(_entity) { MemberName = propertyName };
            bool isValid = System.ComponentModel.DataAnnotations.Validator.TryValidateProperty(property.GetValue(_entity), context, results);
            this[propertyName] = new ReadOnlyCollection<string>(results.Select(r => r.ErrorMessage).ToList());
            return isValid;
        }

        /// <summary>
        /// Checks every annotated property; returns true when none has an error.
        /// </summary>
        public bool ValidateProperties()
        {
            bool isValid = true;
            foreach (var property in _entity.GetType().GetRuntimeProperties().Where(p => p.GetCustomAttributes<ValidationAttribute>(true).Any()))
            {
                isValid &= ValidateProperty(property.Name);
            }
            return isValid;
        }

        private void OnErrorsChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[" + propertyName + "]"));
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
