// Stand-in for Revit's RevitAPI.dll: the application, attributes and Revit's exception types.
// Revit opens real files; the stand-in opens an empty document under the file's path.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application : IDisposable
    {
        internal readonly List<Document> DocumentList = new List<Document>();

        /// <summary>Stand-in: the host makes one application of the given version.</summary>
        public Application(string versionNumber) { VersionNumber = versionNumber; }

        public string VersionNumber { get; }
        public DocumentSet Documents => new DocumentSet(DocumentList);
        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing;

        public Document OpenDocumentFile(string fileName)
        {
            if (!File.Exists(fileName))
                throw new Exceptions.FileNotFoundException(fileName);
            return new Document(fileName, Path.GetExtension(fileName).Equals(".rfa", StringComparison.OrdinalIgnoreCase), this);
        }

        public Document OpenDocumentFile(ModelPath modelPath, OpenOptions openOptions) => OpenDocumentFile(modelPath.CentralPath);

        public void Dispose() { }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message) : base(message) { }
    }

    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message) : base(message) { }
    }

    public class ArgumentNullException : ArgumentException
    {
        public ArgumentNullException(string message) : base(message) { }
    }

    public class FileNotFoundException : ApplicationException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    public class ForbiddenForDynamicUpdateException : InvalidOperationException
    {
        public ForbiddenForDynamicUpdateException(string message) : base(message) { }
    }
}
