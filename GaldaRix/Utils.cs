/*
 * Static helpers for the add-in's WPF views and for reading Revit files. Images turns a GDI bitmap
 * or a packaged resource into a WPF BitmapImage, and pulls a Storage's preview thumbnail, falling
 * back to a bundled error image. RevitVersion pulls a numeric build value from a build string or
 * from a file's product-version tag, and a category name from a file's category/term text. The
 * helpers share no state and need no call order. Most of them report failure through a fallback
 * value (the error image, null, 0 or -1) rather than an exception.
 */
using Filemanager;
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;
using System.Drawing;

namespace GaldaRix
{
    public class Utils
    {
        /// <summary>
        /// Converts between GDI and WPF image types; GetBitmapFromStorage uses the two converters
        /// as its success path and its fallback path.
        /// </summary>
        public static class Images
        {
            public static BitmapSource ConvertBitmapSource(string targetResourceName)
            {
                // Builds an absolute pack URI into the GaldaRix assembly's resources under a fixed
                // folder, so targetResourceName must be a file name relative to that folder, e.g.
                // "previewError.png".
                return new BitmapImage(new Uri("pack://application:,,,/GaldaRix;component/ThumbnailMaker/GaldaRix/Resources/" + targetResourceName, UriKind.Absolute));
            }

            public static BitmapImage Convert(Bitmap src)
            {
                // The stream is not disposed: with BitmapImage's default cache option the image
                // may still read from StreamSource after EndInit, so closing the stream here could
                // leave the image empty.
                MemoryStream ms = new MemoryStream();
                // BMP is an uncompressed, lossless in-memory format that BitmapImage can decode.
                src.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // Save leaves the stream position at the end; without rewinding, the decoder would
                // start there and find no image data.
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                image.StreamSource = ms;
                image.EndInit();
                return image;
            }

            /// <summary>
            /// Returns the storage's preview thumbnail as a BitmapImage, or the bundled
            /// previewError.png when no thumbnail could be read. An uninitialized storage is
            /// retried on a temporary copy of its file; an initialized one is read directly.
            /// </summary>
            public static BitmapImage GetBitmapFromStorage(Storage targetStorage)
            {
                Bitmap thumbnailImage = null;
                if (!targetStorage.IsInitialized)
                {
                    // Get temporary storage
                    string fileFullName = targetStorage.FileName;
                    string fileName = Path.GetFileName(fileFullName);
                    // The copy keeps the original file name inside a GaldaRix folder under the
                    // user temp path, so two source files with the same name share one temp path.
                    string tempPath = Path.Combine(Path.GetTempPath(), "GaldaRix");
                    string tempFullName = Path.Combine(tempPath, fileName);

                    // Any exception in this block is swallowed. thumbnailImage keeps whatever was
                    // set before the throw, so a failure while deleting still returns the
                    // thumbnail, while an earlier failure returns the error image.
                    try
                    {
                        if (Directory.Exists(tempPath) == false)
                            Directory.CreateDirectory(tempPath);
                        // Overwrite is true, so a copy left behind by an earlier call does not
                        // make File.Copy throw.
                        File.Copy(fileFullName, tempFullName, true);
                        // Resetting the attributes clears a read-only flag copied from the source,
                        // which would otherwise make File.Delete below fail.
                        File.SetAttributes(tempFullName, FileAttributes.Normal);
                        // Only the local parameter is replaced by a Storage over the copy; the
                        // caller's reference is unchanged.
                        targetStorage = new Storage(tempFullName);
                        if (File.Exists(tempFullName))
                        {
                            if (targetStorage.IsInitialized)
                            {
                                thumbnailImage = new Bitmap(targetStorage.ThumbnailImage.GetPreviewAsImage());
                            }
                            // The copy is deleted after the read attempt, whether or not the
                            // reopened storage initialized.
                            File.Delete(tempFullName);
                        }
                    }
                    catch (Exception)
                    {
                    }

                }
                else
                {
                    // This branch is outside the try, so an exception from an initialized
                    // storage's preview reaches the caller.
                    thumbnailImage = new Bitmap(targetStorage.ThumbnailImage.GetPreviewAsImage());
                }

                BitmapSource imageBitMap;
                // thumbnailImage is null only when the temp-copy path threw before the read or the
                // reopened storage was not initialized.
                if (thumbnailImage != null)
                {
                    imageBitMap = Utils.Images.Convert(thumbnailImage);
                }
                else
                {
                    imageBitMap = Utils.Images.ConvertBitmapSource("previewError.png");
                }
                // Both branches produce a BitmapImage, so this cast does not yield null here.
                return (imageBitMap as BitmapImage);
            }
        }

