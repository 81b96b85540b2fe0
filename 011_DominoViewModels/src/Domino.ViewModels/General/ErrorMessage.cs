/*
 * An error code plus key-value pairs; GetErrorCodeDescription merges the values into the code's
 * description text. Every constructor except the list one creates its own KeyValues list.
 */
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;

namespace Domino.ViewModels
{
    public class ErrorMessage
    {
        public ErrorMessage()
        {
            KeyValues = new List<KeyValuePair>();
        }

        public ErrorMessage(string code)
        {
            Code = code;
            KeyValues = new List<KeyValuePair>();
        }

        public ErrorMessage(string code, KeyValuePair keyValue)
        {
            Code = code;
            KeyValues = new List<KeyValuePair> { keyValue };
        }

        /// <summary>
        /// Stores the caller's list reference as it is, so later changes to that list show up here.
        /// </summary>
        public ErrorMessage(string code, List<KeyValuePair> keyValues)
        {
            Code = code;
            KeyValues = keyValues;
        }

        public string Code { get; set; }
        public string PropertyName { get; set; }
        public List<KeyValuePair> KeyValues { get; set; }
        public bool SelfDescriptive { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Fetches the description template for Code, then replaces each placeholder with its
        /// value. With row=1 and col=3, "${row}" becomes 1 and "${col}" becomes 3.
        /// </summary>
        public string GetErrorCodeDescription()
        {
            string errorCodeDescription = Code.GetDescription<ErrorCodes>();

            if (KeyValues.Any())
            {
                foreach (var keyValue in KeyValues)
                {
                    // Builds the literal placeholder, such as ${col} for key col. String.Replace
                    // is case-sensitive and replaces every occurrence.
                    string key = $"$" + "{" + $"{keyValue.Key}" + "}";
                    errorCodeDescription = errorCodeDescription.Replace(key, keyValue.Value);
                }
            }

            return errorCodeDescription;
        }
    }
}
