/*
 * Builds Stripe tokens on the device for a driver: a full individual account, a partial account
 * update, an email-only account token, a bank account and a debit card. Each Create method follows
 * the same path. It loads the app config if it is missing, then points the process-wide
 * StripeConfiguration at the mobile key and, when a server URL is set, at that base. It then
 * builds TokenCreateOptions and calls TokenService. Exceptions inside the try become a localized
 * alert, and the method returns an empty Token instead. GetTokenPersonOptions supplies the field
 * set for the update path.
 */
using Stripe;
using System;
using System.Threading.Tasks;
using DranoZo.Resx;
using Acr.UserDialogs;
using DranoZo.Models;

namespace DranoZo.Helper
{
    /// <summary>
    /// Holds no state besides the module name. The configuration it touches is static on
    /// StripeConfiguration and App, so every caller of these methods shares it and overwrites it.
    /// </summary>
    public class StripeTokenHelper
    {
        /// <summary>
        /// Tag passed to SendExceptionMail so each report names this helper as its source.
        /// </summary>
        private String _strModuleName = "StripeTokenHelper";

        public StripeTokenHelper()
        {}

        /// <summary>
        /// Requests an account token with business type "individual" and terms-of-service
        /// acceptance. Email, phone and country come from driver, and the rest comes from the
        /// arguments.
        /// </summary>
        public async Task<Stripe.Token> CreateAccountToken(Driver driver, string firstname, string lastname, string last4SSN, string fullSSN, string address, DateTime? dateOfBirth, string city, string state, string postalcode)
        {
            
            // This is the default result. If anything in the try throws, the caller receives this
            // Token with nothing set by this code, so callers must detect failure from its unset
            // fields rather than from null or an exception.
            Stripe.Token stripeToken = new Stripe.Token();
            try
            {
                // Config is loaded on first use. The next line dereferences App.AppConfigSetting,
                // so if the refresh leaves it null, the NullReferenceException is caught, and its
                // "Object reference not set..." message maps to the generic alert.
                if(App.AppConfigSetting==null)
                {
                    await Helper.Common.Instance.UpdateConfigSettingsVariableAsync();
                }
                // StripeConfiguration is static, so this key and the client below apply to every
                // later Stripe call in the process until another call here replaces them.
                StripeConfiguration.ApiKey = App.AppConfigSetting.MobileStripeKey;
                // When a server URL is configured, requests go to that base instead of Stripe's
                // default. TrimEnd strips every trailing '/', so a base ending in "//" keeps none.
                if (DranoZo.Services.RestService.ServerUrlSetting != null) StripeConfiguration.StripeClient = new StripeClient(App.AppConfigSetting.MobileStripeKey, apiBase: DranoZo.Services.RestService.ServerUrlSetting.TrimEnd('/'));
                // A null dateOfBirth leaves Day, Month and Year all null; 7 March 1990 gives Day
                // 7, Month 3 and Year 1990.
                var options = new TokenCreateOptions
                {
                    Account = new TokenAccountOptions()
                    {
                        BusinessType = "individual",
                        Individual = new TokenAccountIndividualOptions()
                        {
                            FirstName = firstname,
                            LastName = lastname,
                            SsnLast4 = last4SSN,
                            IdNumber = fullSSN,
                            Dob = new DobOptions()
                            {
                              Day = dateOfBirth?.Day,
                              Month = dateOfBirth?.Month,
                              Year = dateOfBirth?.Year
                            },
                            Email = driver.Email,
                            Address = new AddressOptions()
                            {
                                Line1 = address,
                                Line2 = null,
                                City = city,
                                Country = driver.CountryCode,
                                State = state,
                                PostalCode = postalcode
                            },
                            Phone = driver.MobileNo
                        },
                        TosShownAndAccepted = true
                    }
                };

                var service = new TokenService();
                // The synchronous Create holds the calling thread for the whole network round
                // trip. The bank, card and email methods await CreateAsync instead.
                stripeToken = service.Create(options);
                return stripeToken;
            }
            catch (Exception ex)
            {
                // The exception is reported first; the mapping below only changes the text the
                // user sees.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
                string errorMsg = string.Empty;
                // This check is case-sensitive and runs on the raw message. Any other message
                // passes through unchanged to the lowercase checks below.
                if (ex != null && ex.Message.Contains("SSN last 4"))
                {
                    errorMsg = AppResources.InvalidSSN;
                }
                else
                {
                    errorMsg = ex.Message;
                }

                // Order matters: an empty message falls back to the generic text, and network
                // wording wins over null-reference wording. For example, "No such host is known"
                // lowercases to contain "host" and becomes ServerUnreachableMessage, while "Object
                // reference not set..." becomes the generic text.
                if (string.IsNullOrEmpty(errorMsg))
                {
                    errorMsg = AppResources.SomethingWentWrongPleaseTryAgain;
                }
                else if (errorMsg.ToLower().Contains("host") || errorMsg.ToLower().Contains("connection abort") || errorMsg.ToLower().Contains("failed to connect to"))
                {
                    errorMsg = AppResources.ServerUnreachableMessage;
                }
                else if (errorMsg.ToLower().Contains("object reference not"))
                {
                    errorMsg = AppResources.SomethingWentWrongPleaseTryAgain;
                }
                // Alert is not awaited, so the method returns the empty token while the dialog is
                // still showing.
                UserDialogs.Instance.Alert(errorMsg, AppResources.TitleAlert, AppResources.Ok);
            }

            // Reached only after a caught exception, since success returns from inside the try.
            return stripeToken;
        }