        /// <summary>
        /// Extracts a numeric build value either from a build string or from the text of a file.
        /// </summary>
        public static class RevitVersion
        {
            /// <summary>
            /// Keeps only the digits before the first '_' or '(' and parses them;
            /// "20190305_1515(x64)" gives 20190305, not 2019. Returns 0 when no digits parse.
            /// </summary>
            public static int GetRevitVersionFromBuildVersionString(string targetBuildVersion)
            {
                // -1 survives only when the part before the first '_' or '(' is blank, e.g.
                // "_1515(x64)"; a null argument throws at Split instead.
                int rvtVersion = -1;
                //2011: 20110517_1515(x86)
                //2012: 20110916_1515(x86)
                //2013: 20120709_1515(x86)
                //2014: 20131213_1515(x86)
                //2015: 20140610_1515(x86)
                //2016: 20150316_1515(x86)
                //2017: 20160325_1515(x86)
                //2018: 20170316_1515(x64)
                //2019: 20180302_1515(x64)
                //2020: 20190305_1515(x64)
                //2021: 20200319_1515(x64)
                string subVersion = targetBuildVersion.Split('_', '(').ElementAt(0);
                if (!string.IsNullOrWhiteSpace(subVersion))
                {
                    subVersion = subVersion.Trim();
                    if (!string.IsNullOrWhiteSpace(subVersion))
                    {
                        string versionDigits = string.Empty;
                        // Non-digit characters are dropped rather than rejecting the string, so
                        // "12a34" yields 1234.
                        foreach (char c in subVersion)
                        {
                            int digit = 0;
                            // Check int value
                            if (int.TryParse(c.ToString(), out digit))
                            {
                                versionDigits += digit.ToString();
                            }
                        }

                        // On failure TryParse sets rvtVersion to 0, which also covers a digit run
                        // too large for int, such as 9999999999.
                        int.TryParse(versionDigits, out rvtVersion);
                    }
                }
                return rvtVersion;
            }

            /// <summary>
            /// Reads the whole file as text. It returns the text between
            /// "&lt;category&gt;&lt;term&gt;" and "&lt;/term&gt;&lt;scheme&gt;" from the first
            /// match of the first pattern, else from the first match of the second pattern, else
            /// null. Any I/O or regex exception also gives null.
            /// </summary>
            public static string GetRevitCategoryReadingStringFile(string currentFile)
            {
                string categoryName;
                try
                {
                    using (StreamReader sr = new StreamReader(currentFile))
                    {
                        string s = sr.ReadToEnd();
                        // Each pattern puts a negated character class between the two literal
                        // tags, so a candidate is rejected when the text between them contains any
                        // character listed in that class.
                        System.Text.RegularExpressions.Regex regex0 = new System.Text.RegularExpressions.Regex(
                                @"(?:\<category\>\<term\>)(?:[^\^\\d\{2\}\:\\d\{2\}\:\\d\{2\}]*)(?:\<\/term\>\<scheme\>)", System.Text.RegularExpressions.RegexOptions.Compiled);
                        System.Text.RegularExpressions.MatchCollection matches0 = regex0.Matches(s);
                        // Get Revit Category
                        if (matches0.Count > 0)
                        {
                            // Only the first match is used; removing both literal tags leaves just
                            // the text that sat between them, untrimmed.
                            categoryName = matches0[0].Value.Replace("<category><term>", "").Replace("</term><scheme>", "");
                        }
                        else
                        {
                            System.Text.RegularExpressions.Regex regex1 = new System.Text.RegularExpressions.Regex(
                                                       @"(?:\<category\>\<term\>)(?:[^0\-9]*)(?:\<\/term\>\<scheme\>)", System.Text.RegularExpressions.RegexOptions.Compiled);
                            System.Text.RegularExpressions.MatchCollection matches1 = regex1.Matches(s);
                            if (matches1.Count > 0)
                            {
                                categoryName = matches1[0].Value.Replace("<category><term>", "").Replace("</term><scheme>", "");

                            }
                            else
                            {
                                categoryName = null;
                            }

                        }

                    }
                }
                catch (Exception ex)
                {
                    categoryName = null;
                }
                return categoryName;
            }

