/*
 * Runs Coalesce's entry point against a pool, templates and skeletons built in a temporary folder,
 * then checks the exit code, the captured console text and the files copied to the out folder.
 * RunPool swaps in a string writer for the console and a German culture for the run, and it
 * restores both afterwards. Each test builds only the files its case needs before calling RunPool.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Xunit;

namespace LORVIVIO.Pipeline.Animation.Coalesce.Tests
{
    /// <summary>
    /// Runs Coalesce's entry point, as the program runs it, on a pool made in a temporary folder
    /// whose name has a space, under a culture that writes decimal commas.
    /// </summary>
    public sealed class ProgramTests : IDisposable
    {
        /// <summary>
        /// The GUID gives every test instance its own folder, since xUnit creates a new instance
        /// for each test, and the space in the name checks that paths with spaces reach the program
        /// intact.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "Coalesce " + Guid.NewGuid().ToString());

        public ProgramTests()
        {
            Directory.CreateDirectory(m_root);
        }

        public void Dispose()
        {
            // The delete is recursive, so it also removes the pool, templates and out folders that
            // the tests create.
            Directory.Delete(m_root, true);
        }

        private string MakeFile(string relativePath, string content)
        {
            string path = Path.Combine(m_root, relativePath);
            // Parent folders such as pool/walk@male@0 are created first, so any relative path can
            // be written without setting up its folders beforehand.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        private string ReadOutput(string name)
        {
            return File.ReadAllText(Path.Combine(m_root, "out", name));
        }

        private int RunPool(out string output)
        {
            string[] args = new string[] {
                "-c", Path.Combine(AppContext.BaseDirectory, "compress"),
                "-t", Path.Combine(m_root, "templates"),
                "-s", Path.Combine(m_root, "skeletons"),
                "-i", Path.Combine(m_root, "pool"),
                "-o", Path.Combine(m_root, "out")
            };
            StringWriter writer = new StringWriter();
            TextWriter console = Console.Out;
            CultureInfo culture = CultureInfo.CurrentCulture;
            Console.SetOut(writer);
            // The de-DE culture writes decimal commas, so the check for 0.0005 in the output only
            // passes if the program formats that number independently of the culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Main is static, so it is invoked on null, and args is wrapped in an object array
                // so that it arrives as the single string[] parameter; the returned value is the
                // exit code.
                return (int)Assembly.Load("Coalesce").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // These restores run even if the entry point throws, which keeps the console and
                // the culture from leaking into other tests.
                Console.SetOut(console);
                CultureInfo.CurrentCulture = culture;
                output = writer.ToString();
            }
        }

        [Fact]
        public void CompressesEveryAnimAndCopiesClips()
        {
            MakeFile("templates/walk.txt", " 11 \n12\n 13\n");
            MakeFile("templates/run.txt", "21 \n 22\n");
            string skeleton = MakeFile("skeletons/male.skel", "skeleton");
            MakeFile("pool/walk@male@0/walk_a.anim", "walk a");
            MakeFile("pool/walk@male@0/walk_b.anim", "walk b");
            MakeFile("pool/walk@male@0/walk.clip", "walk clip");
            MakeFile("pool/run@male@1/run.anim", "run");

            string output;
            Assert.Equal(0, RunPool(out output));
            Assert.Contains("-compressionrotation=0.0005 ", output);
            // Template lines are trimmed and joined: " 11 \n12\n 13\n" becomes 11, 12 and 13,
            // which gives 111213.
            Assert.Contains("-compressionrules=111213 ", output);
            Assert.Contains("-compressionrules=2122 ", output);
            Assert.Contains("-skel=" + skeleton + " ", output);
            Assert.Equal("walk a", ReadOutput("walk_a.anim"));
            Assert.Equal("walk b", ReadOutput("walk_b.anim"));
            Assert.Equal("walk clip", ReadOutput("walk.clip"));
            Assert.Equal("run", ReadOutput("run.anim"));

            // Changing the clip and running again checks that an existing copy in out is
            // overwritten.
            MakeFile("pool/walk@male@0/walk.clip", "walk clip 2");
            Assert.Equal(0, RunPool(out output));
            Assert.Equal("walk clip 2", ReadOutput("walk.clip"));
        }

        [Fact]
        public void FailingToolStopsBeforeClipsAreCopied()
        {
            // No skeleton file is created for male, so the run fails with exit code 1 and
            // walk.clip must not appear in out.
            MakeFile("templates/walk.txt", "11\n");
            MakeFile("pool/walk@male@0/walk.anim", "walk");
            MakeFile("pool/walk@male@0/walk.clip", "walk clip");

            string output;
            Assert.Equal(1, RunPool(out output));
            Assert.Contains("male.skel not found.", output);
            Assert.False(File.Exists(Path.Combine(m_root, "out", "walk.clip")));
        }

        [Fact]
        public void MissingPoolIsAnError()
        {
            string output;
            Assert.Equal(1, RunPool(out output));
            Assert.Contains("Error: Coalesce pool missing from cache.", output);
        }

        [Fact]
        public void EmptyPoolAndFolderWithNoAnimHaveNothingToCompress()
        {
            string output;
            // An empty pool folder fails; a folder that holds only a .clip and no .anim fails with
            // the same message.
            Directory.CreateDirectory(Path.Combine(m_root, "pool"));
            Assert.Equal(1, RunPool(out output));
            Assert.Contains("Error: Nothing to compress.", output);

            MakeFile("templates/walk.txt", "11\n");
            MakeFile("pool/walk@male@0/walk.clip", "walk clip");
            Assert.Equal(1, RunPool(out output));
            Assert.Contains("Error: Nothing to compress.", output);
        }
    } // ProgramTests
} // LORVIVIO.Pipeline.Animation.Coalesce.Tests namespace
