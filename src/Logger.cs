/*
 * Appends one line per call to ossdisk.log, formatted as "yyyy-MM-dd HH:mm:ss [LEVEL] message";
 * the three public methods differ only in the level tag they pass to Write. The file name is
 * relative, so it resolves against whatever the working directory is at the moment of each call.
 */
using System;
using System.IO;

namespace OSSDisk
{
    /// <summary>
    /// 日志记录器，将日志追加到工作目录下的 ossdisk.log
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Relative path: changing Environment.CurrentDirectory moves the log, which the tests use
        /// to get a fresh log per test.
        /// </summary>
        private static readonly string LogFileName = "ossdisk.log";

        /// <summary>
        /// 记录信息日志
        /// </summary>
        public static void Info(string message) => Write("INFO", message);

        /// <summary>
        /// 记录警告日志
        /// </summary>
        public static void Warning(string message) => Write("WARNING", message);

        /// <summary>
        /// 记录错误日志
        /// </summary>
        public static void Error(string message) => Write("ERROR", message);

        private static void Write(string level, string message)
        {
            // Any I/O failure is swallowed, so logging never throws into the caller and the line
            // is simply lost.
            try
            {
                // AppendAllText creates the file if missing and opens and closes it on every call.
                File.AppendAllText(LogFileName, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {message}{Environment.NewLine}");
            }
            catch (Exception)
            {
                // 写日志失败，不抛出异常
            }
        }
    }
}
