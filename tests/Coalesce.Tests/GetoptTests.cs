/*
 * Checks that Getopt stores the value of each option form under the option's long name, and
 * reports null for an option that was never given.
 */
using Xunit;

namespace LORVIVIO.Base.OS.Tests
{
    /// <summary>
    /// Getopt reads each option form into the option's long name.
    /// </summary>
    public sealed class GetoptTests
    {
        [Fact]
        public void ReadsEachFormAndNullWhenNotGiven()
        {
            // Each of the three forms is here: the value after a space (--inputdir pool), after an
            // equals sign (--outputdir=out), and after the short letter (-c tool).
            Getopt getopt = new Getopt(new string[] { "--inputdir", "pool", "--outputdir=out", "-c", "tool" }, new LongOption[] {
                new LongOption("compress", LongOption.ArgType.Required, 'c'),
                new LongOption("templatepath", LongOption.ArgType.Required, 't'),
                new LongOption("inputdir", LongOption.ArgType.Required, 'i'),
                new LongOption("outputdir", LongOption.ArgType.Required, 'o')
            });

            Assert.Equal("pool", getopt["inputdir"] as string);
            Assert.Equal("out", getopt["outputdir"] as string);
            Assert.Equal("tool", getopt["compress"] as string);
            Assert.Null(getopt["templatepath"]);
        }
    } // GetoptTests
} // LORVIVIO.Base.OS.Tests namespace
