using System;
using System.Drawing;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace Filemanager
{
    public abstract class StorageBase
    {
        protected StorageBase(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; set; }
    }

    /// <summary>
    /// A Revit file's structured storage, read once when it is made: the file is opened read-only
    /// and released before the constructor returns, so callers may delete it right after. A file
    /// that can't be opened (locked, not a Revit file) leaves IsInitialized false.
    /// </summary>
    public class Storage : StorageBase
    {
        public Storage(string fileName) : base(fileName)
        {
            try
            {
                if (!StructuredStorageUtils.IsFileStructuredStorage(fileName))
                    return;
                using (var root = new StructuredStorageRoot(fileName))
                    ThumbnailImage = new PreviewImage(fileName, root.BaseRoot);
                IsInitialized = true;
            }
            catch (Exception)
            {
                ThumbnailImage = null;
            }
        }

        public bool IsInitialized { get; }

        public PreviewImage ThumbnailImage { get; }

        public BitmapImage GetBitmapFromStorage() => GaldaRix.Utils.Images.GetBitmapFromStorage(this);
    }

    /// <summary>
    /// The family's embedded preview: Revit's "RevitPreview4.0" stream is a header followed by a PNG.
    /// </summary>
    public class PreviewImage : StorageStreamBase
    {
        private const string StreamName = "RevitPreview4.0";
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        private readonly byte[] png;

        public PreviewImage(string fileName, StorageInfo storage) : base(fileName, storage)
        {
            if (!storage.StreamExists(StreamName))
                return;
            byte[] data;
            using (var stream = storage.GetStreamInfo(StreamName).GetStream(FileMode.Open, FileAccess.Read))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                data = memory.ToArray();
            }
            for (int start = 0; start + PngSignature.Length <= data.Length; start++)
            {
                if (PngSignature.Select((b, i) => data[start + i] == b).All(same => same))
                {
                    png = new byte[data.Length - start];
                    Array.Copy(data, start, png, 0, png.Length);
                    return;
                }
            }
        }

        /// <summary>The preview as an image, or null when the file has none.</summary>
        public Image GetPreviewAsImage() => png == null ? null : Image.FromStream(new MemoryStream(png));
    }

    /// <summary>
    /// The root of a compound file, opened read-only through WindowsBase, whose storage root type
    /// is not public; closed on Dispose.
    /// </summary>
    public class StructuredStorageRoot : IDisposable
    {
        private static readonly Type StorageRootType = typeof(StorageInfo).Assembly.GetType("System.IO.Packaging.StorageRoot", true);

        public StructuredStorageRoot(string fileName)
        {
            BaseRoot = (StorageInfo)StorageRootType.InvokeMember("Open",
                BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, null,
                new object[] { fileName, FileMode.Open, FileAccess.Read, FileShare.Read });
        }

        public StorageInfo BaseRoot { get; }

        public void Dispose()
        {
            StorageRootType.InvokeMember("Close", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, BaseRoot, null);
        }
    }

    public static class StructuredStorageUtils
    {
        private static readonly byte[] CompoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

        /// <summary>True when the file starts with the compound file signature; false when it can't be read.</summary>
        public static bool IsFileStructuredStorage(string fileName)
        {
            try
            {
                using (var file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var head = new byte[CompoundFileSignature.Length];
                    return file.Read(head, 0, head.Length) == head.Length && head.SequenceEqual(CompoundFileSignature);
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
