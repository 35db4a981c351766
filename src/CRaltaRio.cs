/*
 * Sends a file to a Windows print queue, found by printer name on the local print server or on a
 * named server. PrintFile copies the file's raw bytes into a new job, while PrintFile0 and
 * PrintFile3 open it as an XPS package and write its fixed document sequence. Each of these three
 * returns 0 on success, or the step number it had reached when an exception was thrown.
 * PrintFileAsync runs ThreadPrintFile on a new STA thread and returns at once.
 */
using System;
using System.IO;
using System.Printing;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Reflection;
using System.Threading;


namespace RaltaRio
{
    public class CRaltaRio
    {
        /// <summary>
        /// Hold the arguments of the latest PrintFileAsync call, but the worker thread gets its own
        /// copies through the lambda.
        /// </summary>
        public static string vFile;
        public static string vPrinter;
        public static string vServer;

        [STAThread]
        [Obfuscation(Feature = "DllExport")]
        public static Int32 PrintFile(String FilePath, String vPrinter, String vServer)
        {
            // Each step number is set before the calls it guards: 1 means the server failed, 2 the
            // queue lookup, and 3 opening the file or spooling it.
            Int32 vStep = 0;
            try
            {
                vStep = 1;
                using (PrintServer ps = string.IsNullOrEmpty(vServer) ? new System.Printing.PrintServer() : new System.Printing.PrintServer(vServer))
                {
                    vStep = 2;
                    using (PrintQueue pq = ps.GetPrintQueue(vPrinter))
                    {
                        vStep = 3;
                        using (StreamReader sr = new StreamReader(FilePath))
                        {
                            // The bytes reach the spooler unconverted, so the printer driver must
                            // already accept the file's format, and the true argument commits the
                            // job when the stream is disposed.
                            using (var stream = new PrintQueueStream(pq, "jobName", true))
                                sr.BaseStream.CopyTo(stream);
                        }
                    }
                }

                return 0;
            }
            catch
            {
                return vStep;
            }
        }

        public static Int32 PrintFile0(string vFile, string vPrinter, string vServer)
        {
            Int32 vStep = 0;
            try
            {
                // Step 1 covers the server, the queue lookup and opening the package, so a missing
                // printer and an invalid XPS file both return 1.
                vStep = 1;
                using (var ps = string.IsNullOrEmpty(vServer) ?
                     new System.Printing.PrintServer() : new System.Printing.PrintServer(vServer))
                {
                    using (var pq = ps.GetPrintQueue(vPrinter))
                    {
                        using (var xd = new System.Windows.Xps.Packaging.XpsDocument(vFile, System.IO.FileAccess.Read))
                        {
                            vStep = 2;
                            var xw = System.Printing.PrintQueue.CreateXpsDocumentWriter(pq);

                            vStep = 3;
                            var fsd = xd.GetFixedDocumentSequence();

                            vStep = 4;
                            xw.Write(fsd);
                        }
                    }
                }

                return 0;
            }
            catch
            {
                return vStep;
            }
        }

        public static Int32 PrintFile3(string vFile, string vPrinter, string vServer)
        {
            Int32 vStep = 0;
            try
            {
                vStep = 1;
                // The queue is always looked up on the local print server, and vServer is not
                // used.
                using (var ps = new System.Printing.LocalPrintServer())
                {
                    using (var pq = ps.GetPrintQueue(vPrinter))
                    {
                        using (var xd = new System.Windows.Xps.Packaging.XpsDocument(vFile, System.IO.FileAccess.Read))
                        {
                            vStep = 2;
                            var xw = System.Printing.PrintQueue.CreateXpsDocumentWriter(pq);

                            vStep = 3;
                            var fsd = xd.GetFixedDocumentSequence();

                            vStep = 4;
                            xw.Write(fsd);
                        }
                    }
                }

                return 0;
            }
            catch
            {
                return vStep;
            }
        }

        /// <summary>
        /// Adds the file as a job on the printer and server that its own PrintFileAsync call hands
        /// it, so a second call cannot replace them.
        /// </summary>
        public static void ThreadPrintFile(string vFile, string vPrinter, string vServer)
        {
            // Any failure is swallowed, because no caller waits on this thread to receive it.
            try
            {
                using (var ps = string.IsNullOrEmpty(vServer) ? new System.Printing.PrintServer() : new System.Printing.PrintServer(vServer))
                {
                    ps.Refresh();

                    using (var pq = ps.GetPrintQueue(vPrinter))
                        pq.AddJob(vFile, vFile, false);
                }
            }
            catch
            {

            }
        }

        [STAThread]
        [Obfuscation(Feature = "DllExport")]
        public static Int32 PrintFileAsync(string AFile, string APrinter, string AServer)
        {
            vFile = AFile;
            vPrinter = APrinter;
            vServer = AServer;

            try
            {
                var th = new Thread(() => ThreadPrintFile(AFile, APrinter, AServer));
                // Apartment state must be set before Start, because it cannot be changed once the
                // thread is running.
                th.SetApartmentState(ApartmentState.STA);

                th.Start();

                // 0 only means the thread was started, and the outcome of the print job is never
                // reported back.
                return 0;
            }
            catch
            {
                return 1;
            }
        }
    }

}
