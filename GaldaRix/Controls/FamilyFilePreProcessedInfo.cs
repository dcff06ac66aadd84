/*
 * Scans candidate paths and builds one entry per Revit family file, with its preview, category,
 * saved-in version and whether it can be processed in the running Revit version. Each path must
 * exist, have the .rfa extension and not be a numbered backup. It is then read through a Storage
 * object and the string readers in Utils.RevitVersion. When the version or the category is still
 * missing, the same reads are retried on a temporary copy. A version comparison followed by a
 * read-only check sets CanBeProcessed, WillBeProcessed, the reason text and the cause, and
 * CreateFamilyFileInfo wraps the list method for one path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using GaldaRix.Controls;
using System.Drawing;
using Filemanager;
using System.Linq;
using GaldaRix.Properties;

namespace GaldaRix.Controls
{
    public class FamilyFilePreProcessedInfo : FamilyFileInfo
    {
        /// <summary>
        /// CreateFamilyFileInfoList sets this to match CanBeProcessed, but it is a separate
        /// settable flag.
        /// </summary>
        public bool WillBeProcessed { get; set; }
        public bool CanBeProcessed { get; set; }
        /// <summary>
        /// Holds one line per problem, joined by a newline when both a version problem and the
        /// read-only state apply. It is left null for a processable file.
        /// </summary>
        public string CantBeProcessedReason { get; set; }
        /// <summary>
        /// Holds a single cause. When several apply, ReadOnlyFile replaces the version cause, and
        /// the value WillBeProcessed stands for no problem.
        /// </summary>
        public CantBeProcessedCause CantProcessCause { get; set; }

        public FamilyFilePreProcessedInfo(BitmapSource targetImage, bool targetWillBeProcessed, string targetFileName, string category)
            : base(targetImage, targetFileName, category)
        {
            WillBeProcessed = targetWillBeProcessed;
            CantProcessCause = CantBeProcessedCause.WillBeProcessed;
        }
        public static IList<FamilyFilePreProcessedInfo> CreateFamilyFileInfoList(string[] targetFiles, int targetCurrentRevitVersion, bool processReadOnlyFiles = false)
        {//简单解释：得到选择路径下的所有族文件列表，其中有一个认定的方法是是否能修改的标准。
            IList<FamilyFilePreProcessedInfo> result = new List<FamilyFilePreProcessedInfo>();
            // Null or empty input gives an empty list rather than null, so callers can enumerate
            // the result directly.
            if (targetFiles == null || targetFiles.Count() < 1)
            {
                return result;
            }

            foreach (string targetFile in targetFiles)
            {
                // The extension is lowercased before the test, so "Door.RFA" passes. IsBackUpFile
                // drops names such as "Door.0003.rfa".
                if (File.Exists(targetFile) && Path.GetExtension(targetFile).ToLower().EndsWith(".rfa") && !IsBackUpFile(targetFile))
                {
                    Storage currentStorage = new Storage(targetFile);
                    Bitmap currentPreview = null;
                    // -1 means no version has been read yet, and the temp-copy branch tests for
                    // exactly that value.
                    int revitVersion = -1;
                    string revitCategory = Utils.RevitVersion.GetRevitCategoryReadingStringFile(targetFile);

                    // When the storage does not initialize, no preview or version is read here,
                    // which sends the file into the fallback below.
                    if (currentStorage.IsInitialized)
                    { //用于获取族类型的预览图,族类型的图片被存储到ThumbnailImage
                        var image = currentStorage.ThumbnailImage.GetPreviewAsImage();//用于获取界面上展示的族类型的预览图片

                        if (image != null)
                        {
                            currentPreview = new Bitmap(image);
                        }//上述代码作用为将System.Image转化为System.Drawing.Bitmap
                        revitVersion = Utils.RevitVersion.GetRevitVersionReadingStringFile(targetFile);//gets the revit version that was used to create the family
                    }

                    if (revitVersion < 0 || string.IsNullOrEmpty(revitCategory))
                    {//英文解释:If the value of revitVersion was not obtained by reading the file string but it's obtained by filemanager or revitCategory is null
                     //进入这个绕行的代码内部，创建临时文件读取预览和版本选项
                        string tempFileName = Path.GetFileName(targetFile);
                        // Copies go to a GaldaRix folder under the user's temp path and keep the
                        // source file name, so sources that share a file name reuse one copy path.
                        string tempPath = Path.Combine(Path.GetTempPath(), "GaldaRix");
                        string tempPathFileName = Path.Combine(tempPath, tempFileName);

                        // Any exception while copying or rereading is swallowed. The file is still
                        // listed with whatever version, category and preview were found before the
                        // exception.
                        try
                        {
                            if (!Directory.Exists(tempPath))
                                Directory.CreateDirectory(tempPath);

                            // Overwrite is true, so an existing file at the copy path does not
                            // make the copy throw.
                            File.Copy(targetFile, tempPathFileName, true);

                            currentStorage = new Storage(tempPathFileName);

                            if (File.Exists(tempPathFileName))
                            {
                                // The preview is taken from the copy only when the first pass got
                                // no version. A retry made only for the category keeps the preview
                                // read from the original.
                                if (currentStorage.IsInitialized && revitVersion == -1)
                                {
                                    var image = currentStorage.ThumbnailImage.GetPreviewAsImage();

                                    if (image != null)
                                    {
                                        currentPreview = new Bitmap(image);
                                    }
                                    revitVersion = Utils.RevitVersion.GetRevitVersionReadingStringFile(tempPathFileName);
                                }

                                // Reread whether or not the copy's storage initialized, since this
                                // reader takes only the path.
                                if (revitVersion < 0)
                                    revitVersion = Utils.RevitVersion.GetRevitVersionReadingStringFile(tempPathFileName);

                                if (string.IsNullOrEmpty(revitCategory))
                                    revitCategory = Utils.RevitVersion.GetRevitCategoryReadingStringFile(tempPathFileName);

                                File.Delete(tempPathFileName);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    BitmapSource previewImage;

                    // When neither pass produced a thumbnail, the bundled legacy image is loaded
                    // by name.
                    if (currentPreview != null)
                    {
                        previewImage = Utils.Images.Convert(currentPreview);
                    }
                    else
                    {
                        previewImage = Utils.Images.ConvertBitmapSource("previewLegacy.png");
                    }

                    bool canBeProcessed = false;
                    string cantBeProcessedReason = string.Empty;
                    CantBeProcessedCause cantBeProcessedCause = CantBeProcessedCause.WillBeProcessed;

                    // Worked example: with targetCurrentRevitVersion 2023, a file saved in 2024
                    // gives SavedInLaterVersion and one saved in 2021 gives
                    // SavedInPreviousVersion. Only an exact match of 2023 is processable.
                    if (revitVersion > 0)
                   { //要得到一个族类型是否是能被处理的决定标准
                        // A non-positive current version blocks every file whose own version was
                        // read, with the RevitVersionCouldntBeObtained cause.
                        if (targetCurrentRevitVersion > 0)
                        {
                            if (targetCurrentRevitVersion == revitVersion)
                            {
                                canBeProcessed = true;
                            }
                            else if (targetCurrentRevitVersion < revitVersion)
                            {
                                cantBeProcessedReason = Properties.Resources.FileSavedLaterVersion;
                                cantBeProcessedCause = CantBeProcessedCause.SavedInLaterVersion;
                            }
                            else
                            {
                                cantBeProcessedReason = Properties.Resources.FileSavedPreviousVersion;
                                cantBeProcessedCause = CantBeProcessedCause.SavedInPreviousVersion;
                            }
                        }
                        else
                        {
                            cantBeProcessedReason = Properties.Resources.RevitVersionError;
                            cantBeProcessedCause = CantBeProcessedCause.RevitVersionCouldntBeObtained;
                        }
                    }
                    else
                    {
                        cantBeProcessedReason = Properties.Resources.FileVersionError;
                        cantBeProcessedCause = CantBeProcessedCause.FileVersionCouldntBeObtained;
                    }

                    FileInfo currentFileInfo = new FileInfo(targetFile);
                    // Runs after the version checks and overrides them. A read-only file with a
                    // matching version becomes unprocessable. For a mismatched file the reason
                    // gets both lines and the cause becomes ReadOnlyFile.
                    if (!processReadOnlyFiles && currentFileInfo.IsReadOnly)
                    {
                        canBeProcessed = false;
                        if (!string.IsNullOrWhiteSpace(cantBeProcessedReason))
                        {
                            cantBeProcessedReason += "\n";
                        }
                        cantBeProcessedReason += Properties.Resources.FileReadOnly;
                        cantBeProcessedCause = CantBeProcessedCause.ReadOnlyFile;
                    }

                    // Created with WillBeProcessed false, and only the branch below turns it on.
                    FamilyFilePreProcessedInfo currentPreProcessedInfo = new FamilyFilePreProcessedInfo(previewImage, false, targetFile, revitCategory);
                    currentPreProcessedInfo.RevitVersionThatFileWasSavedIn = revitVersion;

                    // Reason and cause are copied only on failure, so a processable entry keeps
                    // the constructor's WillBeProcessed cause and a null reason.
                    if (canBeProcessed)
                    {
                        currentPreProcessedInfo.CanBeProcessed = canBeProcessed;
                        currentPreProcessedInfo.WillBeProcessed = true;
                    }
                    else
                    {
                        currentPreProcessedInfo.CanBeProcessed = canBeProcessed;
                        currentPreProcessedInfo.CantBeProcessedReason = cantBeProcessedReason;
                        currentPreProcessedInfo.CantProcessCause = cantBeProcessedCause;
                        currentPreProcessedInfo.WillBeProcessed = false;
                    }



                    result.Add(currentPreProcessedInfo);
                }
            }
            return result;
        }//简单解释：得到族文件，并判断其是否具有可保存性

        /// <summary>
        /// The one-file form of CreateFamilyFileInfoList: null for a missing, non-.rfa or backup file.
        /// </summary>
        public static FamilyFilePreProcessedInfo CreateFamilyFileInfo(string targetFile, int targetCurrentRevitVersion, bool processReadOnlyFiles = false)
        {
            // A null path also yields null, because File.Exists returns false for it.
            return CreateFamilyFileInfoList(new[] { targetFile }, targetCurrentRevitVersion, processReadOnlyFiles).FirstOrDefault();
        }

        public static bool IsBackUpFile(string fileName)
        {   // 技术点：判断一个文件是否是 Backup files 的方法：取得所有字符的最后一位，往前遍历，直到第一个非数的字符位置，如果序列是.1234则是修饰文件。
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            string modificationFilePostFix  = string.Empty;
            // Worked example: "Door.0003" is read from the end as 3, 0, 0, 0 and then '.', giving
            // ".0003", which is a backup. "Door2" stops at 'r', giving "r2", which is not.
            for (int i = fileNameWithoutExtension.Length - 1; i >= 0; i--)
            {
                string currentWord = $"{fileNameWithoutExtension[i]}";
                int currentDigit = -1;
                // Each character is parsed on its own, so only 0-9 count as digits. The first
                // other character is added to the postfix and then ends the scan.
                if (!Int32.TryParse(currentWord, out currentDigit))
                {
                    modificationFilePostFix = modificationFilePostFix.Insert(0, currentWord);
                    break;
                }
                else
                {
                    modificationFilePostFix = modificationFilePostFix.Insert(0, currentDigit.ToString());
                }
            }

            // The length test requires exactly four digits, so "Door.003" and "Door.00003" are not
            // backups. A name made only of digits never gets the leading '.'.
            if (!string.IsNullOrEmpty(modificationFilePostFix) && modificationFilePostFix[0] == '.' && modificationFilePostFix.Length == 5)
            {
                return true;
            }
            return false;
        }
    }
}
