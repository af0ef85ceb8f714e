/*
 * Runs the program's entry point in process with command-line arguments, capturing what it prints
 * and any log file it creates, then checks the printed coordinates. The cases are a crop from a
 * random image, the same crop reversed, the source and crop swapped, and bad arguments.
 */
using System;
using System.IO;
using System.Linq;
using StbImageWriteSharp;
using Xunit;

namespace com.solvora.emguapi.tests
{
    public class ProgramTests
    {
        #region 輔助方法
        // Runs the program as a user would: returns what it printed and its new log, or null.
        private static string Run(out string log, params string[] args)
        {
            // Log files present before the run are recorded so that only a newly created one is
            // read; SingleOrDefault throws if more than one appears.
            string[] before = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*_log.txt");
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // The argument array is wrapped in an object array so that Invoke passes it as the
            // entry point's single string array parameter.
            typeof(com.solvora.opencv.APIMethods).Assembly.EntryPoint.Invoke(null, new object[] { args });
            Console.SetOut(console);
            string logPath = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*_log.txt").Except(before).SingleOrDefault();
            log = logPath == null ? null : File.ReadAllText(logPath);
            return output.ToString();
        }

        // Writes data as a grey PNG and returns its path.
        private static string Png(byte[] data, int width, int height)
        {
            // GetTempFileName creates an empty file, which File.Create then overwrites.
            string path = Path.GetTempFileName();
            using (FileStream stream = File.Create(path))
            {
                new ImageWriter().WritePng(data, width, height, ColorComponents.Grey, stream);
            }
            return path;
        }
        #endregion

        [Fact]
        public void TargetIsFoundOnlyWhereItFitsAndScores()
        {
            byte[] source = new byte[60 * 40];
            // A fixed seed makes the random source image the same on every run.
            new Random(1).NextBytes(source);
            byte[] piece = new byte[12 * 9];
            for (int y = 0; y < 9; y++)
            {
                // Copies 9 rows of 12 bytes starting at column 23, row 11, so the piece is an
                // exact copy that matches there.
                Array.Copy(source, (y + 11) * 60 + 23, piece, y * 12, 12);
            }
            string sourcePath = Png(source, 60, 40);
            string piecePath = Png(piece, 12, 9);
            Assert.Equal("23,11", Run(out string log, sourcePath, piecePath, "0.9", "-log"));
            Assert.Contains("X:23, Y:11", log);

            // The piece turned half round is not in the source; the source is larger than the piece.
            Assert.Equal("-1,-1", Run(out log, sourcePath, Png(piece.Reverse().ToArray(), 12, 9), "0.9"));
            Assert.Null(log);
            // With the roles swapped, the larger image cannot fit inside the smaller one, so even
            // a threshold of -1 yields -1,-1.
            Assert.Equal("-1,-1", Run(out log, piecePath, sourcePath, "-1"));
            Assert.Null(log);
        }

        [Theory]
        [InlineData("only-one-argument")]
        [InlineData("missing.png", "missing.png", "0.9")]
        public void ErrorGivesMinusOneAndLogsException(params string[] args)
        {
            // Covers too few arguments and image paths that do not exist.
            Assert.Equal("-1,-1", Run(out string log, args));
            Assert.Contains("Exception", log);
        }
    }
}
