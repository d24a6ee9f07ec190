using System;
using System.Collections.Generic;

namespace Sacrifice2
{
    /// <summary>
    /// A parsed formula. Evaluate reads its variables from the dictionary, so a variable that the
    /// dictionary lacks throws KeyNotFoundException.
    /// </summary>
    public class EvalNode
    {
        private readonly Func<Dictionary<string, float>, float> evaluate;

        internal EvalNode(Func<Dictionary<string, float>, float> evaluate)
        {
            this.evaluate = evaluate;
        }

        public float Evaluate(Dictionary<string, float> variables)
        {
            return evaluate(variables);
        }
    }
}
