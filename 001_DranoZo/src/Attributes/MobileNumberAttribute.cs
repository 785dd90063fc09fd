/*
 * Validates a phone number string against a ten-digit pattern. The pattern allows an optional
 * leading 1, optional parentheses around the first three digits, and an optional space or hyphen
 * between groups. Null or empty values pass, so this attribute alone does not force entry.
 */
using DranoZo.Helper;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace DranoZo.Attributes
{
    public class MobileNumberAttribute : ValidationAttribute
    {
        private readonly string MOBILE_PATTERN = @"^\(?([0-9]{3})\)([0-9]{3}([0-9]{4})$";

        private static readonly string _strModuleName="MobileNumberAttribute";
        
        /// <summary>
        /// IsValid below does not use the base "Invalid {0}" text; a failing number returns the
        /// resource string AppResources.MobileNoError instead.
        /// </summary>
        public MobileNumberAttribute() : base("Invalid {0}")
        {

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
                if (value != null && !string.IsNullOrEmpty(value.ToString()))
                {
                    // "5551234567", "(555) 123-4567" and "1 555-123-4567" match; "555-1234" fails
                    // because it has only seven digits.
                    Regex regexMobile = new Regex(@"^(1\s?)?((\([0-9]{3}\))|[0-9]{3})[\s\-]?[0-9]{3}[\s\-]?[0-9]{4}$");

                    Match m = regexMobile.Match(value.ToString());
                    if (m.Success)
                    {
                        return ValidationResult.Success;
                    }
                    else
                    {
                        return new ValidationResult(Resx.AppResources.MobileNoError);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is reported with the module name, and the value then counts as
                // valid.
                DranoZo.Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return ValidationResult.Success;
        }
    }
}
