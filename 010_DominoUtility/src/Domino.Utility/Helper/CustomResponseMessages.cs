/*
 * Builds HTTP responses whose status is a value of CustomHttpStatusCodes. The named helpers are
 * shortcuts for fixed codes. ThrowCustomError does the work and returns the response rather than
 * throwing it.
 */
using System.Net;
using System.Net.Http;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;

namespace Domino.Utility.Helper
{
    /// <summary>
    /// پاسخ های خطای اختصاصی وب سرویس ها، با کد وضعیت اختصاصی و شرح فارسی آن
    /// </summary>
    public static class CustomResponseMessages
    {
        public static HttpResponseMessage InsufficientInformation()
        {
            return ThrowCustomError(CustomHttpStatusCodes.InsufficientInformations);
        }

        public static HttpResponseMessage UserDoesNotHavePermission()
        {
            return ThrowCustomError(CustomHttpStatusCodes.UserDoesNotHavePermission);
        }

        public static HttpResponseMessage UserIsNotAllowedToCompany()
        {
            return ThrowCustomError(CustomHttpStatusCodes.UserIsNotAllowedToCompany);
        }

        public static HttpResponseMessage InvalidUserOrPassword()
        {
            return ThrowCustomError(CustomHttpStatusCodes.InvalidUserOrPassword);
        }

        public static HttpResponseMessage ThrowCustomError(CustomHttpStatusCodes customHttpStatusCode)
        {
            // The enum value is cast through int to HttpStatusCode, so its number becomes the
            // status code unchanged.
            var response = new HttpResponseMessage((HttpStatusCode)(int)customHttpStatusCode);
            // The Persian name from the member's ResourceEnumField becomes the reason phrase.
            // Without that attribute or with an empty name, ReasonPhrase is left unset.
            var description = customHttpStatusCode.GetResourceField()?.FaName;
            if (!string.IsNullOrEmpty(description))
                response.ReasonPhrase = description;

            return response;
        }
    }
}
