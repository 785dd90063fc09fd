/*
 * Rejects a new password that equals the old one. Reflection reads the property named by
 * OldPassword from the object being validated and compares its string form with the validated
 * value. If they are equal, validation fails with AppResources.OldAndNewPasswordError. A missing
 * property, a null old value, an empty NewPassword name or an empty new value all pass.
 */
using DranoZo.Resx;
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace DranoZo.Attributes
{
    public class OldNewPasswordCompareAttribute : ValidationAttribute
    {
        public string NewPassword { get; set; }
        public string OldPassword { get; set; }
        private readonly string _strModuleName = "ComparePasswordAttribute";

        /// <summary>
        /// Both arguments are property names, not password values.
        /// </summary>
        public OldNewPasswordCompareAttribute(string OldPassword, string NewPassword)
        : base("{0} didn't match ")
        {
            this.OldPassword = OldPassword;
            this.NewPassword = NewPassword;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            try
            {
                // GetDeclaredProperty only sees properties declared directly on the runtime type,
                // so an inherited property gives null and the check passes.
                PropertyInfo OldPasswordProperty = validationContext.ObjectInstance.GetType().GetTypeInfo().GetDeclaredProperty(OldPassword);
                if (OldPasswordProperty != null)
                {
                    var OldPasswordValue = OldPasswordProperty.GetValue(validationContext.ObjectInstance, null);
                    if (OldPasswordValue != null)
                    {
                        string pwd = OldPasswordValue.ToString();
                        // Only the length of the NewPassword name matters; the value actually
                        // compared is the one being validated.
                        if (NewPassword.Length > 0)
                        {
                            // This local shadows the property for the rest of the block;
                            // Convert.ToString turns null into an empty string, which then passes.
                            string NewPassword = Convert.ToString(value);
                            if (!string.IsNullOrEmpty(NewPassword))
                            {
                                // String inequality is ordinal and case-sensitive, so "abc1"
                                // against "ABC1" passes.
                                if (NewPassword != pwd)
                                {
                                    return ValidationResult.Success;
                                }
                                // Setting ErrorMessage stores the resource text on the attribute
                                // instance, replacing the base "{0} didn't match " format.
                                ErrorMessage = AppResources.OldAndNewPasswordError;
                                return new ValidationResult(ErrorMessage);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported with the module name and then treated as success.
                DranoZo.Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return ValidationResult.Success;
        }
    }
}
