/*
 * Builds a map from each position type id of a process type to a tab icon path. Position types
 * come from the web service, and each one with an image is downloaded into the temp folder and
 * resized to 30×30, falling back to "tabsample.png" when the type has no image or the download or
 * resize fails. Downloaded paths are recorded in Settings.DownloadedIconPaths so that ClearAll can
 * delete them later. The static DownloadedIcons map remembers the last file name for each
 * processType+Id key, so an icon whose image changes has its older file removed.
 */
using Common.CoreStandard.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WmsStandard.Helpers
{
    public static class PositionIconHelper
    {
        public static async Task<Dictionary<string, string>> GetIconPaths(string processType)
        {
            Dictionary<string, string> tabImages = new Dictionary<string, string>();
            var processPositionsTypes = await WebRequestsService.GetProcessPositionsTypes(processType);
            foreach (var positionsType in processPositionsTypes.PositionTypes)
            {
                if (string.IsNullOrEmpty(positionsType.TabImage))
                {
                    // Dictionary.Add throws if the same Id appears twice, unlike the indexer
                    // assignments used in the other branches.
                    tabImages.Add(positionsType.Id, "tabsample.png");
                    continue;
                }

                var url = Common.CoreStandard.Helpers.Extensions.GetContentFileUrl(positionsType.TabImage);
                var folder = await DependencyService.Get<IFileSystemHelper>().GetTempFolderPath();
                // The image name is part of the file name, so a changed TabImage leads to a new
                // path, and the existence check below then reports it missing.
                var filePath = folder + "/" + processType + positionsType.Id + positionsType.TabImage + ".png";
                var doesTabImageAlreadyExists = await FileHelper.IsExist(filePath);
                // Older files are cleaned up only when the new file is absent and this key already
                // has a recorded name from an earlier call in the same process.
                if (!doesTabImageAlreadyExists && DownloadedIcons.ContainsKey(processType + positionsType.Id))
                {
                    var oldFilePath = folder + "/" + processType + positionsType.Id + DownloadedIcons[processType + positionsType.Id];
                    bool isOldPath = await FileHelper.IsExist(oldFilePath);
                    if (isOldPath)
                    {
                        DependencyService.Get<IFileDeleter>().DeleteFile(oldFilePath);
                        if (Settings.DownloadedIconPaths.Contains(oldFilePath))
                        {
                            Settings.DownloadedIconPaths.Remove(oldFilePath);
                        }
                    }
                }

                // The download runs whether or not the file already exists, and its returned path
                // replaces the computed one.
                filePath = await FileDownloader.DownloadFile(folder, processType + positionsType.Id + positionsType.TabImage + ".png", url);
                if (
                    string.IsNullOrWhiteSpace(filePath) ||
                    !DependencyService.Get<IImageResizer>().ResizeImage(filePath, 30, 30)
                )
                {
                    tabImages[positionsType.Id] = "tabsample.png";
                    continue;
                }

                // Records the name used in the download so that a later change of image can find
                // and delete this file.
                DownloadedIcons[processType + positionsType.Id] = positionsType.TabImage + ".png";
                Settings.DownloadedIconPaths.Add(filePath);
                tabImages[positionsType.Id] = filePath;
            }

            return tabImages;
        }

        /// <summary>
        /// Deletes every recorded icon file that still exists, skipping null entries, and then
        /// empties the recorded list; the DownloadedIcons map is left as it is.
        /// </summary>
        public static async Task ClearAll()
        {
            foreach (var path in Settings.DownloadedIconPaths)
            {
                if (path != null && await FileHelper.IsExist(path))
                {
                    DependencyService.Get<IFileDeleter>().DeleteFile(path);
                }
            }

            Settings.DownloadedIconPaths.Clear();
        }

        /// <summary>
        /// Being static, this map lasts for the life of the process and is keyed by processType
        /// concatenated with the position type Id.
        /// </summary>
        private static Dictionary<string, string> DownloadedIcons = new Dictionary<string, string>();
    }
}
