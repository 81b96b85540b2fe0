/*
 * Request to check that a property value is unique, with helpers that read Value and Id as strings
 * or ints. Value is converted only for the property names a getter lists, matched
 * case-sensitively; any other name gives the default.
 */
using System;

namespace Domino.ViewModels
{
    public class PropertyUniquenessCheckModel
    {
        public string PropertyName { get; set; }
        public object Id { get; set; }
        public object Value { get; set; }
        public string GetStringValue()
        {
            string propertyName = PropertyName;
            switch (propertyName)
            {
                // Example: PropertyName "name" with Value 5 gives "5", while "Name" or "priority"
                // gives an empty string.
                case "title":
                case "name":
                case "nationalIdentity":
                case "userName":
                case "code":
                    return Convert.ToString(Value);

                default:
                    return string.Empty;
            }
        }

        public int GetIntValue()
        {
            string propertyName = PropertyName;
            switch (propertyName)
            {
                // Here a non-numeric Value makes Convert.ToInt32 throw, because nothing catches
                // it.
                case "code":
                case "priority":
                    return Convert.ToInt32(Value);

                default:
                    return 0;
            }
        }

        public string GetStringId()
        {
            try
            {
                return Convert.ToString(Id);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public int GetIntId()
        {
            // Any conversion failure yields 0: Id "abc" gives 0, 42L gives 42, and a null Id also
            // gives 0.
            try
            {
                return Convert.ToInt32(Id);
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
