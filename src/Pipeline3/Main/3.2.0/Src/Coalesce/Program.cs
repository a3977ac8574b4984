/*
 * Compresses animations by walking each subdirectory of an input pool and running an external
 * compression tool on every .anim file in it, then copying that subdirectory's .clip files to the
 * output directory. Each subdirectory name supplies the template and skeleton file names, and the
 * template's lines become the tool's compression rules. The tool's output is echoed to the
 * console. The first failing tool run ends the program with that tool's exit code, and later work
 * is skipped.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using LORVIVIO.Base.OS;

namespace LORVIVIO.Pipeline.Animation.Coalesce
{
    /// <summary>
    /// A C# (command-line) application which compresses animations
    /// with an external compression tool and copies clips to the output.
    /// </summary>
    sealed class Program
    {
        #region Constants
        private static readonly int EXIT_SUCCESS = 0;
        private static readonly int EXIT_ERROR = 1;
        private static readonly string OPTION_COMPRESS_EXE = "compress";
        private static readonly string OPTION_TEMPLATE_PATH = "templatepath";
        private static readonly string OPTION_SKELETON_PATH = "skeletonpath";
        private static readonly string OPTION_INPUTDIR = "inputdir";
        private static readonly string OPTION_OUTPUTDIR = "outputdir";

        /// <summary>
        /// Passed as -maxblocksize, 64 * 1024 = 65536.
        /// </summary>
        private static readonly int COMPRESS_SETTING_MAXBLOCK = 64 * 1024;
        private static readonly float COMPRESS_SETTING_TRANSLATION = 0.0005f;
        private static readonly float COMPRESS_SETTING_ROTATION = 0.0005f;
        private static readonly float COMPRESS_SETTING_SCALE = 0.0005f;
        private static readonly float COMPRESS_SETTING_DEFAULT = 0.005f;
        private static readonly int COMPRESS_SETTING_COMPRESS_COST = 60;
        private static readonly int COMPRESS_SETTING_DECOMPRESS_COST = 60;
        #endregion // Constants

        #region Entry-Point Method
        /// <summary>
        /// Main's return value becomes the process exit code: EXIT_SUCCESS, EXIT_ERROR, or whatever
        /// the tool returned.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            int exitCode = EXIT_SUCCESS;

            Getopt getopt = new Getopt(args, new LongOption[] {
                new LongOption(OPTION_COMPRESS_EXE, LongOption.ArgType.Required, 'c'),
                new LongOption(OPTION_TEMPLATE_PATH, LongOption.ArgType.Required, 't'),
                new LongOption(OPTION_SKELETON_PATH, LongOption.ArgType.Required, 's'),
                new LongOption(OPTION_INPUTDIR, LongOption.ArgType.Required, 'i'),
                new LongOption(OPTION_OUTPUTDIR, LongOption.ArgType.Required, 'o')
            });

            // The as cast yields null when a value is not a string, and Directory.Exists(null)
            // returns false, so a missing inputdir is reported by the check below.
            string compressionExePath = getopt[OPTION_COMPRESS_EXE] as string;
            string inputDir = getopt[OPTION_INPUTDIR] as string;
            string outputDir = getopt[OPTION_OUTPUTDIR] as string;
            string templatePath = getopt[OPTION_TEMPLATE_PATH] as string;
            string skeletonPath = getopt[OPTION_SKELETON_PATH] as string;

            if (!Directory.Exists(inputDir))
            {
                Console.WriteLine("Error: Coalesce pool missing from cache.");
                exitCode = EXIT_ERROR;
                return exitCode;
            }

            // Only subdirectories are processed; files lying directly in inputDir are ignored.
            string[] contentDirs = Directory.GetDirectories(inputDir);
            if (contentDirs.Length == 0)
            {
                Console.WriteLine("Error: Nothing to compress.");
                exitCode = EXIT_ERROR;
                return exitCode;
            }

            foreach (string contentDir in contentDirs)
            {
                string dirName = Path.GetFileName(contentDir);
                // A name needs at least three '@' tokens: "walk@human@3" gives walk.txt,
                // human.skel and 3. Fewer tokens throw, and a non-numeric third token makes
                // Convert.ToInt32 throw.
                string[] dirTokens = dirName.Split(new char[] { '@' });
                string templateTxtPath = Path.Combine(templatePath, dirTokens[0] + ".txt");
                string skeletonFile = Path.Combine(skeletonPath, dirTokens[1] + ".skel");
                int templateDistValue = Convert.ToInt32(dirTokens[2]);
                string boneIds = "";
                using (FileStream stream = new FileStream(templateTxtPath, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        while (!reader.EndOfStream)
                        {
                            // Trimmed lines are joined with no separator, so lines " a,b " and "c"
                            // give "a,bc".
                            boneIds += reader.ReadLine().Trim();
                        }
                    }
                }

                if (!Directory.Exists(outputDir))
                    Directory.CreateDirectory(outputDir);

                string[] animCompositeAnims = Directory.GetFiles(contentDir, "*.anim");
                // An empty subdirectory aborts the whole run, even after earlier subdirectories
                // were compressed.
                if (animCompositeAnims.Length == 0)
                {
                    Console.WriteLine("Error: Nothing to compress.");
                    exitCode = EXIT_ERROR;
                    return exitCode;
                }

                // loop through animations and compress
                foreach (string animCompositeAnim in animCompositeAnims)
                {
                    string outputFile = Path.GetFileName(animCompositeAnim);
                    outputFile = Path.Combine(outputDir, outputFile);
                    // InvariantCulture keeps the floats as 0.0005 and 0.005 with a dot in any
                    // locale. The paths are quoted so that spaces survive, but boneIds is inserted
                    // unquoted.
                    string arguments = String.Format(CultureInfo.InvariantCulture, "-anim=\"{0}\" -skel=\"{1}\" -out=\"{2}\" -maxblocksize={3} -compressionrotation={4} -compressiontranslation={5} -compressionscale={6} -compressiondefault={7} -compressioncost={8} -decompressioncost={9} -compressionrules={10} -nopopups",
                        animCompositeAnim,
                        skeletonFile,
                        outputFile,
                        COMPRESS_SETTING_MAXBLOCK,
                        COMPRESS_SETTING_ROTATION,
                        COMPRESS_SETTING_TRANSLATION,
                        COMPRESS_SETTING_SCALE,
                        COMPRESS_SETTING_DEFAULT,
                        COMPRESS_SETTING_COMPRESS_COST,
                        COMPRESS_SETTING_DECOMPRESS_COST,
                        boneIds
                        );

                    
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.Arguments = arguments;
                    startInfo.FileName = compressionExePath;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.CreateNoWindow = true;
                    // Redirecting standard output requires UseShellExecute to be false.
                    startInfo.RedirectStandardOutput = true;
                    startInfo.UseShellExecute = false;

                    Process process = Process.Start(startInfo);
                    // Standard output is read to the end before WaitForExit, so a full pipe buffer
                    // cannot leave both processes waiting on each other.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    Console.WriteLine(output);
                    // A nonzero tool code is returned at once, which skips the remaining .anim
                    // files, this directory's clips and all later directories.
                    exitCode = process.ExitCode;
                    if (exitCode != EXIT_SUCCESS)
                        return exitCode;
                }

                // Copy any clips over also
                string[] clipFiles = Directory.GetFiles(contentDir, "*.clip");
                // Clips are copied only after every .anim file in the directory compresses
                // successfully.
                foreach (string clipFile in clipFiles)
                {
                    string outputFile = Path.GetFileName(clipFile);
                    outputFile = Path.Combine(outputDir, outputFile);
                    // With overwrite set to true, a clip with the same name in a later
                    // subdirectory replaces the earlier copy.
                    File.Copy(clipFile, outputFile, true);
                }
            }

            // Reaching this line means every tool run returned EXIT_SUCCESS, so the result is 0.
            return exitCode;
        }
        #endregion // Entry-Point Method
    } // Program
} // LORVIVIO.Pipeline.Animation.Coalesce namespace
