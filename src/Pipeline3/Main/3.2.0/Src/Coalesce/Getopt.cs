using System.Collections.Generic;

namespace LORVIVIO.Base.OS
{
    /// <summary>
    /// Command-line parser: reads each option's value, given as --name VALUE,
    /// --name=VALUE or -x VALUE, keyed by the option's long name.
    /// </summary>
    public sealed class Getopt
    {
        #region Member Data
        /// <summary>
        /// Keyed by long name, so the short and long forms of one option share a single entry.
        /// </summary>
        private Dictionary<string, string> m_values = new Dictionary<string, string>();
        #endregion // Member Data

        #region Constructor(s)
        /// <summary>
        /// Constructor; parses the arguments against the options.
        /// </summary>
        public Getopt(string[] args, LongOption[] options)
        {
            // i can also advance inside the loop when an option takes the following argument as
            // its value.
            for (int i = 0; i < args.Length; ++i)
            {
                string arg = args[i];
                string value = null;
                int equals = arg.IndexOf('=');
                // Only the long form splits at the first '=': "--a=b=c" gives "--a" and "b=c".
                // "--name=" gives an empty value, not null, so the next argument is not taken.
                if (arg.StartsWith("--") && equals > 0)
                {
                    value = arg.Substring(equals + 1);
                    arg = arg.Substring(0, equals);
                }

                foreach (LongOption option in options)
                {
                    if (arg == "--" + option.Name || arg == "-" + option.ShortName)
                    {
                        // The next argument is taken even if it starts with '-'. When the option
                        // is last, null is stored and reads the same as not given.
                        if (value == null && i + 1 < args.Length)
                            value = args[++i];
                        // A repeated option overwrites its earlier value.
                        m_values[option.Name] = value;
                    }
                }
            }
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// The value given for the option of that long name; null when it was not given.
        /// </summary>
        public object this[string name]
        {
            get
            {
                string value;
                // value stays null when the name is absent.
                m_values.TryGetValue(name, out value);
                return value;
            }
        }
        #endregion // Properties
    } // Getopt
} // LORVIVIO.Base.OS namespace
