// A stand-in for the Windows print spooler and its System.Printing and XPS API, on folders: a print
// server is a folder under $RALTARIO_SPOOL (default "spool"), "local" or "hq" for \\hq; a print
// queue is a folder inside it; a job is a new file in the queue.
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace System.Printing
{
    public class PrintServer : IDisposable
    {
        private readonly string vFolder;

        public PrintServer() : this("local") { }

        public PrintServer(string path)
        {
            vFolder = Path.Combine(Environment.GetEnvironmentVariable("RALTARIO_SPOOL") ?? "spool", path.TrimStart('\\'));
            if (!Directory.Exists(vFolder))
                throw new DirectoryNotFoundException(path);
        }

        public PrintQueue GetPrintQueue(string printQueueName)
        {
            return new PrintQueue(Path.Combine(vFolder, printQueueName));
        }

        /// <summary>
        /// Does nothing in this stub, whereas the real Refresh reloads the server's properties from
        /// the print server.
        /// </summary>
        public void Refresh() { }

        public void Dispose() { }
    }

    public class LocalPrintServer : PrintServer { }

    public class PrintQueue : IDisposable
    {
        private readonly string vFolder;

        internal PrintQueue(string folder)
        {
            if (!Directory.Exists(folder))
                throw new DirectoryNotFoundException(folder);
            vFolder = folder;
        }

        internal string NewJob(string jobName)
        {
            return Path.Combine(vFolder, (Directory.GetFiles(vFolder).Length + 1) + "-" + Path.GetFileName(jobName));
        }

        public void AddJob(string jobName, string documentPath, bool fastCopy)
        {
            if (!fastCopy)
                using (var xd = new XpsDocument(documentPath, FileAccess.Read))
                    xd.GetFixedDocumentSequence();
            File.Copy(documentPath, NewJob(jobName));
        }

        public static XpsDocumentWriter CreateXpsDocumentWriter(PrintQueue printQueue)
        {
            return new XpsDocumentWriter { vQueue = printQueue };
        }

        public void Dispose() { }
    }

    public class PrintQueueStream : FileStream
    {
        public PrintQueueStream(PrintQueue printQueue, string printJobName, bool commitDataOnClose)
            : base(printQueue.NewJob(printJobName), FileMode.CreateNew) { }
    }
}

namespace System.Windows.Documents
{
    public class FixedDocumentSequence
    {
        internal string vPackage;
    }
}

namespace System.Windows.Xps
{
    public class XpsDocumentWriter
    {
        internal System.Printing.PrintQueue vQueue;

        public void Write(FixedDocumentSequence fixedDocumentSequence)
        {
            File.Copy(fixedDocumentSequence.vPackage, vQueue.NewJob(fixedDocumentSequence.vPackage));
        }
    }
}

namespace System.Windows.Xps.Packaging
{
    // A zip package with a fixed document sequence (*.fdseq) part.
    public class XpsDocument : IDisposable
    {
        private readonly string vPath;
        private readonly ZipArchive vPackage;

        /// <summary>
        /// The packageAccess argument is ignored here and the package is always opened read-only,
        /// unlike the real XpsDocument, which opens it with the access given.
        /// </summary>
        public XpsDocument(string path, FileAccess packageAccess)
        {
            vPath = path;
            vPackage = ZipFile.OpenRead(path);
        }

        public FixedDocumentSequence GetFixedDocumentSequence()
        {
            if (!vPackage.Entries.Any(e => e.FullName.EndsWith(".fdseq")))
                throw new InvalidDataException(vPath);
            return new FixedDocumentSequence { vPackage = vPath };
        }

        public void Dispose()
        {
            vPackage.Dispose();
        }
    }
}
