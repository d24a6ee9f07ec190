/*
 * Turns formula text into a tree of EvalNode closures by recursive descent, with one method per
 * precedence level: Sum and Product go through LeftToRight, Product's operands come from Power,
 * Power's from Atom, and Atom goes back into Sum for parentheses and function arguments. All of
 * them share the Reader's pos cursor, which Peek moves past white space and Take moves past a
 * matched character. Nothing is computed while parsing; a node works out its children only when
 * Evaluate is called, so RAN draws a new number on every evaluation. Any syntax error is thrown as
 * a FormatException, which parse turns into null.
 */
using System;
using System.Globalization;

namespace Sacrifice2
{
    /// <summary>
    /// Reads the formula language that functionHelper.cfg describes: numbers, variables (runs of
    /// letters), + - * / ^ with the usual precedence, parentheses, and the functions of
    /// FunctionType in any case (RAND for RAN), each taking its argument in parentheses and a
    /// second one, where it has one, in the neighbouring parentheses. There is no unary minus.
    /// </summary>
    public static class FormulaParser
    {
        /// <summary>
        /// Returns the formula, or null where the text does not parse.
        /// </summary>
        public static EvalNode parse(string text)
        {
            // A null text gives null here; the Reader's Peek would otherwise fail on text.Length.
            if (text == null)
            {
                return null;
            }
            try
            {
                Reader reader = new Reader(text);
                EvalNode node = reader.Sum();
                // Sum stops at the first character it cannot use, so this check rejects trailing
                // text. "1 2" parses 1 and leaves Peek at '2', giving null, while "1 + 2" is read
                // to the end.
                return reader.Peek() == '\0' ? node : null;
            }
            catch (FormatException)
            {
                // float.Parse also throws FormatException, for runs such as "1.2.3" or a lone ".",
                // so those give null as well.
                return null;
            }
        }

        private class Reader
        {
            private readonly string text;
            private int pos;

            public Reader(string text)
            {
                this.text = text;
            }

            /// <summary>
            /// The next character after white space, or '\0' at the end.
            /// </summary>
            public char Peek()
            {
                while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                {
                    pos++;
                }
                return pos < text.Length ? text[pos] : '\0';
            }

            private bool Take(char c)
            {
                if (Peek() != c)
                {
                    return false;
                }
                pos++;
                return true;
            }

            private void Expect(char c)
            {
                if (!Take(c))
                {
                    throw new FormatException();
                }
            }

            public EvalNode Sum() => LeftToRight(Product, '+', (a, b) => a + b, '-', (a, b) => a - b);

            private EvalNode Product() => LeftToRight(Power, '*', (a, b) => a * b, '/', (a, b) => a / b);

            /// <summary>
            /// One level of two left-associative operators: a - b - c is (a - b) - c.
            /// </summary>
            private EvalNode LeftToRight(Func<EvalNode> operand, char first, Func<float, float, float> firstOp, char second, Func<float, float, float> secondOp)
            {
                EvalNode left = operand();
                while (true)
                {
                    Func<float, float, float> op = Take(first) ? firstOp : Take(second) ? secondOp : null;
                    if (op == null)
                    {
                        return left;
                    }
                    // l and r are declared anew in each pass so that the closure keeps this pass's
                    // operands. If it captured left itself, the new node would read its own value
                    // and recurse without end.
                    EvalNode l = left, r = operand();
                    left = new EvalNode(d => op(l.Evaluate(d), r.Evaluate(d)));
                }
            }

            /// <summary>
            /// ^ binds first and to the right: 2 ^ 3 ^ 2 is 2 ^ 9.
            /// </summary>
            private EvalNode Power()
            {
                // The base is a single atom, so 2 * 3 ^ 2 is 2 * 9 = 18.
                EvalNode b = Atom();
                if (!Take('^'))
                {
                    return b;
                }
                EvalNode e = Power();
                // Math.Pow works in double and the result is narrowed to float. A negative base
                // with a fractional exponent gives NaN.
                return new EvalNode(d => (float)Math.Pow(b.Evaluate(d), e.Evaluate(d)));
            }

            private EvalNode Atom()
            {
                char c = Peek();
                if (Take('('))
                {
                    EvalNode inner = Sum();
                    Expect(')');
                    return inner;
                }
                // Peek has already moved pos past any white space, so start is the first character
                // of the number or name.
                int start = pos;
                if (char.IsDigit(c) || c == '.')
                {
                    // Digits and dots are read as one run and left to float.Parse, with no sign or
                    // exponent. In "1e5" the number ends at e, and the whole formula gives null.
                    while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
                    {
                        pos++;
                    }
                    float value = float.Parse(text.Substring(start, pos - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
                    return new EvalNode(d => value);
                }
                if (!char.IsLetter(c))
                {
                    throw new FormatException();
                }
                while (pos < text.Length && char.IsLetter(text[pos]))
                {
                    pos++;
                }
                string name = text.Substring(start, pos - start);
                // A name followed by '(' is always read as a function call, even with white space
                // between them. So "x (2)" is an unknown function and gives null, not x times 2.
                if (Peek() == '(')
                {
                    return Function(name);
                }
                return new EvalNode(d => d[name]);
            }

            private EvalNode Function(string name)
            {
                if (name.Equals("RAND", StringComparison.OrdinalIgnoreCase))
                {
                    name = nameof(FunctionType.RAN);
                }
                if (!Enum.TryParse(name, true, out FunctionType function) || function == FunctionType.NONE)
                {
                    throw new FormatException();
                }
                Expect('(');
                EvalNode a = Sum();
                Expect(')');
                bool twoArguments = function == FunctionType.MAX || function == FunctionType.MIN || function == FunctionType.RAN;
                EvalNode b = null;
                // LOG takes a following parenthesis as its base: LOG(8)(2) is 3, and LOG(8) alone
                // is the natural log.
                if ((twoArguments || function == FunctionType.LOG) && Take('('))
                {
                    b = Sum();
                    Expect(')');
                }
                else if (twoArguments)
                {
                    // MAX, MIN and RAN need the second parenthesis, so MAX(1) on its own does not
                    // parse.
                    throw new FormatException();
                }
                return new EvalNode(d => Apply(function, a.Evaluate(d), b?.Evaluate(d)));
            }
        }

        private static float Apply(FunctionType function, float a, float? b)
        {
            switch (function)
            {
                case FunctionType.NEG:
                    return 0f - a;
                case FunctionType.EXP:
                    return (float)Math.Exp(a);
                case FunctionType.LOG:
                    return b.HasValue ? (float)Math.Log(a, b.Value) : (float)Math.Log(a);
                case FunctionType.FLOOR:
                    return (float)Math.Floor(a);
                case FunctionType.CEIL:
                    return (float)Math.Ceiling(a);
                case FunctionType.ROUND:
                    // Math.Round rounds halves to even: ROUND(2.5) is 2 and ROUND(3.5) is 4.
                    return (float)Math.Round(a);
                case FunctionType.MAX:
                    return Math.Max(a, b.Value);
                case FunctionType.MIN:
                    return Math.Min(a, b.Value);
                case FunctionType.ABS:
                    return Math.Abs(a);
                default:
                    // RAN lands here, and Function makes sure it has b. Ordering the bounds means
                    // RAN(5)(1) draws between 1 and 5, just like RAN(1)(5).
                    return UnityEngine.Random.Range(Math.Min(a, b.Value), Math.Max(a, b.Value));
            }
        }
    }
}
