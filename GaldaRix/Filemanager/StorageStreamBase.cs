namespace Filemanager
{
    using System.IO.Packaging;

    /// <summary>
    ///     Not every object to be stored is an image.
    /// </summary>
    public abstract class StorageStreamBase : StorageBase
    {
        /// <summary>
        /// The storage is kept beside the file name that is also passed to the base class.
        /// </summary>
        public StorageStreamBase(string fileName, StorageInfo storage) : base(fileName)
        {
            FileName = fileName;
            Storage = storage;
        }

        public StorageInfo Storage { get; set; }
    }
}
