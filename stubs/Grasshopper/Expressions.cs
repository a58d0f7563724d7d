// Stand-in for the Grasshopper host: the expression parser, for the arithmetic a user types into a number field.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Grasshopper.Kernel.Expressions
{
    /// <summary>A value an expression gives; this stand-in's parser gives numbers only.</summary>
    public class GH_Variant
    {
        internal GH_Variant(double value) { _Double = value; }
        /// <summary>
        /// Fixed at true in this stub, whose parser only ever builds numbers; Grasshopper's
        /// GH_Variant can also hold other kinds of value, such as text, for which this is false.
        /// </summary>
        public bool IsNumeric => true;
        public double _Double { get; }
    }

    /// <summary>
    /// Evaluates arithmetic: numbers, + - * / % ^, parentheses, unary signs, pi and e, and the functions sin, cos, tan,
    /// sqrt, abs, ln, log, exp, floor, ceiling and round (angles in radians). Anything else gives null.
    /// </summary>
    public class GH_ExpressionParser
    {
        private readonly Dictionary<string, double> variables = new Dictionary<string, double>();
        private string text;
        private int at;

        public GH_ExpressionParser(bool caseSensitive) { }

        /// <summary>Gives <paramref name="name"/> a value in the expressions that follow.</summary>
        public void AddVariable(string name, double value) => variables[name.ToLowerInvariant()] = value;

        public GH_Variant Evaluate(string expression)
        {
            text = expression ?? "";
            at = 0;
            try
            {
                double value = Sum();
                Skip();
                return at == text.Length ? new GH_Variant(value) : null;
            }
            catch (FormatException) { return null; }
        }

        private void Skip() { while (at < text.Length && char.IsWhiteSpace(text[at])) at++; }

        private bool Take(char c)
        {
            Skip();
            if (at >= text.Length || text[at] != c) return false;
            at++;
            return true;
        }

        private double Sum()
        {
            double value = Product();
            while (true)
            {
                if (Take('+')) value += Product();
                else if (Take('-')) value -= Product();
                else return value;
            }
        }

        private double Product()
        {
            double value = Power();
            while (true)
            {
                if (Take('*')) value *= Power();
                else if (Take('/')) value /= Power();
                else if (Take('%')) value %= Power();
                else return value;
            }
        }

        private double Power()
        {
            double value = Unary();
            return Take('^') ? Math.Pow(value, Power()) : value;
        }

        private double Unary() => Take('-') ? -Unary() : Take('+') ? Unary() : Atom();

        private double Atom()
        {
            Skip();
            if (Take('('))
            {
                double inner = Sum();
                if (!Take(')')) throw new FormatException();
                return inner;
            }
            int start = at;
            if (at < text.Length && char.IsLetter(text[at]))
            {
                while (at < text.Length && char.IsLetter(text[at])) at++;
                string name = text.Substring(start, at - start).ToLowerInvariant();
                if (name == "pi") return Math.PI;
                if (name == "e") return Math.E;
                if (variables.TryGetValue(name, out double variable)) return variable;
                if (!Take('(')) throw new FormatException();
                double argument = Sum();
                if (!Take(')')) throw new FormatException();
                switch (name)
                {
                    case "sin": return Math.Sin(argument);
                    case "cos": return Math.Cos(argument);
                    case "tan": return Math.Tan(argument);
                    case "sqrt": return Math.Sqrt(argument);
                    case "abs": return Math.Abs(argument);
                    case "ln": return Math.Log(argument);
                    case "log": return Math.Log10(argument);
                    case "exp": return Math.Exp(argument);
                    case "floor": return Math.Floor(argument);
                    case "ceiling": return Math.Ceiling(argument);
                    case "round": return Math.Round(argument);
                    default: throw new FormatException();
                }
            }
            while (at < text.Length && (char.IsDigit(text[at]) || text[at] == '.')) at++;
            if (at < text.Length && (text[at] == 'e' || text[at] == 'E') && at > start)
            {
                at++;
                if (at < text.Length && (text[at] == '+' || text[at] == '-')) at++;
                while (at < text.Length && char.IsDigit(text[at])) at++;
            }
            return double.Parse(text.Substring(start, at - start), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
