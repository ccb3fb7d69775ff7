using CommonLib;
using Xunit;

namespace Tests.Libraries
{
    public class CmdLineTests
    {
        private enum Job { None, Build }

        private class JobCmdLine : CmdLine<Job>
        {
            public JobCmdLine(params string[] args) : base(args) { }

            protected override Job GetTask(string arg) => arg == "build" ? Job.Build : base.GetTask(arg);
        }

        [Fact]
        public void ParsesOptionsValuesAndNumbers()
        {
            var cmd = new CmdLine(new[] { "/Save", "C:\\My Files\\a.txt", "-n", "-42", "--quiet", "x" });
            int i = 0;
            Assert.Equal("Save", cmd.GetOption(i));
            Assert.Equal("C:\\My Files\\a.txt", cmd.GetNextValue(ref i));
            Assert.Equal("n", cmd.GetOption(++i));
            // After an option, "-42" is read as a negative number, not as another option.
            Assert.Equal(-42, cmd.GetNextNumber<int>(ref i));
            Assert.Equal("quiet", cmd.GetOption(++i));
            Assert.Equal("x", cmd.GetNextValue(ref i, optional: true));
            Assert.Equal(string.Empty, cmd.GetNextValue(ref i, optional: true));
            // Asking for a missing optional value past the end does not advance i.
            Assert.Equal(5, i);
            // An index out of range gives an empty string instead of throwing.
            Assert.Equal(string.Empty, cmd.GetArgument(99));
        }

        [Fact]
        public void CreatedArgumentsQuoteSeveralWordsAndOmitEmptyValues()
        {
            // The leading space lets arguments be concatenated directly. A value containing a
            // space is quoted.
            Assert.Equal(" /Save \"C:\\My Files\\a.txt\"", CmdLine.CreateArgument("Save", "C:\\My Files\\a.txt"));
            Assert.Equal(" /Save C:\\a.txt", CmdLine<Job>.CreateArgument("Save", "C:\\a.txt"));
            Assert.Equal(" /n -3", CmdLine.CreateArgument("n", -3L));
            // Zero, false and empty values give nothing, so defaults drop out of the command line.
            Assert.Equal(string.Empty, CmdLine.CreateArgument("n", 0L) + CmdLine.CreateArgument("silent", false) + CmdLine.CreateArgument("Load", ""));
            Assert.Throws<System.ArgumentException>(() => CmdLine.CreateArgument("a b", true));
        }

        [Fact]
        public void QuotedValuesKeepTheirQuotesAndTrailingBackslashes()
        {
            // The trailing backslash is doubled so it cannot escape the closing quote when the
            // line is parsed.
            Assert.Equal(" /Save \"C:\\My Files\\\\\"", CmdLine.CreateArgument("Save", "C:\\My Files\\"));
            // An inner quote becomes \" and the trailing backslash is doubled.
            Assert.Equal("\"my \\\"pw\\\\\"", CmdLine<Job>.QuoteArgument("my \"pw\\"));
        }

        [Fact]
        public void EachMalformedArgumentRaisesItsException()
        {
            var cmd = new CmdLine(new[] { "value", "/option", "abc", "--" });
            int i = 0;
            Assert.Equal("value", Assert.Throws<CmdLine.NoOptionException>(() => cmd.GetOption(0)).Argument);
            Assert.Equal("/option", Assert.Throws<CmdLine.NoValueException>(() => cmd.GetValue(1)).Argument);
            // From index 0 the next argument is "/option", an option rather than a value, so it
            // counts as missing.
            Assert.Throws<CmdLine.MissingArgumentException>(() => cmd.GetNextValue(ref i));
            i = 1;
            Assert.Equal("abc", Assert.Throws<CmdLine.NoNumberException>(() => cmd.GetNextNumber<int>(ref i)).Argument);
            // i has moved onto "abc" even though reading it threw.
            Assert.Equal(2, i);
            // A bare "--" is not taken as an option.
            Assert.Throws<CmdLine.NoOptionException>(() => cmd.GetOption(3));
        }

        [Fact]
        public void GenericCmdLineParsesTasksAndRejectsUnknownOnes()
        {
            var cmd = new JobCmdLine("/Task", "build", "/Task", "deploy", "/Task");
            int i = 0;
            Assert.Equal(Job.Build, cmd.GetNextTask(ref i));
            i = 2;
            // Words the override does not map fall through to the base GetTask, which rejects
            // "deploy".
            Assert.Equal("deploy", Assert.Throws<CmdLine<Job>.NoTaskException>(() => cmd.GetNextTask(ref i)).Argument);
            i = 4;
            Assert.Throws<CmdLine<Job>.MissingArgumentException>(() => cmd.GetNextTask(ref i));
            // A trailing /Task with nothing after it is missing, unless optional, which gives
            // Job.None.
            Assert.Equal(Job.None, cmd.GetNextTask(ref i, optional: true));
            Assert.Equal("abc", Assert.Throws<CmdLine<Job>.NoNumberException>(() => new JobCmdLine("abc").GetNumber<int>(0)).Argument);
        }
    }
}