        /// <summary>
        /// This is the update path. Only the groups whose Is...Changed flag is true go into the
        /// token, and it sets no BusinessType, email or phone. Errors map to the same alert texts
        /// as in CreateAccountToken.
        /// </summary>
        public async Task<Stripe.Token> CreateUpdatedAccountToken(Driver driver, string firstname, string lastname, string last4SSN, string fullSSN, string address, DateTime? dateOfBirth, string city, string state, string postalcode, bool IsAddessChanged, bool IsDOBChanged, bool IsSSNChanged, bool IsNameChanged)
        {
            Stripe.Token stripeToken = new Stripe.Token();
            try
            {
                if (App.AppConfigSetting == null)
                {
                    await Helper.Common.Instance.UpdateConfigSettingsVariableAsync();
                }
                StripeConfiguration.ApiKey = App.AppConfigSetting.MobileStripeKey;
                if (DranoZo.Services.RestService.ServerUrlSetting != null) StripeConfiguration.StripeClient = new StripeClient(App.AppConfigSetting.MobileStripeKey, apiBase: DranoZo.Services.RestService.ServerUrlSetting.TrimEnd('/'));

                // For example, IsNameChanged true and the other flags false gives options holding
                // only FirstName and LastName. With all four flags false, the result is still a
                // non-null, empty Individual, so a token is still requested.
                var individualOptions = GetTokenPersonOptions(driver, firstname, lastname, last4SSN, fullSSN, address, dateOfBirth, city, state, postalcode, IsAddessChanged, IsDOBChanged, IsSSNChanged, IsNameChanged);
                if (individualOptions != null)
                {
                    var options = new TokenCreateOptions
                    {
                        Account = new TokenAccountOptions()
                        {
                            Individual = individualOptions,
                            TosShownAndAccepted = true,

                        }
                    };
                    var service = new TokenService();
                    stripeToken = service.Create(options);
                    return stripeToken;
                }
            }
            catch (Exception ex)
            {
                string errorMsg = string.Empty;
                if(ex!=null && ex.Message.Contains("SSN last 4"))
                {
                    errorMsg = AppResources.InvalidSSN;
                }
                else
                {
                    errorMsg = ex.Message;
                }

                if (string.IsNullOrEmpty(errorMsg))
                {
                    errorMsg = AppResources.SomethingWentWrongPleaseTryAgain;
                }
                else if (errorMsg.ToLower().Contains("host") || errorMsg.ToLower().Contains("connection abort") || errorMsg.ToLower().Contains("failed to connect to"))
                {
                    errorMsg = AppResources.ServerUnreachableMessage;
                }
                else if (errorMsg.ToLower().Contains("object reference not"))
                {
                    errorMsg = AppResources.SomethingWentWrongPleaseTryAgain;
                }
                UserDialogs.Instance.Alert(errorMsg, AppResources.TitleAlert, AppResources.Ok);
            }

            return stripeToken;
        }

