/*
 * Turns FluentValidation failures into ErrorMessage records, each carrying the failure's code,
 * property name and key/value pairs parsed from its message text. It also turns those records back
 * into readable text. GetFinalErrorMessage finds the public static ErrorCodes field named by the
 * code and fills the placeholders in its Description attribute from the pairs.
 * ExtractValuesOfErrorKey gathers the pair values for one code and key.
 */
using Domino.CommonResource.Constants;
using FluentValidation.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Domino.ViewModels.Utility {
    public static class ValidationExtension {
        public static List<ErrorMessage> ErrorsList(this ValidationResult result) {
            var errorMessages = new List<ErrorMessage>();
            foreach (var error in result.Errors) {
                var errorMessage = new ErrorMessage() {
                    Code = error.ErrorCode,
                    PropertyName = error.PropertyName
                };
                var errorMessageString = error.ErrorMessage;
                // Only a message containing a colon yields a pair: "Name:Age" becomes Key "Name",
                // Value "Age", and any text after a second colon is dropped.
                if (!String.IsNullOrEmpty(errorMessageString) && errorMessageString.Contains(":")) {
                    var errorMessagesArray = errorMessageString.Split(':');
                    errorMessage.KeyValues.Add(new KeyValuePair() {
                        Key = errorMessagesArray[0],
                        Value = errorMessagesArray[1]
                    });
                }
                errorMessages.Add(errorMessage);
            }
            return errorMessages;
        }

        public static List<ErrorMessage> CellularErrorsList(this ValidationResult result) {
            var errorMessages = new List<ErrorMessage>();
            foreach (var error in result.Errors) {
                var errorMessage = new ErrorMessage() {
                    Code = error.ErrorCode,
                    PropertyName = error.PropertyName
                };
                var errorMessageString = error.ErrorMessage;
                if (!String.IsNullOrEmpty(errorMessageString)) {
                    // A message such as "3:7" yields row "3" and col "7"; because the text
                    // contains a colon, Split returns at least two parts here.
                    if (errorMessageString.Contains(":")) {
                        var errorMessagesArray = errorMessageString.Split(':');
                        errorMessage.KeyValues.Add(new KeyValuePair() {
                            Key = "row",
                            Value = errorMessagesArray.Length > 0 ? errorMessagesArray[0] : 0.ToString()
                        });
                        errorMessage.KeyValues.Add(new KeyValuePair() {
                            Key = "col",
                            Value = errorMessagesArray.Length > 1 ? errorMessagesArray[1]: 0.ToString()
                        });  
                    }
                    else {
                        // Without a colon the whole message is kept as a single celladdress value.
                        errorMessage.KeyValues.Add(new KeyValuePair() {
                            Key = "celladdress",
                            Value = errorMessageString
                        });
                    }
                }
                errorMessages.Add(errorMessage);
            }
            return errorMessages;
        }

        public static string GetFinalErrorMessage(this ErrorMessage error) {
            // The error code is used as a field name, so an unknown code, a missing Description
            // attribute or an empty description all give an empty string.
            var fieldInfo = typeof(ErrorCodes).GetField(error.Code, BindingFlags.Public | BindingFlags.Static);
            if (fieldInfo == null) {
                return string.Empty;
            }
            var desAttr = Attribute.GetCustomAttribute(fieldInfo, typeof(System.ComponentModel.DescriptionAttribute)) as System.ComponentModel.DescriptionAttribute;

            var description = desAttr == null ? "" : desAttr.Description;

            if (String.IsNullOrEmpty(description))
                return string.Empty;

            // Each pair replaces its "${Key}" placeholder, so "Row ${row}" with row "3" becomes
            // "Row 3"; placeholders with no matching pair stay as written.
            foreach (var keyValue in error.KeyValues)
                description = description.Replace("${" + keyValue.Key + "}", keyValue.Value);

            return description;
        }

        public static List<string> ExtractValuesOfErrorKey(this List<ErrorMessage> errors, string errorCode, string key) {
            var values = new List<string>();

            // Null or empty input gives a new empty list, never null.
            if (errors == null || !errors.Any())
                return values;

            values = errors.Where(a => a.Code == errorCode)
                        .SelectMany(a => a.KeyValues)
                        .Where(a => a.Key == key)
                        .Select(a => a.Value)
                        .ToList();

            return values;
        }
    }
}
