/*
 * Stand-in for the UI framework's ValidatableModel (package System.Waf.Core, not served here):
 * only the members the entities call. Property changes are announced through
 * INotifyPropertyChanged, and ValidateProperty checks a value against the DataAnnotations
 * attributes of the named property, keeping that property's errors until it is validated again.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace System.Waf.Foundation
{
    public abstract class ValidatableModel : INotifyPropertyChanged
    {
        private readonly Dictionary<string, List<ValidationResult>> errors = new Dictionary<string, List<ValidationResult>>();

        public event PropertyChangedEventHandler PropertyChanged;

        public bool HasErrors => errors.Count > 0;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool ValidateProperty(object value, string propertyName)
        {
            var results = new List<ValidationResult>();
            bool isValid = Validator.TryValidateProperty(value, new ValidationContext(this) { MemberName = propertyName }, results);
            if (isValid)
                errors.Remove(propertyName);
            else
                errors[propertyName] = results;
            return isValid;
        }
    }
}
