/*
 * Rejects an unset value when required. A null value, a value whose string form is empty, or a
 * value whose string form is "0" fails with "{0} is required." formatted with the display name.
 * When IsRequired is false, every value passes. Any exception during the check is reported with
 * the module name, and the value is then accepted.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace DranoZo.Attributes
{
    public class GenderAttribute : ValidationAttribute
    {
        /// <summary>
        /// IsRequire
        /// </summary>
        private readonly bool isRequired;

        /// <summary>
        /// Module name sent along with any caught exception so the report names this validator.
        /// </summary>
        private static readonly string _strModuleName = "GenderAttribute";
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="IsRequired"></param>
        public GenderAttribute(bool IsRequired = true) : base("{0} is required.")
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
                // Not required means every value passes, including null and "0".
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

                // A string form of "0" counts as no selection: the integer 2 passes, while the
                // integer 0 or the string "0" fails.
                if (!string.IsNullOrEmpty(value.ToString()) && value.ToString() == "0")
                {
                    return new ValidationResult(string.Format(this.ErrorMessageString, validationContext.DisplayName));
                }
            }
            catch (Exception ex)
            {
                // After the report, control falls through to Success, so an exception never blocks
                // the value.
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return ValidationResult.Success;
        }
    }
}
