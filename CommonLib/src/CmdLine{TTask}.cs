/*
 * Parses a command-line argument array by position and builds argument strings in the same syntax.
 * Each getter takes an index, checks it against the array, and classifies the text there. An
 * option starts with '-', '/' or "--"; a value starts with neither; a number is an optional minus
 * sign followed by digits. The GetNext methods read the argument after the current index and move
 * the caller's index forward, so a parsing loop can consume an option and its value together. Task
 * parsing goes through a virtual GetTask, which a derived class overrides to map text onto the
 * TTask enum.
 */
using System;

namespace CommonLib
{
    public class CmdLine<TTask> where TTask : Enum
    {
        public CmdLine(string[] cmdLineArgs)
        {
            _args = cmdLineArgs;
        }

        #region Public
        /// <summary>
        /// A null array counts as zero arguments. IsValidIndex relies on this, so every index-based
        /// getter treats a null array as empty instead of throwing.
        /// </summary>
        public int Arguments => _args?.Length ?? 0;
        public override string ToString() => $"{base.ToString()} ({Arguments} arguments)";

        /// <summary>
        /// Fragments start with a space so they can be concatenated. A false flag yields an empty
        /// string and is left out. The name is validated first, so an invalid name throws even when
        /// the value is false.
        /// </summary>
        public static string CreateArgument(string name, bool value)
        {
            return IsValidOptionName(name) && value ? $" /{name}" : string.Empty;
        }
        /// <summary>
        /// A null or empty value leaves the option out. Otherwise the value is quoted when needed:
        /// name "out" with value "my file" gives ` /out "my file"`.
        /// </summary>
        public static string CreateArgument(string name, string value)
        {
            return IsValidOptionName(name) && !string.IsNullOrEmpty(value)
                ? $" /{name} {QuoteArgument(value)}"
                : string.Empty;
        }
        /// <summary>
        /// Zero is treated as absent, so a zero value cannot be written this way. For example,
        /// ("n", 5) gives " /n 5".
        /// </summary>
        public static string CreateArgument(string name, long value)
        {
            return IsValidOptionName(name) && value != 0
                ? $" /{name} {value}"
                : string.Empty;
        }
        /// <summary>
        /// Only values containing whitespace or a double quote are wrapped in double quotes. Inside
        /// them a quote becomes \" and the backslashes before it or before the closing quote are
        /// doubled, so a trailing backslash does not escape the closing quote.
        /// </summary>
        public static string QuoteArgument(string value)
        {
            // ReSharper disable once JoinNullCheckWithUsage
            if (value == null)
                return string.Empty;

            foreach (char ch in value)
            {
                if (char.IsWhiteSpace(ch) || ch == '"')
                {
                    // Example: `say "hi"` contains a space. The first replacement turns each quote
                    // with no preceding backslashes into \", giving `say \"hi\"`, and the result
                    // is wrapped as `"say \"hi\""`. For `a b\`, the trailing backslash is doubled,
                    // giving `"a b\\"`.
                    return "\"" + System.Text.RegularExpressions.Regex.Replace(
                        System.Text.RegularExpressions.Regex.Replace(value, @"(\\*)""", @"$1$1\"""), @"(\\+)\z", "$1$1") + "\"";
                }
            }

            // Without whitespace or quotes the text is returned unchanged, so a path such as
            // C:\dir\ keeps its single backslashes.
            return value;
        }

        /// <summary>
        /// The index-based checks return false for an out-of-range index instead of throwing, so
        /// callers can probe index + 1 freely; the GetNext methods depend on this.
        /// </summary>
        public bool IsOption(int index)
        {
            return IsValidIndex(index) && IsOption(_args[index]);
        }
        public bool IsValue(int index)
        {
            return IsValidIndex(index) && IsValue(_args[index]);
        }
        public bool IsNumber(int index)
        {
            return IsValidIndex(index) && IsNumber(_args[index]);
        }

        public string GetArgument(int index)
        {
            return IsValidIndex(index)
                ? _args[index]
                : string.Empty;
        }
        /// <summary>
        /// An out-of-range index gives an empty string. An argument in range that is not an option
        /// throws NoOptionException from the static overload.
        /// </summary>
        public string GetOption(int index)
        {
            return IsValidIndex(index)
                ? GetOption(_args[index])
                : string.Empty;
        }
        public string GetValue(int index)
        {
            return IsValidIndex(index)
                ? GetValue(_args[index])
                : string.Empty;
        }
        /// <summary>
        /// An out-of-range index returns default(T), such as 0, which cannot be told apart from a
        /// literal "0" argument.
        /// </summary>
        public T GetNumber<T>(int index)
        {
            return IsValidIndex(index)
                ? GetNumber<T>(_args[index])
                : default(T);
        }
        /// <summary>
        /// An out-of-range index returns the enum's default. Otherwise the virtual GetTask is used,
        /// which in this class always throws.
        /// </summary>
        public TTask GetTask(int index)
        {
            return IsValidIndex(index)
                ? GetTask(_args[index])
                : default(TTask);
        }

        /// <summary>
        /// If the next argument is a value, index is advanced onto it, so the caller's loop resumes
        /// after it. Otherwise index is unchanged, and the method either throws
        /// MissingArgumentException or returns an empty string when optional. A following option
        /// such as "/x" counts as missing.
        /// </summary>
        public string GetNextValue(ref int index, bool optional = false)
        {
            if (IsValue(index + 1))
            {
                return _args[++index];
            }

            if (!optional)
            {
                throw new MissingArgumentException();
            }

            return string.Empty;
        }
        public T GetNextNumber<T>(ref int index, bool optional = false)
        {
            // IsNumber is also checked because a negative number such as "-5" starts with '-' and
            // so fails IsValue. The index is incremented before conversion, so when a value like
            // "abc" throws NoNumberException the index already points at it.
            if (IsValue(index + 1) || IsNumber(index + 1))
            {
                return GetNumber<T>(_args[++index]);
            }

            if (!optional)
            {
                throw new MissingArgumentException();
            }

            return default(T);
        }
        public TTask GetNextTask(ref int index, bool optional = false)
        {
            // Only a value can be a task; an option after the current index counts as missing.
            if (IsValue(index + 1))
            {
                return GetTask(_args[++index]);
            }

            if (!optional)
            {
                throw new MissingArgumentException();
            }

            return default(TTask);
        }

        /// <summary>
        /// The exception types below carry the offending text in Argument. The (message, inner)
        /// constructors leave it null.
        /// </summary>
        public class NoOptionException : Exception
        {
            public NoOptionException()
                : base("The command line argument is not an option.") { }
            public NoOptionException(string argument)
                : this() { Argument = argument; }
            public NoOptionException(string message, string argument)
                : base(message) { Argument = argument; }
            public NoOptionException(string message, Exception inner)
                : base(message, inner) { }

            public string Argument { get; }
        }
        /// <summary>
        /// This exception has no Argument because it reports that no usable argument followed.
        /// </summary>
        public class MissingArgumentException : Exception
        {
            public MissingArgumentException()
                : base("A required command line argument is missing.") { }
            public MissingArgumentException(string message)
                : base(message) { }
            public MissingArgumentException(string message, Exception inner)
                : base(message, inner) { }
        }
        public class NoValueException : Exception
        {
            public NoValueException()
                : base("The command line argument is not a value.") { }
            public NoValueException(string argument)
                : this() { Argument = argument; }
            public NoValueException(string message, string argument)
                : base(message) { Argument = argument; }
            public NoValueException(string message, Exception inner)
                : base(message, inner) { }

            public string Argument { get; }
        }
        public class NoTaskException : Exception
        {
            public NoTaskException()
                : base("The command line argument is not a valid task.") { }
            public NoTaskException(string argument)
                : this() { Argument = argument; }
            public NoTaskException(string message, string argument)
                : base(message) { Argument = argument; }
            public NoTaskException(string message, Exception inner)
                : base(message, inner) { }

            public string Argument { get; }
        }
        public class NoNumberException : Exception
        {
            public NoNumberException()
                : base("The command line argument is not a number.") { }
            public NoNumberException(string argument)
                : this() { Argument = argument; }
            public NoNumberException(string message, string argument)
                : base(message) { Argument = argument; }
            public NoNumberException(string message, Exception inner)
                : base(message, inner) { }

            public string Argument { get; }
        }
        #endregion

        #region Private
        private readonly string[] _args;

        private bool IsValidIndex(int index)
        {
            return index >= 0 && index < Arguments;
        }

        /// <summary>
        /// A null or blank name returns false, so CreateArgument silently omits the argument. A
        /// name containing whitespace, a quote, '-' or '/' throws instead.
        /// </summary>
        protected static bool IsValidOptionName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return false;
            if (name.IndexOfAny(new[] { ' ', '\t', '\n', '\r', '\"', '-', '/' }) >= 0)
                throw new ArgumentException("Invalid option name", nameof(name));
            return true;
        }

        /// <summary>
        /// "--name" gives "name", and "-n" or "/n" gives "n". "---x" gives "-x", since only the
        /// first two dashes are removed. A bare "--", any text shorter than two characters, or any
        /// other first character throws.
        /// </summary>
        protected static string GetOption(string arg)
        {
            if (arg == null || arg.Length < 2
                || arg == "--")
            {
                throw new NoOptionException(arg);
            }

            if (arg.Substring(0, 2) == "--")
            {
                return arg.Substring(2);
            }

            if ("-/".Contains(arg.Substring(0, 1)))
            {
                return arg.Substring(1);
            }

            throw new NoOptionException(arg);
        }
        protected static string GetValue(string arg)
        {
            if (IsValue(arg))
            {
                return arg;
            }

            throw new NoValueException(arg);
        }
        /// <summary>
        /// Convert.ChangeType does the parsing, so any failure, including overflow such as "300"
        /// converted to byte, becomes NoNumberException. The original exception is not kept as the
        /// inner exception.
        /// </summary>
        protected static T GetNumber<T>(string arg)
        {
            try
            {
                return ((T)Convert.ChangeType(arg, typeof(T)));
            }
            catch (Exception)
            {
                throw new NoNumberException(arg);
            }
        }
        /// <summary>
        /// The base version throws for every input, so on this class GetTask and GetNextTask
        /// succeed only through their default-value paths.
        /// </summary>
        protected virtual TTask GetTask(string arg)
        {
            throw new NoTaskException(arg);
        }

        /// <summary>
        /// By this test "-5" is an option, and IsNumber also accepts it. A single "-" and a bare
        /// "--" are not options.
        /// </summary>
        protected static bool IsOption(string arg)
        {
            return arg?.Length >= 2 && "-/".Contains(arg.Substring(0, 1)) && arg != "--";
        }
        protected static bool IsValue(string arg)
        {
            // The only real requirement is a non-null string whose first character is neither '-'
            // nor '/'. A zero-length argument therefore counts as a value.
            if (arg != null && (arg.Length < 2 || arg.Substring(0, 2) != "--")
                && (arg.Length < 1 || !"-/".Contains(arg.Substring(0, 1))))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Accepts optional surrounding whitespace, one optional leading '-', and one or more
        /// digits. " -42 " passes; "+3", "4 2", "1.5" and "-" fail. Each loop checks the bound
        /// before reading the next character, so the scan stays in range.
        /// </summary>
        protected static bool IsNumber(string arg)
        {
            if (arg == null || arg.Length < 1)
            {
                return false;
            }

            int i = 0;
            while (char.IsWhiteSpace(arg[i]))
            {
                if (++i >= arg.Length)
                {
                    return false;
                }
            }

            // Only a minus sign is allowed. A lone "-" runs out of characters here and is
            // rejected.
            if (arg[i] == '-' && ++i >= arg.Length)
            {
                return false;
            }

            // A sign followed directly by whitespace, as in "- ", has no digits and is rejected.
            if (!char.IsDigit(arg[i]))
            {
                return false;
            }

            // Digits reaching the end of the string, as in "42", mean success.
            while (char.IsDigit(arg[i]))
            {
                if (++i >= arg.Length)
                {
                    return true;
                }
            }

            // Only whitespace may follow the digits. Anything else, such as the '2' in "4 2",
            // falls through to false.
            while (char.IsWhiteSpace(arg[i]))
            {
                if (++i >= arg.Length)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
