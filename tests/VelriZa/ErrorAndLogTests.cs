/*
 * Tests pin down how exception chains are rendered by clsErrorHandling and how the clsLogging
 * singleton writes a log file in the background. BuildExceptionDetails is checked as
 * CRLF-separated text with a header, one block for the outer exception and one for its inner
 * exception. WriteErrorXML is checked against fresh temp files: a first call creates an ErrorLog
 * document, a second appends to it, and a file with a different root is left alone. The logging
 * tests poll the log file until the background writer has flushed, and check that disabling
 * logging leaves the file name and directory empty.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

using VelriZa.ErrorHandling;
using VelriZa.Logging;
using VelriZa.State;
using Xunit;

namespace VelriZa.Tests
{
    /// <summary>
    /// Exception details as text and as the XML error log, and the background file logger.
    /// </summary>
    public class ErrorAndLogTests
    {
        /// <summary>
        /// Builds a two-level chain that is never thrown, so both exceptions have a null TargetSite
        /// and StackTrace.
        /// </summary>
        private static Exception MakeChain()
        {
            return new Exception("outer", new InvalidOperationException("inner"));
        }

        [Fact]
        public void BuildExceptionDetails_HeaderThenEachException()
        {
            string strDetails = clsErrorHandling.BuildExceptionDetails(MakeChain());

            Assert.StartsWith("Exception\r\nEvent Time: ", strDetails);
            // Because MakeChain's exceptions were never thrown, both Target Site and Stack Trace
            // print as "None".
            Assert.Contains("Details\r\n\r\n\tError Code: System.Exception\r\n\tMessage: outer\r\n\tTarget Site: None\r\n\tStack Trace: None\r\n", strDetails);
            // The inner exception's block comes last, tab-indented under an "Inner Exception"
            // line.
            Assert.EndsWith("\r\n\tInner Exception\r\n\tError Code: System.InvalidOperationException\r\n\tMessage: inner\r\n\tTarget Site: None\r\n\tStack Trace: None\r\n", strDetails);
        }

        [Fact]
        public void WriteErrorXML_NewFileThenAppend()
        {
            // A GUID in "N" format gives each run its own file, so parallel or repeated runs never
            // share an error log.
            string strPath = Path.Combine(Path.GetTempPath(), "velriza-errors-" + Guid.NewGuid().ToString("N") + ".xml");

            try
            {
                clsErrorHandling.WriteErrorXML(strPath, MakeChain());
                // Every byte of the first write must be below 0x80, so the new file holds ASCII
                // bytes only, with no byte-order mark.
                Assert.All(File.ReadAllBytes(strPath), bytValue => Assert.True(bytValue < 0x80));
                // The second call finds the existing ErrorLog root and adds a sibling Exception
                // element rather than replacing the file.
                clsErrorHandling.WriteErrorXML(strPath, new ArgumentException("second"));

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(strPath);
                XmlNodeList ndlEntries = xmlDoc.SelectNodes("/ErrorLog/Exception");
                Assert.Equal(2, ndlEntries.Count);
                Assert.Equal("outer", ndlEntries[0].SelectSingleNode("Message").InnerText);
                // The inner exception is nested as a full Exception element under InnerException.
                Assert.Equal("System.InvalidOperationException", ndlEntries[0].SelectSingleNode("InnerException/Exception/ErrorCode").InnerText);
                Assert.Equal("second", ndlEntries[1].SelectSingleNode("Message").InnerText);
                // An exception without an inner one gets no InnerException element at all.
                Assert.Null(ndlEntries[1].SelectSingleNode("InnerException"));
            }
            finally
            {
                File.Delete(strPath);
            }
        }

        [Fact]
        public void WriteErrorXML_OtherRoot_SwallowedUnchanged()
        {
            string strPath = Path.Combine(Path.GetTempPath(), "velriza-errors-" + Guid.NewGuid().ToString("N") + ".xml");

            try
            {
                File.WriteAllText(strPath, "<Other />");
                clsErrorHandling.WriteErrorXML(strPath, MakeChain());
                // WriteErrorXML raises nothing and leaves a file with another root byte-for-byte
                // as it was.
                Assert.Equal("<Other />", File.ReadAllText(strPath));
            }
            finally
            {
                File.Delete(strPath);
            }
        }

        [Fact]
        public void Logging_WritesVersionThenMessages_ReplacesOldFile()
        {
            string strDirectory = Path.Combine(Path.GetTempPath(), "velriza-log-" + Guid.NewGuid().ToString("N"));
            clsState sfkState = new clsState { SystemLogFilename = "system.log", LoggingDirectory = strDirectory, EnableSystemLogging = true, Version = "9.8.7" };
            // The path as the logger builds it ("dir\name": one file name on Linux).
            string strLogPath = strDirectory + "\\" + "system.log";
            // A stale line is seeded so that the exact three-line assertion below proves the old
            // content was discarded.
            File.WriteAllText(strLogPath, "stale line\n");
            clsLogging clsLog = clsLogging.Instance(ref sfkState);

            try
            {
                Assert.Equal(strLogPath, clsLog.CompleteLogPath);
                clsLog.LogMessage("first");
                clsLog.LogMessage("second");

                string[] arrLines = new string[0];
                Stopwatch swWait = Stopwatch.StartNew();
                // The logger writes on a background thread, so the file is re-read every 50 ms
                // until it has three lines or 5 seconds pass.
                while (arrLines.Length < 3 && swWait.ElapsedMilliseconds < 5000)
                {
                    Thread.Sleep(50);
                    arrLines = File.Exists(strLogPath) ? File.ReadAllLines(strLogPath) : new string[0];
                }

                // Each line carries a prefix before the first " - "; for "x - first", IndexOf
                // gives 1 and Substring(4) leaves "first".
                Assert.Equal(new[] { "Application Version: 9.8.7", "first", "second" }, arrLines.Select(strLine => strLine.Substring(strLine.IndexOf(" - ") + 3)));
            }
            finally
            {
                clsLog.Dispose();
                File.Delete(strLogPath);
                // On Linux the log path is a plain file in the temp folder, so the directory may
                // never have been created.
                if (Directory.Exists(strDirectory))
                {
                    Directory.Delete(strDirectory, true);
                }
            }
        }

        [Fact]
        public void Logging_Disabled_StartsNothing()
        {
            clsState sfkState = new clsState { SystemLogFilename = "system.log", LoggingDirectory = Path.GetTempPath(), EnableSystemLogging = false };
            clsLogging clsLog = clsLogging.Instance(ref sfkState);

            try
            {
                clsLog.LogMessage("ignored");
                // With logging disabled, FileName and LogDirectory stay empty strings and
                // LogMessage raises nothing.
                Assert.Equal("", clsLog.FileName);
                Assert.Equal("", clsLog.LogDirectory);
            }
            finally
            {
                clsLog.Dispose();
            }
        }
    }
}
