namespace GaldaRix.FamilyBrowser.Model
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Media.Imaging;

    using GaldaRix.FamilyBrowser.Model.PreviewImageModel;
    using Filemanager;

    using Autodesk.Revit.UI;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.Exceptions;

    /// <summary>
    /// Structre helper.
    /// </summary>
    public class Utils
    {
        public Utils()
        {
        }

        /// <summary>
        /// Image processing.
        /// </summary>
        public static class Images
        {
            /// <summary>
            /// Loads a packaged image resource by file name from the thumbnail assembly.
            /// </summary>
            public static BitmapSource ConvertBitmapSource(string targetResourceName)
            {
                return new BitmapImage(new Uri($"pack://application:,,,/GaldaRix;component/ThumbnailMaker/GaldaRix/Resources/{targetResourceName}", UriKind.Absolute));
            }

            /// <summary>
            /// The stream is left open and owned by the image, because BitmapImage reads from
            /// StreamSource when EndInit is called.
            /// </summary>
            public static BitmapImage Convert(Bitmap src)
            {
                MemoryStream ms = new MemoryStream();
                src.Save(ms, ImageFormat.Bmp);
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // The position is rewound after Save, because otherwise the image would read from
                // the end of the stream and get no data.
                ms.Seek(0, SeekOrigin.Begin);
                image.StreamSource = ms;
                image.EndInit();

                return image;
            }

            /// <summary>
            /// Why does this method require parameter?
            /// Get this parameter later would result in revit ended up process seriously blocked.
            /// </summary>
            /// <param name="targetStorage"></param>
            /// <returns></returns>
            public static BitmapImage GetBitmapFromStorage(Storage targetStorage)
            {
                // Falls back to a copy in the temp "GaldaRix" folder when the storage could not be
                // read in place. Any failure yields the error image instead of an exception.
                Bitmap returnBitmap = null;

                if (targetStorage.IsInitialized)
                {
                    returnBitmap = new Bitmap(targetStorage.ThumbnailImage.GetPreviewAsImage());
                }
                else
                {
                    var fileName = targetStorage.FileName;
                    var name = Path.GetFileName(fileName);
                    var tempDir = Path.Combine(Path.GetTempPath(), "GaldaRix");
                    var tempPath = Path.Combine(tempDir, name);

                    // Copy the file to a temporary location and change it to a readable and writable file
                    try
                    {
                        if (!Directory.Exists(tempDir))
                        {
                            Directory.CreateDirectory(tempDir);
                        }

                        // An existing copy with the same file name is overwritten, so two
                        // libraries holding equal names share one temp path.
                        File.Copy(fileName, tempPath, true); // true for overwrite
                        File.SetAttributes(tempPath, FileAttributes.Normal);

                        targetStorage = new Storage(tempPath);

                        if (File.Exists(tempPath))
                        {
                            if (targetStorage.IsInitialized)
                            {
                                returnBitmap = new Bitmap(targetStorage.ThumbnailImage.GetPreviewAsImage());
                            }
                            // Delete the copied file to free up temporary space used
                            File.Delete(tempPath);
                        }
                    }

                    // This is to deal if the file is Read-Only, which will not have it's preview in an instant
                    // Or if the file is ReadOnly so we cannot copy it to the temporary location.
                    catch (Exception)
                    {
                    }
                }

                BitmapSource thumbnailSource;
                // Set the thumbnail
                if (returnBitmap != null)
                {
                    thumbnailSource = Convert(returnBitmap);
                }
                else
                {
                    thumbnailSource = ConvertBitmapSource("previewError.png");
                }

                // When the fallback image is not a BitmapImage this cast gives null.
                return thumbnailSource as BitmapImage;
            }
        }

        public static class RevitVersion
        {
            /// <summary>
            /// Returns Revit version based on build version string: the digits before the first '_'
            /// or '(', so "20190305_1515(x64)" gives 20190305.
            /// </summary>
            /// <param name="targetBuildVersion"></param>
            /// <returns></returns>
            public static int GetRevitVersionFromBuildVersionString(string targetBuildVersion)
            {
                int version = -1;
                string s = targetBuildVersion.Split('_', '(').ElementAt(0);
                if (!string.IsNullOrWhiteSpace(s))
                {
                    s = s.Trim();
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        string num = string.Empty;
                        foreach (char c in s)
                        {
                            int n = 0;
                            if (int.TryParse(c.ToString(), out n))
                            {
                                num += n.ToString();
                            }
                        }

                        int.TryParse(num, out version);
                    }
                }

                return version;
            }

            /// <summary>
            /// Returns the Revit Category
            /// </summary>
            /// <param name="currentFile"></param>
            /// <returns></returns>
            public static string GetRevitCategoryReadingStringFile(string currentFile)
            {
                string category;
                try
                {
                    using (StreamReader sr = new StreamReader(currentFile))
                    {
                        string read = sr.ReadToEnd();
                        Regex regex0 = new Regex(@"(?:\<category\>\<term\>)(?:[^\^\\d\{2\}\:\\d\{2\}\:\\d\{2\}]*)(?:\<\/term\>\<scheme\>)", RegexOptions.Compiled);

                        var matches0 = regex0.Matches(read);
                        if (matches0.Count > 0)
                        {
                            var searchResult = matches0[0].Value;
                            category = searchResult.Replace("<category><term>", "").Replace("</term><scheme>", "");
                        }
                        else
                        {
                            Regex regex1 = new Regex(@"(?:\<category\>\<term\>)(?:[^0\-9]*)(?:\<\/term\>\<scheme\>)", RegexOptions.Compiled);

                            var matches1 = regex1.Matches(read);
                            if (matches1.Count > 0)
                            {
                                var searchResult = matches1[0].Value;
                                category = searchResult.Replace("<category><term>", "").Replace("</term><scheme>", "");
                            }
                            else
                            {
                                category = null;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                    category = null;
                }

                return category;
            }

            /// <summary>
            /// Returns the Revit version
            /// </summary>
            /// <param name="currentFile"></param>
            /// <returns></returns>
            public static int GetRevitVersionReadingStringFile(string currentFile)
            {
                try
                {
                    using (StreamReader sr = new StreamReader(currentFile))
                    {
                        string compare = "<A:product-version>";
                        string line = sr.ReadLine();

                        //Analyze each line
                        int count = 1;
                        while (line != null)
                        {
                            count++;
                            if (count > 100000)
                                break; //if file more than 100000 lines, break the file
                            if (line.Contains(compare))
                            {
                                int index = line.IndexOf(compare);
                                // Eight characters hold the date of a build string such as
                                // "20190306_1515(x64)", or a year and the start of the closing tag.
                                string str = line.Substring(index + compare.Length, 8);

                                string num = string.Empty;
                                foreach (char c in str)
                                {
                                    int n = 0;
                                    if (int.TryParse(c.ToString(), out n))
                                    {
                                        num += n.ToString();
                                    }
                                }
                                return int.Parse(num);
                            }
                            line = sr.ReadLine();
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                    return -1;
                }

                return -1;
            }
        }
    }
}
