/*
 * Runs one image comparison from the command line: the source path, target path and decimal
 * threshold come from the arguments and go to APIMethods.Find, and the returned point is printed
 * as "X,Y". Any failure prints "-1,-1" instead. A log is saved only after an exception or when a
 * fourth argument is "-log".
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace com.solvora.emguapi
{
    class Program
    {
        static void Main(string[] args)
        {
            #region 儲存啟動參數
            #region 定義紀錄等級
            bool writeLog = false;
            #endregion

            #region 建立紀錄
            StringBuilder logContent = new StringBuilder();
            #endregion
            #endregion

            try
            {
                #region 讀取參數
                string sourcePath = args[0];
                string targetPath = args[1];
                // An argument that is missing or fails to parse throws here, and the run ends with
                // the "-1,-1" output.
                decimal threshold = Convert.ToDecimal(args[2]);
                #endregion

                #region 建立紀錄
                logContent.AppendLine(string.Format("source img path: {0}", sourcePath));
                logContent.AppendLine(string.Format("target img path: {0}", targetPath));
                logContent.AppendLine(string.Format("threshold: {0}", threshold));
                #endregion

                #region 比對
                Point resultLoc = com.solvora.opencv.APIMethods.Find(sourcePath, targetPath, threshold);
                #endregion

                #region 建立紀錄
                logContent.AppendLine(string.Format("X:{0}, Y:{1}", resultLoc.X, resultLoc.Y));
                #endregion

                //輸出比對結果
                Console.Write(string.Format("{0},{1}", resultLoc.X, resultLoc.Y));
            }
            catch (Exception ex)
            {
                #region 紀錄例外
                writeLog = true;
                logContent.AppendLine(ex.ToString()); // store exception.
                #endregion

                // This has the same comma-separated shape and no newline, like the success output,
                // so a caller can parse both the same way.
                Console.Write("-1,-1"); //output [-1,-1].
            }
            finally
            {
                #region 如果有啟用寫入紀錄機制，進行紀錄寫入
                try
                {
                    // The length check keeps this from throwing when only three arguments are
                    // given.
                    if (writeLog == true || (args.Length > 3 && args[3] == "-log"))
                    {
                        // The file goes in the application folder and is named with a 17-digit
                        // millisecond timestamp plus "_log.txt".
                        File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("{0}_log.txt", DateTime.Now.ToString("yyyyMMddHHmmssfff"))), logContent.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // If writing the file fails, the log goes to the console after the result
                    // instead.
                    Console.WriteLine(string.Format("log write error, {0}", ex.ToString()));
                    Console.WriteLine(@"--------------------------------------");
                    Console.WriteLine(logContent.ToString());
                }
                #endregion
            }
        }
    }
}
