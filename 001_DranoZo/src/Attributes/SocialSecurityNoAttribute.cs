/*
 * Checks that a social security number has nine characters once hyphens are removed. Null and
 * empty values pass, and only length is tested, not whether the characters are digits.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace DranoZo.Attributes
{
    public class SocialSecurityNoAttribute:ValidationAttribute
    {
        private static readonly string _strModuleName = "SocialSecurityNoAttribute";

        public SocialSecurityNoAttribute() : base("{0} should be 9 digit ")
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
                if (value != null)
                {
                    // Hyphens are stripped only when the string is longer than nine: "123-45-6789"
                    // (11) becomes "123456789" and passes, while "12-345678" keeps its hyphen and
                    // passes at nine.
                    if (value.ToString().Length > 9)
                    {
                        // Reassigning value makes the later ToString calls see the stripped
                        // string.
                        value = string.Concat(value.ToString().Where(c => !new char[] { '-' }.Contains(c)));
                    }

                    // Check for empty string value
                    if (!string.IsNullOrEmpty(value.ToString()))
                    {
                        // Any other length fails; "12345678" (8) gets the base message formatted
                        // with the display name.
                        if (value.ToString().Length == 9)
                        {
                            return ValidationResult.Success;
                        }
                        return new ValidationResult(string.Format(this.ErrorMessageString, validationContext.DisplayName));
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is reported with the module name, and the value is accepted.
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return ValidationResult.Success;
        }
    }
}
