/*
 * Requires a picker value to be set. When required, a null value, an empty string form or a string
 * form of "0" fails with "Please {0} " formatted with the display name. When IsRequired is false,
 * every value passes. An exception is reported with the module name, and the value then passes.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace DranoZo.Attributes
{
    public class IsPickerSelectedAttribute : ValidationAttribute
    {
        /// <summary>
        /// IsRequire
        /// </summary>
        private readonly bool isRequired;

        /// <summary>
        /// Module name sent with any caught exception to identify this validator.
        /// </summary>
        private static readonly string _strModuleName = "IsPickerSelectedAttribute";
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="IsRequired"></param>
        public IsPickerSelectedAttribute(bool IsRequired = true) : base("Please {0} ")
        {
            isRequired = IsRequired;
        }

        /// <summary>
        /// Overridden the IsValid method
        /// </summary>
        /// <param name="value"></param>
        /// <param name="validationContext"></param>
        /// <returns></returns>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            try
            {
                // With the requirement off, all values, including null and "0", are valid.
                if (!isRequired)
                {
                    return ValidationResult.Success;
                }

                // Required
                if (value == null)
                {
                    return new ValidationResult(string.Format(this.ErrorMessageString, validationContext.DisplayName));
                }

                // Check for empty string value
                if (string.IsNullOrEmpty(value.ToString()))
                {
                    return new ValidationResult(string.Format(this.ErrorMessageString, validationContext.DisplayName));
                }

                // Zero stands for nothing picked: 3 or "3" passes, 0 or "0" fails.
                if (!string.IsNullOrEmpty(value.ToString()) && value.ToString() == "0")
                {
                    return new ValidationResult(string.Format(this.ErrorMessageString, validationContext.DisplayName));
                }
            }
            catch (Exception ex)
            {
                // Reported exceptions fall through to Success, so a failed check does not reject
                // the value.
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return ValidationResult.Success;
        }
    }
}
