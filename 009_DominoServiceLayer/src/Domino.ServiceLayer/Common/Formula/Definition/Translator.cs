/*
 * Abstract base for deciding whether an expression string fits a kind of value; subclasses
 * implement IsValidExpression and can combine the protected checks, most of which match the string
 * against a pattern from GeneralPatterns through RegexHandler.
 */
using Domino.CommonResource.Patterns;
using Domino.Utility.Helper;
using System;

namespace Domino.ServiceLayer
{
    public abstract class Translator
    {

        public abstract bool IsValidExpression(string expression);

        protected Translator() { }

        protected virtual bool IsValidFormula(string expression)
        {
            // Accepts any input, even null or empty, unless a subclass overrides it.
            return true;
        }

        protected virtual bool IsValidDateTime(string expression)
        {
            // Either calendar is enough; the Gregorian parse is tried first.
            return IsValidGregorianDate(expression) || IsValidPersainDate(expression);
        }

        protected virtual bool IsValidText(string expression)
        {
            return RegexHandler.IsMatch(expression, GeneralPatterns.TextPhrase);
        }

        protected virtual bool IsValidNumber(string expression)
        {
            return  RegexHandler.IsMatch(expression, GeneralPatterns.NumberPattern);
        }
        protected virtual bool IsValidPrice(string expression)
        {
            return RegexHandler.IsMatch(expression, GeneralPatterns.UnsignedNumberPattern);
        }
        /// <summary>
        /// Unlike its neighbours this check is not virtual, so subclasses cannot change it.
        /// </summary>
        protected bool IsValidIntNumber(string expression)
        {
            return RegexHandler.IsMatch(expression, GeneralPatterns.IntNumberPattern);
        }

        public virtual bool IsValidPersainDate(string expression)
        {
            return RegexHandler.IsMatch(expression, GeneralPatterns.PersianDatePattern);
        }

        public virtual bool IsValidGregorianDate(string expression)
        {
            // TryParse uses the current culture, so what passes can vary with machine settings;
            // the parsed value is discarded.
            return DateTime.TryParse(expression, out DateTime dateTime);
        }


    }
}
