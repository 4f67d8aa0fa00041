using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace CommandLine.Utility
{
    /// <summary> Command Line Arguments Dictionary </summary>
    public class Arguments : Dictionary<string, string>
    {
        /// <summary>
        /// Builds the dictionary from the argument array. Only the first value for a key is kept,
        /// and later duplicates are ignored. A key with no value is stored as "true".
        /// </summary>
        public Arguments(string[] Args)
        {
            // Splits on a leading "-", "--" or "/" and on the first "=" or ":". With a limit of 3,
            // "/param3:a:b" gives "", "param3" and "a:b".
            Regex Spliter = new Regex(@"^-{1,2}|^/|=|:",
                                      RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // Strips one optional quote at each end, so "'x'" becomes "x". The quotes don't have
            // to match.
            Regex Remover = new Regex(@"^['""]?(.*?)['""]?$",
                                        RegexOptions.IgnoreCase | RegexOptions.Compiled);

            string Parameter = null;
            string[] Parts;

            // Valid parameters forms:
            // {-,/,--}param{ ,=,:}((",')value(",'))
            // Examples: 
            // -param1 value1 --param2 /param3:"Test-:-work" 
            //   /param4=happy -param5 '--=nice=--'
            foreach (string Txt in Args)
            {
                // Look for new parameters (-,/ or --) and a
                // possible enclosed value (=,:)
                Parts = Spliter.Split(Txt, 3);

                // Length 1 means a bare value, 2 means a switch, and 3 means a switch with an
                // inline value.
                switch (Parts.Length)
                {
                    // Found a value (for the last parameter 
                    // found (space separator))
                    case 1:
                        // A bare value with no pending switch before it is dropped.
                        if (Parameter != null)
                        {
                            if (!ContainsKey(Parameter))
                            {
                                Parts[0] = Remover.Replace(Parts[0], "$1");
                                Add(Parameter, Parts[0]);
                            }
                            Parameter = null;
                        }
                        break;

                    // Found just a parameter
                    case 2:
                        // The last parameter is still waiting. 
                        // With no value, set it to true.
                        if (Parameter != null)
                        {
                            if (!ContainsKey(Parameter))
                                Add(Parameter, "true");
                        }

                        // This switch is held until the next token, which may turn out to be its
                        // value.
                        Parameter = Parts[1];
                        break;

                    // Parameter with enclosed value
                    case 3:
                        // The last parameter is still waiting. 
                        // With no value, set it to true.
                        if (Parameter != null)
                        {
                            if (!ContainsKey(Parameter))
                                Add(Parameter, "true");
                        }

                        Parameter = Parts[1];

                        // Remove possible enclosing characters (",')
                        if (!ContainsKey(Parameter))
                        {
                            Parts[2] = Remover.Replace(Parts[2], "$1");
                            Add(Parameter, Parts[2]);
                        }

                        Parameter = null;
                        break;
                }
            }
            // In case a parameter is still waiting
            if (Parameter != null)
            {
                if (!ContainsKey(Parameter))
                    Add(Parameter, "true");
            }
        }

        /// <summary>
        /// Writes the pairs as "key-value, ". The value of a "password" key, in any case, is
        /// masked.
        /// </summary>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            foreach (var pair in this)
                str.AppendFormat("{0}-{1}, ", pair.Key,
                    pair.Key.Equals("password", StringComparison.OrdinalIgnoreCase) ? "***" : pair.Value);

            return str.ToString();
        }
    }
}
