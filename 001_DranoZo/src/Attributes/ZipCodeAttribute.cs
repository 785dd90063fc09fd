/*
 * Accepts a null value, or any value whose ToString() is exactly five characters long. Otherwise
 * it fails, with the display name put into the message.
 */
using System.ComponentModel.DataAnnotations;

namespace DranoZo.Attributes
{
    public class ZipCodeAttribute : ValidationAttribute
    {
        public ZipCodeAttribute() : base("{0} should be 5 digit ")
        {

        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            if (value != null)
            {
                if (value.ToString().Length == 5)
                {
                    return ValidationResult.Success;
                }
                // For example, an int 1234 becomes "1234", which is four characters, so it fails.
                return new ValidationResult(string.Format(ErrorMessageString, validationContext.DisplayName));
            }
            return ValidationResult.Success;

        }

    }
}
