using WebAPI.Tables;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebAPI
{
    public class UserApi
    {
        #region Login

        /// <summary>
        /// Login by Account and Password
        /// </summary>
        /// <param name="account">Account: Phone or Email</param>
        /// <param name="password"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static string PostLogin(string account, string password, out User user)
        {
            // user is never null when this returns. On failure it is an empty User rather than
            // null.
            user = new User();
            JObject postData = new JObject {
                {"account", account},
                {"password", password}
            };

            string result = HttpResultHelper.Post("login", postData.ToString(), out string data);
            if (string.IsNullOrEmpty(result))
            {
                // Missing or extra members are ignored so that server-side field changes do not
                // throw.
                user = JsonConvert.DeserializeObject<User>(data, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                });
                // The token and origin are stored globally only after a successful login; later
                // requests rely on them.
                if (user != null)
                {
                    GlobalApi.UserToken = user.token;
                    GlobalApi.Origin = user.origin;
                }
            }

            return result;
        }
        #endregion

        #region Verification Code for Register

        /// <summary>
        /// Get Sms verification code for register
        /// </summary>
        /// <param name="phone"></param>
        public static string GetSmsVerificationCodeForRegister(string phone)
        {
            // The phone number is concatenated without encoding, so the caller must pass a
            // query-safe value.
            string parameters = "phone=" + phone;
            return HttpResultHelper.Get("sms/register", parameters);
        }

        /// <summary>
        /// Get Mail verification code for register
        /// <param name="mail_url">The URL to which you want to redirect</param>
        /// </summary>
        public static string GetMailVerificationCodeForRegister(string mail_url, string applyName)
        {
            // Neither value is URL-encoded here. Per the note, the caller must encodeURIComponent
            // them first, or a '&' or '=' in the URL breaks the query.
            string parameters = "mail=" + mail_url + "&_sign=" + applyName; //需encodeURIComponent编码
            return HttpResultHelper.Get("mail/register", parameters);
        }
        #endregion

        #region Verification Code for Reset Password

        /// <summary>
        /// Get Sms verification code for reset password
        /// </summary>
        /// <param name="phone"></param>
        public static string GetSmsVerificationCodeForResetPassword(string phone)
        {
            string parameters = "phone=" + phone;
            return HttpResultHelper.Get("sms/resetPassword", parameters);
        }
        /// <summary>
        /// Get Mail verification code for reset password
        /// </summary>
        ///  <param name="mail_url">The URL to which you want to redirect</param>
        public static string GetMailVerificationCodeForResetPassword(string mail_url, string applyName)
        {
            // Same rule as the register variant: the caller encodes mail_url and applyName.
            string parameters = "mail=" + mail_url + "&_sign=" + applyName; //需encodeURIComponent编码
            return HttpResultHelper.Get("mail/resetPassword", parameters);
        }

        /// <summary>
        /// GetVerificationCode for modify password，like sms/resetPassword
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        public static string GetVerificationCodeForModifyPassword(string phone)
        {
            string parameters = "phone=" + phone;
            // This uses the same endpoint as GetSmsVerificationCodeForResetPassword, so the two
            // are interchangeable.
            return HttpResultHelper.Get("sms/resetPassword", parameters);
        }
        #endregion

        #region Register

        /// <summary>
        /// Register
        /// </summary>
        /// <param name="account"> Account: Phone or Email</param>
        /// <param name="verify_code"></param>
        /// <param name="password"></param>
        /// <param name="name"></param>
        /// <param name="head_url"></param>
        /// <param name="invitation_uid"></param>
        public static string PostRegister(string account, string verify_code, string password, string name, string head_url, string invitation_uid = "")
        {
            // invitation_uid defaults to an empty string, so the key is always sent, never
            // omitted.
            JObject postData = new JObject
                                {
                                    {"account", account},
                                    {"verify_code", verify_code},
                                    {"password", password},
                                    {"name", name},
                                    {"head_url", head_url},
                                    {"invitation_uid", invitation_uid}
                                };

            return HttpResultHelper.Post("register", postData.ToString());
        }
        #endregion

        #region ResetPassword

        /// <summary>
        /// Reset Password By Phone Verification Code
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="verify_code"></param>
        /// <param name="password"></param>
        /// <param name="password_confirmation"></param>
        /// <returns></returns>
        public static string PutResetPasswordByPhone(string phone, string verify_code, string password, string password_confirmation)
        {
            JObject postData = new JObject
                                   {
                                       {"phone", phone},
                                       {"verify_code", verify_code},
                                       {"password", password},
                                       {"password_confirmation", password_confirmation}
                                   };

            // Password resets use PUT, not POST.
            return HttpResultHelper.Put("profile/resetPasswordByPhone", postData.ToString());
        }

        /// <summary>
        /// Reset Password By Email Verification Code
        /// </summary>
        /// <param name="email"></param>
        /// <param name="verify_code"></param>
        /// <param name="password"></param>
        /// <param name="password_confirmation"></param>
        /// <returns></returns>
        public static string PutResetPasswordByEmail(string email, string verify_code, string password, string password_confirmation)
        {
            JObject postData = new JObject
                                   {
                                       {"email", email},
                                       {"verify_code", verify_code},
                                       {"password", password},
                                       {"password_confirmation", password_confirmation}
                                   };

            return HttpResultHelper.Put("profile/resetPasswordByEmail", postData.ToString());
        }
        #endregion

        #region Profile

        /// <summary>
        /// Get User Information
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static string GetProfile(out User user)
        {
            // As with login, user is an empty User, not null, when the request fails.
            user = new User();
            // Get has already passed the reply through ResultHandle: an empty result means success.
            string result = HttpResultHelper.Get("profile", null, out string data);

            if (string.IsNullOrEmpty(result))
            {
                user = JsonConvert.DeserializeObject<User>(data, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                });
            }

            return result;
        }

        /// <summary>
        /// Update User Information
        /// </summary>
        /// <param name="head_url"></param>
        /// <param name="name"></param>
        /// <param name="invitation_uid"></param>
        public static string PutProfile(string head_url, string name, string invitation_uid)
        {
            JObject postData = new JObject
                                   {
                                       {"head_url", head_url},
                                       {"name", name},
                                       {"invitation_uid", invitation_uid}
                                   };

            return HttpResultHelper.Put("profile", postData.ToString());
        }

        /// <summary>
        /// Get Mail verification code for Modify Email
        /// </summary>
        ///  <param name="email">The URL to which you want to redirect</param>
        public static string GetMailVerificationCodeForResetEmail(string email, string applyName)
        {
            // The values are concatenated unencoded, as in the other mail requests.
            string parameters = "mail=" + email + "&_sign=" + applyName;
            return HttpResultHelper.Get("mail/resetEmail", parameters);
        }

        public static string GetSmsVerificationCodeForBindPhone(string phone)
        {
            string parameters = "phone=" + phone;
            // Per the note, this behaves like sms/register.
            return HttpResultHelper.Get("sms/bindPhone", parameters); //同sms/register接口
        }

        /// <summary>
        /// Modify Email by Verification
        /// </summary>
        /// <param name="email"></param>
        /// <param name="verify_code"></param>
        /// <returns></returns>
        public static string PutProfileEmail(string email, string verify_code)
        {
            JObject postData = new JObject
                                   {
                                       {"email", email},
                                       {"verify_code", verify_code}
                                   };
            return HttpResultHelper.Put("profile/email", postData.ToString());
        }

        /// <summary>
        /// Bind Phone  
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="verify_code"></param>
        public static string PutBindPhone(string phone, string verify_code)
        {
            JObject postData = new JObject
                                   {
                                       {"phone", phone},
                                       {"verify_code", verify_code}
                                   };

            return HttpResultHelper.Put("profile/bindPhone", postData.ToString());
        }

        #endregion
    }
}
