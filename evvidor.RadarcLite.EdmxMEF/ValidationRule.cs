/*
 * Pairs an error message with a delegate that names failing elements; each Check call runs the
 * delegate again and returns one line per name, or an empty string when it yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace evvidor.RadarcLite.EdmxMEF
{
    public class ValidationRule
    {
        string message;
        Func<IEnumerable<string>> rule;
        public ValidationRule(string message, Func<IEnumerable<string>> rule)
        {
            this.message = message;
            this.rule = rule;
        }
        public string Check()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string element in rule())
                sb.Append(string.Format("Validation error in element '{0}': {1}{2}", element, message, Environment.NewLine));
            return sb.ToString();
        }
    }
}
