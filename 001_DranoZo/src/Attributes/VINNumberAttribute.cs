/*
 * Accepts a null value, or any value whose ToString() is exactly 17 characters long. Any other
 * length fails, with the member's display name put into the message.
 */
using System;
using System.ComponentModel.DataAnnotations;
namespace DranoZo.Attributes
{
    public class VINNumberAttribute : ValidationAttribute
    {
        readonly string _strModuleName = "VINNumberAttribute";
        public VINNumberAttribute() : base("{0} should be 17 digit ")
        {

        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            try
            {
                if (value != null)
                {
                    if (value.ToString().Length == 17)
                    {
                        return ValidationResult.Success;
                    }
                    return new ValidationResult(string.Format(ErrorMessageString, validationContext.DisplayName));
                }
            }
            catch(Exception ex)
            {
                // If the check throws, the exception is mailed under this module name and the
                // value counts as valid.
                DranoZo.Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return ValidationResult.Success;
        }

    }
}
