using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace CommandLine.Utility
{
    public class Arguments
    {
        // Variables
        private StringDictionary Parameters;

        public Arguments(string[] Args)
        {
            Console.WriteLine("Length: " + Args.Length);
            Parameters = new StringDictionary();
            // Splits at a leading -, -- or / and at any = or :. With a limit of three parts,
            // "-output=C:\r.pdf" gives "", "output" and "C:\r.pdf", so the drive colon stays in
            // the value; "C:\r.pdf" alone is kept whole below.
            Regex Spliter = new Regex(@"^-{1,2}|^/|=|:",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // Strips at most one leading and one trailing quote.
            Regex Remover = new Regex(@"^['""]?(.*?)['""]?$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

            string Param = null;
            foreach (string Txt in Args)
            {
                Console.WriteLine("Argument: " + Txt);
                // Look for new parameters (-,/ or --) and a
                // possible enclosed value (=,:)
                string[] Parts = Spliter.Split(Txt, 3);
                // Text that does not start with -, -- or / is a value, even with a drive colon in it.
                if (Parts[0].Length > 0) Parts = new string[] { Txt };
                Console.WriteLine("Length: " + Parts.Length);
                // One part is a value for the pending parameter, two are a parameter alone, three
                // are a parameter with its value.
                switch (Parts.Length)
                {
                    // Found a value (for the last parameter 
                    // found (space separator))
                    case 1:
                        // A value with no pending parameter is dropped.
                        if (Param != null)
                        {
                            // The first occurrence of a parameter wins; later duplicates are
                            // ignored.
                            if (!Parameters.ContainsKey(Param))
                            {
                                Parts[0] =
                                    Remover.Replace(Parts[0], "$1");

                                Parameters.Add(Param, Parts[0]);
                            }
                            Param = null;
                        }
                        break;
                    // Found just a parameter
                    case 2:
                        // The last parameter is still waiting. 
                        // With no value, set it to true.
                        if (Param != null)
                        {
                            // A parameter followed directly by another parameter is stored as
                            // "true".
                            if (!Parameters.ContainsKey(Param))
                                Parameters.Add(Param, "true");
                        }
                        Param = Parts[1];
                        break;
                    // Parameter with enclosed value
                    case 3:
                        // The last parameter is still waiting. 
                        // With no value, set it to true.
                        if (Param != null)
                        {
                            if (!Parameters.ContainsKey(Param))
                                Parameters.Add(Param, "true");
                        }

                        Param = Parts[1];
                        // Remove possible enclosing characters (",')
                        if (!Parameters.ContainsKey(Param))
                        {
                            Parts[2] = Remover.Replace(Parts[2], "$1");
                            Parameters.Add(Param, Parts[2]);
                        }

                        Param = null;
                        break;
                }
            }
            // In case a parameter is still waiting
            if (Param != null)
            {
                if (!Parameters.ContainsKey(Param))
                    Parameters.Add(Param, "true");
            }
        }

        /// <summary>
        /// Returns null for a parameter that was never given. StringDictionary keys are
        /// case-insensitive.
        /// </summary>
        public string this[string Param]
        {
            get
            {
                return (Parameters[Param]);
            }
        }
    }
}