        /// <summary>
        /// Builds the options without any Stripe call and returns a new object each time. Each flag
        /// controls one group: SSN (last four and full number together), name, date of birth and
        /// address. Fields of groups whose flag is false stay null, and driver is read only for
        /// CountryCode when IsAddessChanged is true.
        /// </summary>
        public TokenAccountIndividualOptions GetTokenPersonOptions(Driver driver, string firstname, string lastname, string last4SSN, string fullSSN, string address, DateTime? dateOfBirth, string city, string state, string postalcode, bool IsAddessChanged, bool IsDOBChanged, bool IsSSNChanged, bool IsNameChanged)
        {
            var options = new TokenAccountIndividualOptions();
            if (IsSSNChanged)
            {
                options.SsnLast4 = last4SSN;
                options.IdNumber = fullSSN;
            }
            if (IsNameChanged)
            {
                options.FirstName = firstname;
                options.LastName = lastname;
            }
            if (IsDOBChanged)
            {
                // Same date mapping as CreateAccountToken: a null date still produces a Dob object
                // whose three parts are null.
                options.Dob = new DobOptions()
                {
                    Day = dateOfBirth?.Day,
                    Month = dateOfBirth?.Month,
                    Year = dateOfBirth?.Year
                };
            }
            if (IsAddessChanged)
            {
                // Line2 is always null, and Country comes from driver rather than from the
                // arguments.
                options.Address = new AddressOptions()
                {
                    Line1 = address,
                    Line2 = null,
                    City = city,
                    Country = driver.CountryCode,
                    State = state,
                    PostalCode = postalcode
                };
            }
            // The caller attaches this to TokenAccountOptions together with TosShownAndAccepted.
            return options;
        }

        /// <summary>
        /// Requests a bank account token for an individual holder in "usd". The country is
        /// driver.CountryCode lowercased, so "US" becomes "us". A null CountryCode throws on
        /// ToLower inside the try, and the "object reference not" check maps that to the generic
        /// message.
        /// </summary>
        public async Task<Stripe.Token> CreateBankToken(Driver driver, string accHolderName, string routingNumber, string accountNumber)
        {            
            Stripe.Token stripeToken = new Stripe.Token();
            try
            {
                if (App.AppConfigSetting == null)
                {
                    await Helper.Common.Instance.UpdateConfigSettingsVariableAsync();
                }
                StripeConfiguration.ApiKey = App.AppConfigSetting.MobileStripeKey;
                if (DranoZo.Services.RestService.ServerUrlSetting != null) StripeConfiguration.StripeClient = new StripeClient(App.AppConfigSetting.MobileStripeKey, apiBase: DranoZo.Services.RestService.ServerUrlSetting.TrimEnd('/'));
                var options = new TokenCreateOptions
                {
                    BankAccount = new TokenBankAccountOptions()
                    {
                        Country = driver.CountryCode.ToLower(),
                        Currency = "usd",
                        AccountHolderName = accHolderName,
                        AccountHolderType="individual",                        
                        RoutingNumber = routingNumber,
                        AccountNumber = accountNumber
                    }
                };
                var service = new TokenService();
                // Awaited, so the calling thread is free during the request, unlike
                // CreateAccountToken.
                stripeToken = await service.CreateAsync(options);
                return stripeToken;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
                // There is no SSN check here; the raw message goes straight into the shared
                // mapping.
                string errorMsg = string.Empty;                
                errorMsg = ex.Message;
                if (string.IsNullOrEmpty(errorMsg))
                {
                    errorMsg = AppResources.SomethingWentWrongPleaseTryAgain;
                }
                else if (errorMsg.ToLower().Contains("host") || errorMsg.ToLower().Contains("connection abort") || errorMsg.ToLower().Contains("failed to connect to"))
                {
                    errorMsg = AppResources.ServerUnreachableMessage;
                }
                else if (errorMsg.ToLower().Contains("object reference not"))
                {
                    errorMsg = AppResources.SomethingWentWrongPleaseTryAgain;
                }
                UserDialogs.Instance.Alert(errorMsg, AppResources.TitleAlert, AppResources.Ok);
            }

            return stripeToken;
        }


