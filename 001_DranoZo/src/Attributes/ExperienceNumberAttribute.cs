using System;
using System.ComponentModel.DataAnnotations;

namespace DranoZo.Attributes
{
    public class ExperienceNumberAttribute : ValidationAttribute
    {
        private static readonly string _strModuleName = "ExperienceNumberAttribute";

        public ExperienceNumberAttribute() : base("Invalid {0}")
        {
        }

        /// <summary>
        /// Years of driving experience: a whole number of zero or more. Empty values pass.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            try
            {
                if (value != null && !string.IsNullOrEmpty(value.ToString())
                    && !(int.TryParse(value.ToString().Trim(), out int years) && years >= 0))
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
