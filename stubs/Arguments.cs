// Stand-in for the command-line parser that Main uses, written from its caller in Benchmark.cs.
using System.Collections.Generic;

namespace CommandLine.Utility
{
    public class Arguments
    {
        private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

        // "-name value" gives value, a bare "-name" gives "true"; a value may begin with '/' (a path).
        public Arguments(string[] args)
        {
            string name = null;
            foreach (string arg in args)
            {
                if (arg.StartsWith("-"))
                {
                    name = arg.TrimStart('-');
                    parameters[name] = "true";
                }
                else if (name != null)
                {
                    parameters[name] = arg;
                    name = null;
                }
            }
        }

        // Null when the option is absent.
        public string this[string name] => parameters.TryGetValue(name, out string value) ? value : null;
    }
}
