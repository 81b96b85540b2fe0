// Stand-in for MathosParser.MathParser (the Mathos Parser library, not served by NuGet here).
// It evaluates what Domino's TableTemplateCalculator hands it: decimal numbers, + - * /, parentheses,
// unary signs and the report functions sum/avg/max/min over comma-separated arguments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MathosParser
{
    public class MathParser
    {
        private string _text;
        private int _pos;

        /// <summary>Evaluates the expression; null when it holds nothing to evaluate.</summary>
        public decimal? Parse(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
                return null;

            _text = expression;
            _pos = 0;
            var value = ParseExpression();
            SkipSpaces();
            if (_pos < _text.Length)
                throw new FormatException($"Unexpected '{_text[_pos]}' at {_pos} in \"{_text}\".");
            return value;
        }

        // expression := term (('+' | '-') term)*
        private decimal ParseExpression()
        {
            var value = ParseTerm();
            while (true)
            {
                // In this stub + - * / are the only operators. Mathos Parser also has ^ for
                // powers; here parsing stops at it, and Parse then throws for the leftover
                // character.
                if (Accept('+')) value += ParseTerm();
                else if (Accept('-')) value -= ParseTerm();
                else return value;
            }
        }

        // term := unary (('*' | '/') unary)*
        private decimal ParseTerm()
        {
            var value = ParseUnary();
            while (true)
            {
                if (Accept('*')) value *= ParseUnary();
                else if (Accept('/')) value /= ParseUnary();
                else return value;
            }
        }

        // unary := ('-' | '+') unary | primary
        private decimal ParseUnary()
        {
            if (Accept('-')) return -ParseUnary();
            if (Accept('+')) return ParseUnary();
            return ParsePrimary();
        }

        // primary := number | '(' expression ')' | name '(' [expression (',' expression)*] ')'
        private decimal ParsePrimary()
        {
            SkipSpaces();
            if (Accept('('))
            {
                var inner = ParseExpression();
                Expect(')');
                return inner;
            }

            if (_pos < _text.Length && char.IsLetter(_text[_pos]))
            {
                var start = _pos;
                while (_pos < _text.Length && char.IsLetter(_text[_pos])) _pos++;
                var name = _text.Substring(start, _pos - start).ToLowerInvariant();
                Expect('(');
                var args = new List<decimal>();
                if (!Accept(')'))
                {
                    do { args.Add(ParseExpression()); } while (Accept(','));
                    Expect(')');
                }
                return CallFunction(name, args);
            }

            return ParseNumber();
        }

        private decimal ParseNumber()
        {
            SkipSpaces();
            var start = _pos;
            while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.')) _pos++;
            if (start == _pos)
                throw new FormatException($"A number was expected at {start} in \"{_text}\".");
            return decimal.Parse(_text.Substring(start, _pos - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
        }

        private static decimal CallFunction(string name, List<decimal> args)
        {
            switch (name)
            {
                case "sum":
                    return args.Sum();
                case "avg":
                    return args.Average();
                case "max":
                    return args.Max();
                case "min":
                    return args.Min();
                // In this stub sum, avg, max and min are the only functions. Mathos Parser's
                // built-in functions such as sqrt or abs throw a FormatException here.
                default:
                    throw new FormatException($"Unknown function '{name}'.");
            }
        }

        private bool Accept(char c)
        {
            SkipSpaces();
            if (_pos < _text.Length && _text[_pos] == c)
            {
                _pos++;
                return true;
            }
            return false;
        }

        private void Expect(char c)
        {
            if (!Accept(c))
                throw new FormatException($"'{c}' was expected at {_pos} in \"{_text}\".");
        }

        private void SkipSpaces()
        {
            while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos])) _pos++;
        }
    }
}
