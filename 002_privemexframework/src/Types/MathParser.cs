using System;
using System.Collections.Generic;
using System.Globalization;

namespace Privemex.Framework
{
    /// <summary>
    /// Works out arithmetic written as text: numbers, + - * / ^ and brackets.
    /// Printed templates use the usual order of operations; the calculator works left to right, as a pocket calculator does.
    /// </summary>
    public class MathParser
    {
        string text;
        int pos;
        bool sequential;

        /// <summary>The value of expression; on a fault, 0 and the reason in error.</summary>
        public double Calculate(string expression, out string error, bool leftToRight)
        {
            error = "";
            text = (expression ?? "").Replace(" ", "");
            pos = 0;
            sequential = leftToRight;
            try
            {
                if (text.Length == 0) return 0;
                double value = sequential ? Sequence() : Sum();
                if (pos < text.Length) throw new FormatException("Unexpected '" + text[pos] + "'");
                if (double.IsInfinity(value) || double.IsNaN(value)) throw new DivideByZeroException("Division by zero");
                return value;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return 0;
            }
        }

        double Sequence()
        {
            double value = Power();
            while (pos < text.Length && "+-*/".IndexOf(text[pos]) >= 0)
                value = Apply(text[pos++], value, Power());
            return value;
        }

        double Sum()
        {
            double value = Product();
            while (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
                value = Apply(text[pos++], value, Product());
            return value;
        }

        double Product()
        {
            double value = Power();
            while (pos < text.Length && (text[pos] == '*' || text[pos] == '/'))
                value = Apply(text[pos++], value, Power());
            return value;
        }

        double Power()
        {
            double value = Unary();
            if (pos < text.Length && text[pos] == '^')
            {
                pos++;
                return Math.Pow(value, Power());
            }
            return value;
        }

        double Unary()
        {
            if (pos < text.Length && (text[pos] == '-' || text[pos] == '+'))
                return text[pos++] == '-' ? -Unary() : Unary();
            return Primary();
        }

        double Primary()
        {
            if (pos < text.Length && text[pos] == '(')
            {
                pos++;
                double value = sequential ? Sequence() : Sum();
                if (pos >= text.Length || text[pos] != ')') throw new FormatException("Missing ')'");
                pos++;
                return value;
            }
            int start = pos;
            while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.' || text[pos] == ',')) pos++;
            if (start == pos) throw new FormatException(pos < text.Length ? "Unexpected '" + text[pos] + "'" : "Missing number");
            return double.Parse(text.Substring(start, pos - start).Replace(",", ""), CultureInfo.InvariantCulture);
        }

        static double Apply(char op, double left, double right)
        {
            switch (op)
            {
                case '+': return left + right;
                case '-': return left - right;
                case '*': return left * right;
                default: return left / right;
            }
        }
    }
}
