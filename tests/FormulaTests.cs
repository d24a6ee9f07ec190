/*
 * Checks the expression parser end to end: each case parses a string, evaluates it against named
 * values and compares the number, while malformed text must parse to null.
 */
using System.Collections.Generic;
using System.Linq;
using Sacrifice2;
using Xunit;

namespace RoROverhaul.Tests
{
    public class FormulaTests
    {
        private static float Eval(string formula, params (string name, float value)[] vars) =>
            FormulaParser.parse(formula).Evaluate(vars.ToDictionary(v => v.name, v => v.value));

        [Fact]
        public void ConfigDefaultsEvaluateWithTheirVariables()
        {
            // Two-argument LOG takes the value, then the base: 3/3 + 1 = 2, log base 2 of 2 is 1,
            // times 5 gives 5.
            Assert.Equal(5f, Eval("b * LOG((x/cd) + 1)(2)", ("b", 5f), ("x", 3f), ("cd", 3f)), 4);
            Assert.Equal(10f, Eval("b *log((x/cd)+1)(2)", ("b", 5f), ("x", 9f), ("cd", 3f)), 4);
            Assert.Equal(20f, Eval("(((1.0 + (d / 2)) * n) - 1) * 10.0", ("d", 1f), ("n", 2f)), 4);
            Assert.Equal(10f * (1.125f * 2f - 1f), Eval("10.0 * (((1.0 + (d/8.0)) * (n ^ 0.5)) - 1)", ("d", 1f), ("n", 4f)), 4);
            // Unary minus is rejected, so a negative is written as a subtraction from zero.
            Assert.Equal(-1f, Eval("0-1"));
        }

        [Fact]
        public void PrecedenceAndNesting()
        {
            Assert.Equal(1f + 2f - 3f * 4f / 5f, Eval("1 + 2 - 3 * 4 / 5"), 4);
            Assert.Equal(78129f, Eval("5 ^ 7 + 4"));
            // Power groups from the right: 2 ^ (3 ^ 2) = 512, where left grouping would give 64.
            Assert.Equal(512f, Eval("2 ^ 3 ^ 2"));
            Assert.Equal(2f, Eval("8 / 2 / 2"));
            Assert.Equal(0.5f + 1.3f + (4.5f + (4.6f + 4.7f + 4.8f / (0f - 9.3f))), Eval("(0.5 ) + (0.6+0.7) + (4.5+(4.6+4.7+(4.8)/(0.0-9.3)))"), 4);
            Assert.Equal(3f + 2f - 4f / 1f, Eval("b + t - cd / (l + 1)", ("b", 3f), ("t", 2f), ("cd", 4f), ("l", 0f)));
        }

        [Fact]
        public void FunctionsInAnyCaseWithOneOrTwoArguments()
        {
            // EXP(1) is about 2.718, which Neg, Abs, Ceil, Floor and Round take to 3; function
            // names match in any letter case.
            Assert.Equal(3f, Eval("Round(Floor(Ceil(Abs(Neg(EXP(t))))))", ("t", 1f)));
            Assert.Equal(2f * 2f * 1f + 5.5f, Eval("FLOOR(cd) * CeIl(l + 0.5) * ROUND(1.4) + aBs(0 - 5.5)", ("cd", 2.7f), ("l", 1f)), 4);
            Assert.Equal((float)System.Math.Log(0.5) + (float)System.Math.Log(2, 3), Eval("Log(0.5) + Log(2)(3)"), 4);
            Assert.Equal(7f, Eval("max(7)(3)"));
            Assert.Equal(3f, Eval("MIN(7)(3)"));
            for (int i = 0; i < 50; i++)
            {
                // Min and Max must hold a RAND draw from 0..20 within 5..10, repeated because each
                // draw differs.
                float clamped = Eval("Max(5)(Min(10)(RAND(0)(20)))");
                Assert.InRange(clamped, 5f, 10f);
                Assert.InRange(Eval("rand(2)(3)"), 2f, 3f);
            }
        }

        [Fact]
        public void TextThatDoesNotParseGivesNull()
        {
            foreach (string text in new[] { "-x", "", "1 +", "(1 + 2", "1 + 2)", "FOO(1)", "MAX(1)", "ABS(1)(2)", "2 b", "1..2", "5 % 2", null })
            {
                Assert.Null(FormulaParser.parse(text));
            }
            // Names are bound only on evaluation, where the missing key throws.
            Assert.Throws<KeyNotFoundException>(() => FormulaParser.parse("ft").Evaluate(new Dictionary<string, float>()));
        }
    }
}