            /// <summary>
            /// Scans the file line by line for the first line containing
            /// "&lt;A:product-version&gt;" and returns, as an int, the digits among the eight
            /// characters that follow that tag. Returns -1 when no such line is found, the line
            /// limit is reached, or reading or parsing throws.
            /// </summary>
            public static int GetRevitVersionReadingStringFile(string currentFile)
            {
                //<?xml version="1.0" encoding="utf-8"?>
                //<feed xmlns="http://www.w3.org/2005/Atom" xmlns:A="urn:schemas-autodesk-com:partdata">
                //<id>urn:uuid:f898b509-25af-4b12-8904-7d1c8165f265</id>
                //<updated>2019-12-10T18:40:43+07:00</updated>
                //<title type="text">Bolt - Countersink</title>
                //<generator>Autodesk Revit 2019</generator>
                //<content type="application/vnd.autodesk.lib.part+xml">
                //<A:part>
                //<A:title>Bolt - Countersink</A:title>
                //<A:PartModelVersion>1.0</A:PartModelVersion>
                //<A:product-version>20190306_1515(x64)</A:product-version>
                //<A:PartPathName>Metric Library</A:PartPathName>
                //<A:PartType>Family</A:PartType>

                //<category>
                //<term>2014-03-30T12:18:01+07:00</term>
                //<scheme>Structural Connections</scheme>
                //</category>
                //<category>
                //<term>2019-12-10T18:37:54+07:00</term>
                //<scheme>Revit 2019 Countersink</scheme>
                //</category>
                try
                {
                    using (StreamReader sr = new StreamReader(currentFile))
                    {
                        string propertyString = "<A:product-version>";
                        string line = sr.ReadLine();
                        int cursor = 1;
                        while (line != null)
                        {
                            cursor = cursor + 1;
                            if (cursor > 100000)
                            {
                                break;
                            }
                            if (line.Contains(propertyString))
                            {
                                // Only the first occurrence on the first matching line is used; no
                                // later lines are read.
                                int index = line.IndexOf(propertyString);
                                // Eight characters hold the date of a build string, or a year and
                                // the start of the closing tag. Throws when fewer follow the tag;
                                // the catch turns that into -1.
                                string productVersion = line.Substring(index + propertyString.Length, 8);
                                string versionDigits = string.Empty;
                                // For "<A:product-version>12345678_1515(x64)" the eight characters
                                // are "12345678", giving 12345678. For
                                // "<A:product-version>1234</A:..." they are "1234</A:", and the
                                // digit filter gives 1234.
                                foreach (char c in productVersion)
                                {
                                    int digit = 0;
                                    // Check int value
                                    if (int.TryParse(c.ToString(), out digit))
                                    {
                                        versionDigits += digit.ToString();
                                    }
                                }

                                // Parse throws when the eight characters hold no digits; that also
                                // ends in -1.
                                return int.Parse(versionDigits);
                            }
                            line = sr.ReadLine();
                        }
                    }
                }
                catch (Exception ex)
                {
                }
                // Reached when no matching line appears within the limit or when an exception was
                // swallowed above.
                return -1;
            }
        }
        /// <summary>
        /// Utils holds no instance state; all of its work is done through the static nested
        /// classes.
        /// </summary>
        public Utils()
        {
        }
    }
}
