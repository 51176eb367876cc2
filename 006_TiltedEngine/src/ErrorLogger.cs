/*
 * Accumulates error messages, each prefixed by the current context and a colon. Clear empties the
 * list and also resets the context.
 */
using System.Collections.Generic;
using System.Linq;

namespace TiltedEngine
{
    public class ErrorLogger
    {
        private List<string> errors;
        private string context;

        public ErrorLogger()
        {
            errors = new List<string>();
            context = "";
        }

        public void Clear()
        {
            errors.Clear();
            context = "";
        }

        public void SetContext(string context)
        {
            this.context = context;
        }

        public void Add(string message)
        {
            errors.Add(context + ": " + message);
        }

        public string[] GetAllErrors()
        {
            // Returns a copy, so later Add or Clear calls don't change it.
            return errors.ToArray();
        }
    }
}
