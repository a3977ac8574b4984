namespace LORVIVIO.Base.OS
{
    /// <summary>
    /// A command-line option, given as --name or as -x with its short letter.
    /// </summary>
    public sealed class LongOption
    {
        #region Enumerations
        /// <summary>
        /// Whether the option takes an argument.
        /// </summary>
        public enum ArgType
        {
            /// <summary>
            /// The option is followed by its value.
            /// </summary>
            Required
        }
        #endregion // Enumerations

        #region Properties
        /// <summary>
        /// Long name of the option, given as --name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Short letter of the option, given as -x.
        /// </summary>
        public char ShortName { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        /// <summary>
        /// Constructor; every option takes a value, as Required is the only argument type.
        /// </summary>
        public LongOption(string name, ArgType argType, char shortName)
        {
            // Matched as "--" + Name, and used as the key Getopt stores the value under.
            this.Name = name;
            // Matched as the two-character argument "-" + ShortName. The short form is never split
            // at '=', so it takes its value from the next argument.
            this.ShortName = shortName;
        }
        #endregion // Constructor(s)
    } // LongOption
} // LORVIVIO.Base.OS namespace
