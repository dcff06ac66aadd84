/*
 * Abstract StorageBase subclass that records a file name and a System.IO.Packaging StorageInfo
 * given at construction, for derived classes to build on.
 */
using Filemanager;
using System.IO.Packaging;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;


namespace GaldaRix.FamilyBrowser.Model.PreviewImageModel.StructuredStorage
{
    public abstract class StorageStreamBase
        : StorageBase
    {
        /// <summary>
        /// Pairs a file name with a System.IO.Packaging StorageInfo.
        /// </summary>
        public StorageStreamBase(string fileName, System.IO.Packaging.StorageInfo storage)
            : base(fileName)
        {
            this.FileName = fileName;
            this.Storage = storage;
        }

        /// <summary>
        /// Holds whatever StorageInfo was passed, null included, and its public setter lets callers
        /// replace it after construction.
        /// </summary>
        public StorageInfo Storage { get; set; }
    }
}