        /// <summary>
        /// Card token. Expiry strings go through Convert.ToInt64 and back to text, which drops
        /// leading zeros and surrounding spaces, so "07" is sent as "7". A null string converts to
        /// 0 and is sent as "0". Non-numeric text throws FormatException, and its message is shown
        /// to the user.
        /// </summary>
        public async Task<Stripe.Token> CreateDebitCardToken(string cardNumber, string expYear, string expMonth, string securityCode, string currency)
        {
            Stripe.Token stripeToken = new Stripe.Token();
            try
            {
                if (App.AppConfigSetting == null)
                {
                    await Helper.Common.Instance.UpdateConfigSettingsVariableAsync();
                }
                StripeConfiguration.ApiKey = App.AppConfigSetting.MobileStripeKey;
                if (DranoZo.Services.RestService.ServerUrlSetting != null) StripeConfiguration.StripeClient = new StripeClient(App.AppConfigSetting.MobileStripeKey, apiBase: DranoZo.Services.RestService.ServerUrlSetting.TrimEnd('/'));
                var options = new TokenCreateOptions
                {
                    Card = new TokenCardOptions()
                    {
                        Number = cardNumber,
                        ExpYear = Convert.ToInt64(expYear).ToString(),
                        ExpMonth = Convert.ToInt64(expMonth).ToString(),
                        Cvc = securityCode,
                        Currency = "usd"
                    }
                };
                var service = new TokenService();
                stripeToken = await service.CreateAsync(options);
                return stripeToken;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
                string errorMsg = string.Empty;
                errorMsg = ex.Message;
                if (string.IsNullOrEmpty(errorMsg))
                {
                    errorMsg = AppResources.SomethingWentWrongPleaseTryAgain;
                }
                else if (errorMsg.ToLower().Contains("host") || errorMsg.ToLower().Contains("connection abort") || errorMsg.ToLower().Contains("failed to connect to"))
                {
                    errorMsg = AppResources.ServerUnreachableMessage;
                }
                else if (errorMsg.ToLower().Contains("object reference not"))
                {
                    errorMsg = AppResources.SomethingWentWrongPleaseTryAgain;
                }
                UserDialogs.Instance.Alert(errorMsg, AppResources.TitleAlert, AppResources.Ok);
            }

            return stripeToken;

        }

        /// <summary>
        /// The token's Individual carries only Email, with no business type or terms acceptance.
        /// </summary>
        public async Task<Stripe.Token> CreateUpdateEmailToken(string email)
        {            
            Stripe.Token stripeToken = new Stripe.Token();
            try
            {
                if (App.AppConfigSetting == null)
                {
                    await Helper.Common.Instance.UpdateConfigSettingsVariableAsync();
                }
                StripeConfiguration.ApiKey = App.AppConfigSetting.MobileStripeKey;
                if (DranoZo.Services.RestService.ServerUrlSetting != null) StripeConfiguration.StripeClient = new StripeClient(App.AppConfigSetting.MobileStripeKey, apiBase: DranoZo.Services.RestService.ServerUrlSetting.TrimEnd('/'));
                // Awaiting below keeps the calling thread free, as in CreateBankToken.
                var options = new TokenCreateOptions
                {
                    Account = new TokenAccountOptions()
                    {
                        Individual = new Stripe.TokenAccountIndividualOptions()
                        {
                            Email = email,
                        }                        
                    }
                };
                var service = new TokenService();
                stripeToken = await service.CreateAsync(options);
                return stripeToken;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
                string errorMsg = string.Empty;
                errorMsg = ex.Message;
                if (string.IsNullOrEmpty(errorMsg))
                {
                    errorMsg = AppResources.SomethingWentWrongPleaseTryAgain;
                }
                else if (errorMsg.ToLower().Contains("host") || errorMsg.ToLower().Contains("connection abort") || errorMsg.ToLower().Contains("failed to connect to"))
                {
                    errorMsg = AppResources.ServerUnreachableMessage;
                }
                else if (errorMsg.ToLower().Contains("object reference not"))
                {
                    errorMsg = AppResources.SomethingWentWrongPleaseTryAgain;
                }
                UserDialogs.Instance.Alert(errorMsg, AppResources.TitleAlert, AppResources.Ok);
            }

            // As in the other methods, reaching this line means the catch ran and the returned
            // Token is empty.
            return stripeToken;
        }
    }
}
