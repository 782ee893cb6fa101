/*
 * Downloads an app update after making sure storage write permission is held, reports success as a
 * bool and marks the view model busy while it runs.
 */
using System;
using System.Threading.Tasks;
using DorraTra.Interfaces;
using DorraTra.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DorraTra.ViewModels
{
    public class UpdateViewModel : BaseViewModel
    {
        public string UpdateRequired => AppResources.UpdateRequiredBilingual;
        public string DownloadingUpdate => AppResources.DownloadingUpdateBilingual;

        public async Task<bool> DownloadUpdate(string url)
        {
            try
            {
                IsBusy = true;

                var storageWritePermission = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                // Only prompts when the current status is not granted; a denied prompt falls
                // through to the throw below.
                if (storageWritePermission != PermissionStatus.Granted)
                {
                    storageWritePermission = await Permissions.RequestAsync<Permissions.StorageWrite>();
                }

                if (storageWritePermission != PermissionStatus.Granted)
                {
                    throw new Exception("Cannot download update without storage write permissions");
                }

                var downloader = DependencyService.Get<IDownloader>();
                return await downloader.DownloadFile(url);
            }
            catch (Exception)
            {
                // Any failure, including missing permission or a thrown download, is reported as
                // false rather than propagated.
                return false;
            }
            finally
            {
                // Runs on the success, failure and exception paths alike, so IsBusy never stays
                // set after the call.
                IsBusy = false;
            }
        }
    }
}
