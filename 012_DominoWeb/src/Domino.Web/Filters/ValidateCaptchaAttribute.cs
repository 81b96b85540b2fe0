/*
 * MVC action filter that guards the login actions with a captcha. Login_Authenticate is always
 * checked. Login is checked unless configuration ignores captchas, and a model requesting OTP
 * forces the check anyway. The check decrypts the captchastring cookie into an expected answer and
 * a creation time, rejects it if it is older than 45 seconds or already used, then compares it
 * with the posted Captcha field. Every failure sets a status-code result, which stops the action
 * from running.
 */
using Domino.CommonResource.Enums;
using Domino.Security.Utility;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using System;
using System.Net;
using System.Web;
using System.Web.Caching;
using System.Web.Mvc;

namespace Domino.Web.Filters
{
    public class ValidateCaptchaAttribute : ActionFilterAttribute
    {

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // The cast runs before the action name is checked, so any action carrying this filter
            // needs a LoginViewModel parameter named model.
            LoginViewModel loginViewModel = (LoginViewModel)filterContext.ActionParameters["model"];

            Domino.CommonResource.Enums.ActionName actionName = filterContext.GetActionName();
            if (actionName == ActionName.Login_Authenticate || actionName == ActionName.Login)
            {
                if (actionName == ActionName.Login_Authenticate)
                {
                    CheckCaptcha(filterContext, loginViewModel);
                }
                else if ((!SystemConfigs.IgnoreCaptcha) || (loginViewModel.Otp))
                {
                    // For Login, ignoring captchas through configuration is overridden when the
                    // submitted model asks for OTP.
                    CheckCaptcha(filterContext, loginViewModel);
                }
            }

            base.OnActionExecuting(filterContext);
        }

        private void CheckCaptcha(ActionExecutingContext filterContext, LoginViewModel instance)
        {
            //extract cookie value
            HttpCookie coockie = HttpContext.Current.Request.Cookies["captchastring"];
            if (coockie == null)
            {
                filterContext.Result = new HttpStatusCodeResult((HttpStatusCode)CustomHttpStatusCodes.CaptchaValueError);
                return;
            }
            string encriptedValue = coockie.Value;
            //read text box value
            ValueProviderResult valueProviderResult = filterContext.Controller.ValueProvider.GetValue("Captcha");
            if (valueProviderResult == null)
            {
                filterContext.Result = new HttpStatusCodeResult((HttpStatusCode)CustomHttpStatusCodes.CaptchaValueError);
                return;
            }
            // AttemptedValue is the raw posted string, and it is compared exactly with the
            // expected id, including case and whitespace.
            string captchaString = valueProviderResult.AttemptedValue;

            //read validate item from cookie value
            string decriptedString = CaptchaHelpers.Decrypt(encriptedValue);

            // The decrypted cookie holds the expected answer and its creation time separated by a
            // comma, for example "4821,<time>", so index 0 is the answer and index 1 the
            // timestamp.
            string[] splittedValues = decriptedString.Split(',');
            string captchId = splittedValues[0];
            string captchaCreatedTime = splittedValues[1];
            int id;
            DateTime endTime;
            endTime = new DateTime();
            // Malformed cookie content produces CaptchaValueError instead of an exception further
            // down.
            if (captchId == "" || captchaCreatedTime == "" || !int.TryParse(captchId, out id) || !DateTime.TryParse(captchaCreatedTime, out endTime))
            {
                filterContext.Result = new HttpStatusCodeResult((HttpStatusCode)CustomHttpStatusCodes.CaptchaValueError);
                return;
            }

            // Example: a captcha created at 10:00:00 and checked at 10:00:50 is 50 seconds old,
            // which is over 45, so CaptchaTimeError is returned.
            if ((DateTime.Now - DateTime.Parse(captchaCreatedTime)).TotalSeconds > 45)
            {
                filterContext.Result = new HttpStatusCodeResult((HttpStatusCode)CustomHttpStatusCodes.CaptchaTimeError);
                return;
            }
            //each captcha cookie may be checked only once
            if (HttpRuntime.Cache.Add("captcha_used_" + encriptedValue, true, null, DateTime.Now.AddSeconds(45), System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.Normal, null) != null)
            {
                // Cache.Add returns the existing item when the key is already present, so a
                // non-null result means this exact cookie was checked before. The entry lives 45
                // seconds, the same as the age limit, after which the time check rejects the
                // cookie anyway.
                filterContext.Result = new HttpStatusCodeResult((HttpStatusCode)CustomHttpStatusCodes.CaptchaValueError);
                return;
            }
            //compair entered value with real value
            if (captchaString != captchId)
            {
                // The cookie is marked used before this comparison, so a wrong answer cannot be
                // retried with the same cookie.
                filterContext.Result = new HttpStatusCodeResult((HttpStatusCode)CustomHttpStatusCodes.CaptchaValueError);
                return;
            }
        }
    }
}
