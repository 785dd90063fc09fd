using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace DranoZo.Attributes
{
    public class IsEmailAddressAttribute : ValidationAttribute
    {
        private static readonly string _strModuleName = "IsEmailAddressAttribute";

        public IsEmailAddressAttribute() : base("Invalid {0}")
        {
        }

        /// <summary>
        /// Null and empty values pass; Required makes the field mandatory.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            try
            {
                if (value != null && !string.IsNullOrEmpty(value.ToString())
                    && !Regex.IsMatch(value.ToString().Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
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
