using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace DranoZo.Attributes
{
    public class ComparePasswordAttribute : ValidationAttribute
    {
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        private static readonly string _strModuleName = "ComparePasswordAttribute";

        /// <summary>
        /// Both arguments are property names of the validated object; their values must be equal.
        /// </summary>
        public ComparePasswordAttribute(string Password, string ConfirmPassword) : base("{0} didn't match")
        {
            this.Password = Password;
            this.ConfirmPassword = ConfirmPassword;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            try
            {
                var instance = validationContext.ObjectInstance;
                var password = instance.GetType().GetRuntimeProperty(Password)?.GetValue(instance)?.ToString();
                var confirmPassword = instance.GetType().GetRuntimeProperty(ConfirmPassword)?.GetValue(instance)?.ToString();
                if (!string.IsNullOrEmpty(confirmPassword) && password != confirmPassword)
                {
                    return new ValidationResult(FormatErrorMessage(validationContext.DisplayName));
                }
            }
            catch (Exception ex)
            {
                DranoZo.Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return ValidationResult.Success;
        }
    }
}
