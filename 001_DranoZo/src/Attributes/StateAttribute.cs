/*
 * Treats a state selection as valid only when it converts to an integer above zero. Zero or a
 * negative number fails with the fixed text "State is required.". Null passes. A value
 * Convert.ToInt32 cannot read, such as "abc", throws, is reported, and then passes.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace DranoZo.Attributes
{
    public class StateAttribute : ValidationAttribute
    {
        private readonly string _strModuleName = "ComparePasswordAttribute";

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
                    // Convert.ToInt32 accepts numbers and numeric strings: 5 or "5" passes, while
                    // 0 or "-1" fails.
                    if (Convert.ToInt32(value) > 0)
                    {
                        return ValidationResult.Success;
                    }
                    return new ValidationResult("State is required.");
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
