/*
 * Accepts only a date strictly after today's local date. A DateTime value is used as it is. Any
 * other value is turned into a string and parsed as yyyy-MM-dd from its first ten characters when
 * longer than ten, or as MM-dd-yyyy otherwise. Unlike the other validators here, null, parse
 * failures and any other exception all fail with "Invalid {0}" formatted with the display name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace DranoZo.Attributes
{
    public class ValidDateAttribute : ValidationAttribute
    {
        private static readonly string _strModuleName = "ValidDateAttribute";
        /// <summary>
        /// Set on each call just before the comparison reads it.
        /// </summary>
        private DateTime ValueTime;

        public ValidDateAttribute() : base("Invalid {0}")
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
                    string ActualDate = value.ToString();
                    // ActualDate is built before this test but is used only on the string
                    // branches.
                    if (value is DateTime)
                    {
                        ValueTime = (DateTime)value;
                    }
                    else if (ActualDate.Length > 10)
                    {
                        // Keeps the date part of a longer string, so a "yyyy-MM-ddTHH:mm:ss" value
                        // is cut to its "yyyy-MM-dd" prefix.
                        ActualDate = ActualDate.Substring(0, 10);
                        ValueTime = DateTime.ParseExact(ActualDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // A date rendered in a culture format such as "5/1/2030 12:00:00 AM" is
                        // longer than 10, fails ParseExact, and is then rejected in the catch.
                        ValueTime = DateTime.ParseExact(ActualDate, "MM-dd-yyyy", CultureInfo.InvariantCulture);
                    }

                    // Only the date parts are compared against the local current date: today
                    // itself fails and tomorrow passes.
                    DateTime currentDate = DateTime.Now.Date;
                    if (ValueTime.Date > currentDate)
                    {
                        return ValidationResult.Success;
                    }
                    // Today or any earlier date fails with the base message.
                    return new ValidationResult(string.Format(this.ErrorMessageString, validationContext.DisplayName));
                }
                // Null fails, so this attribute also makes the field required.
                return new ValidationResult(string.Format(this.ErrorMessageString, validationContext.DisplayName));
            }
            catch (Exception ex)
            {
                // Parse errors land here; after the report, control reaches the failure result
                // below rather than Success.
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return new ValidationResult(string.Format(this.ErrorMessageString, validationContext.DisplayName));
        }
    }
}
