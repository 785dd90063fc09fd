/*
 * Requires a non-null password of at least six characters that contains at least one ASCII letter
 * and one digit. A value that is too short fails with the base message formatted with the display
 * name. A long enough value missing a letter or a digit fails with a fixed message. Null passes,
 * and any exception is reported and also passes.
 */
using DranoZo.Helper;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace DranoZo.Attributes
{
    public class PasswordAttribute : ValidationAttribute
    {
        private static readonly string _strModuleName = "PasswordAttribute";

        public PasswordAttribute() : base("{0} should be min 6 characters, and have at least one character and number")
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

                // Required
                if (value != null)
                {
                    // The first regex finds a digit and the second an ASCII letter; each only
                    // needs to match somewhere in the string.
                    Regex regexAlaphaString = new Regex("[0-9]+");
                    Regex regexAlaphaNumString = new Regex("[a-zA-Z]+");
                    // ".{6,}" repeats the length test, except that "." skips newlines, so
                    // "abc\ndef1" is long enough but fails here because no six characters in a row
                    // are free of line breaks.
                    Regex regexMinimumChar = new Regex(".{6,}");

                    // Length is tested first, so a short value gets the length message: "" and
                    // "ab1" fail here, "abcde1" passes the pattern checks, and "abcdef" fails for
                    // lacking a digit.
                    if (value.ToString().Length >= 6)
                    {
                        if (regexAlaphaString.IsMatch(value.ToString()) && regexAlaphaNumString.IsMatch(value.ToString()) && regexMinimumChar.IsMatch(value.ToString()))
                        {
                            return ValidationResult.Success;
                        }
                        return new ValidationResult("Password have at least one character and number");
                    }
                    return new ValidationResult(string.Format(this.ErrorMessageString, validationContext.DisplayName));
                }
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return ValidationResult.Success;
        }
    }
}
