/*
 * Drives an item lookup page. Search sends the typed or scanned text to the item search request
 * and, by the number of hits, fires NoResults, selects the single item, or fires MultipleResults
 * with the list. Selecting an Item shows the details, raises ItemSelected and starts GetItemImage,
 * which loads the item's picture URL and decides from the logged-in user's security groups whether
 * deleting it is offered. UploadImageAsync reads a camera photo into bytes, posts it under the
 * item number, then reruns Search on that item. Uploading and IsBusy together yield BusyLoading
 * and BusyUploading, which are notified by hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Essentials;
using Plugin.Media.Abstractions;
using DorraTra.Models.Authenticate;
using DorraTra.Models.Data.API.Navision.AlmeviaRomania.Items.Search;
using DorraTra.Models.Data.API.Navision.Tables.AlmeviaRomania;
using System.Net;
using DorraTra.Models.Data.API.Image.Post;

namespace DorraTra.ViewModels.SharedPages.Items
{
    public class ItemLookupViewModel : BaseViewModel
    {
        #region Icons

        public string CameraIcon { get; } = "\uF030";

        #endregion

        #region Data Bindings
        private string searchText;
        public string SearchText
        {
            get => searchText;
            set => SetProperty(ref searchText, value);
        }

        /// <summary>
        /// The scanner entry starts shown and the keyboard entry hidden; SwitchVisibility flips
        /// both, so exactly one stays visible as long as only that command changes them.
        /// </summary>
        private bool scannerEntryVisible = true;
        public bool ScannerEntryVisible
        {
            get => scannerEntryVisible;
            set => SetProperty(ref scannerEntryVisible, value);
        }

        private bool keyboardEntryVisible = false;
        public bool KeyboardEntryVisible
        {
            get => keyboardEntryVisible;
            set => SetProperty(ref keyboardEntryVisible, value);
        }

        /// <summary>
        /// Starts equal to the text SwitchVisibility sets while the scanner entry is visible,
        /// matching the initial visibility.
        /// </summary>
        private string buttonText = "\uF02A";
        public string ButtonText
        {
            get { return buttonText; }
            set { SetProperty(ref buttonText, value); }
        }

        private string spinnerText;
        public string SpinnerText
        {
            get { return spinnerText; }
            set { SetProperty(ref spinnerText, value); }
        }

        private List<Item> items;
        public List<Item> Items
        {
            get
            {
                return items;
            }
            set => SetProperty(ref items, value);
        }

        private Item item;
        public Item Item
        {
            get
            {
                return item;
            }
            set
            {
                //if they are setting the item to null, then default details to hidden
                if (value == null)
                    DetailsVisible = false;
                else
                    DetailsVisible = true;

                // DetailsVisible is updated before the field, so anything reacting to the Item
                // change already sees the matching visibility.
                SetProperty(ref item, value);

                //set if they actually need to set it though
                if (value != null)
                {
                    ItemSelected?.Invoke();
                    // GetItemImage is async void, so the setter returns before the image URL
                    // arrives and nothing waits for it.
                    GetItemImage();
                }

            }
        }

        private bool detailsVisible = false;
        public bool DetailsVisible
        {
            get => detailsVisible;
            set => SetProperty(ref detailsVisible, value);
        }

        private string imageUrl;
        public string ImageUrl
        {
            get => imageUrl;
            set => SetProperty(ref imageUrl, value);
        }

        private bool hasImage;
        public bool HasImage
        {
            get => hasImage;
            set => SetProperty(ref hasImage, value);
        }

        private ImageSource imageSource;
        public ImageSource ImageSource
        {
            get => imageSource;
            set => SetProperty(ref imageSource, value);
        }

        private bool canDeleteImage;
        public bool CanDeleteImage
        {
            get => canDeleteImage;
            set => SetProperty(ref canDeleteImage, value);
        }

        private bool canAddImage;
        public bool CanAddImage
        {
            get => canAddImage;
            set => SetProperty(ref canAddImage, value);
        }

        private async void GetItemImage()
        {
            CanDeleteImage = false;
            
            // Captures the item so a late reply can be dropped: if Item changed during the await,
            // this result is ignored, so selecting A then B quickly never shows A's picture for B.
            var requestedItem = this.Item;
            string url = null;
            // A failed URL lookup is treated as no image, leaving url null.
            try { url = await requestedItem.GetItemImageUrlAsync(); } catch (Exception) { }
            if (requestedItem != this.Item)
                return;
            ImageUrl = url;
            if (ImageUrl != null && ImageUrl.Length > 0)
            {
                // Deleting is offered only when the URL contains the item number, compared
                // case-insensitively, and the user from the stored login response belongs to one
                // of the two named groups; otherwise CanDeleteImage keeps the false set at the
                // start.
                if (ImageUrl.ToLower().Contains(requestedItem.No_.ToLower()))
                {
                    if ((Application.Current.Properties["loginResponse"] as Response).SecurityGroups.Where(s => s.Name.ToLower() == "scanner_modifyimages_allow" || s.Name.ToLower() == "scanner_admin_allow").Count() > 0)
                    {
                        CanDeleteImage = true;
                    }
                }
                HasImage = true;
                // Caching is disabled so the picture at this URL is fetched again on each load,
                // which lets a newly uploaded image under the same name appear.
                ImageSource = new UriImageSource()
                {
                    CachingEnabled = false,
                    CacheValidity = TimeSpan.FromSeconds(1),
                    Uri = new Uri(ImageUrl)
                };
            }
            else
            {
                // A null or empty URL clears both the flag and the image.
                HasImage = false;
                ImageSource = null;
            }
        }
        #endregion

        #region Event Handling

        public delegate void ErrorAction(string message);
        public delegate void ItemSelectedAction();
        public delegate void MultipleResultsAction(List<Item> Items);
        public delegate void NoResultsAction();

        public event NoResultsAction NoResults;
        public event MultipleResultsAction MultipleResults;
        public event ItemSelectedAction ItemSelected;
        public event ErrorAction Error;

        #endregion

        #region Constructors
        public ItemLookupViewModel()
        {

        }
        #endregion

        #region Commands

        /// <summary>
        /// Each read of this property builds a new Command.
        /// </summary>
        public Command SwitchVisibility => new Command(() =>
        {

            ScannerEntryVisible = !ScannerEntryVisible;
            KeyboardEntryVisible = !KeyboardEntryVisible;

            if (ScannerEntryVisible)
                ButtonText = "\uF02A";
            else
                ButtonText = "\uF11C";

        });

        #endregion

        #region Search

        private readonly LocalizationResourceManager lrm = LocalizationResourceManager.Current;

        private bool uploading;
        public bool Uploading
        {
            get => uploading;
            set
            {
                SetProperty(ref uploading, value);
            }
        }
        /// <summary>
        /// Computed from IsBusy and Uploading with no notification of its own, so each change of
        /// either is followed by explicit OnPropertyChanged calls for both computed properties.
        /// </summary>
        public bool BusyLoading
        {
            get
            {
                return IsBusy && !Uploading;
            }
        }
        public bool BusyUploading
        {
            get
            {
                return IsBusy && Uploading;
            }
        }

        public async Task Search()
        {
            try
            {
                // Uploading is cleared so every search, including the one after an upload, shows
                // the loading indicator rather than the upload one.
                Uploading = false;
                IsBusy = true;
                OnPropertyChanged("BusyLoading");
                OnPropertyChanged("BusyUploading");

                Items = null;
                // Clearing Item also hides the details of the previous lookup through the Item
                // setter.
                Item = null;

                // The text is captured into the request before SearchText is emptied, so the entry
                // is ready for the next scan while the query uses the old value.
                Models.Data.API.Navision.AlmeviaRomania.Items.Search.Request request = new Models.Data.API.Navision.AlmeviaRomania.Items.Search.Request(SearchText);
                SearchText = "";
                Items = await request.GetResponseAsync();

                // A non-OK status reports a server error even if a list came back; the finally
                // block still runs after this return.
                if (request.StatusCode != HttpStatusCode.OK)
                {
                    IsBusy = false;
                    OnPropertyChanged("BusyLoading");
                    OnPropertyChanged("BusyUploading");
                    Error?.Invoke(lrm.GetValue("ServerError"));
                    return;
                }

                // For a non-null list exactly one branch applies: zero hits fires NoResults, one
                // hit selects it through the Item setter, which shows details and loads its image,
                // and for example three hits fires MultipleResults with all three. A null list
                // raises nothing.
                if (Items != null)
                {
                    if (Items.Count == 0)
                    {
                        NoResults?.Invoke();
                    }

                    if (Items.Count == 1)
                    {
                        Item = Items.First();
                    }

                    if (Items.Count > 1)
                    {
                        MultipleResults?.Invoke(Items);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from the request or from handling its result is reported as a
                // response parsing error instead of being rethrown.
                Error?.Invoke( lrm.GetValue("ErrorParsingResponse"));
            }
            finally
            {
                IsBusy = false;
                OnPropertyChanged("BusyLoading");
                OnPropertyChanged("BusyUploading");
            }
        }
        #endregion

        #region Image Handling

        /// <summary>
        /// Returns an empty string on success and a localized error message on failure, so a caller
        /// can treat any non-empty result as an error to show.
        /// </summary>
        public async Task<string> UploadImageAsync(MediaFile photo)
        {
            try
            {
                Uploading = true;
                IsBusy = true;
                OnPropertyChanged("BusyLoading");
                OnPropertyChanged("BusyUploading");

                byte[] img = null;
                using (var memoryStream = new MemoryStream())
                {
                    // The photo's bytes are copied into memory before its file is deleted and the
                    // MediaFile disposed, so only the array holds the image afterwards.
                    using (var photoStream = photo.GetStream()) { photoStream.CopyTo(memoryStream); }
                    File.Delete(photo.Path); //delete from cameraroll
                    photo.Dispose();

                    img = memoryStream.ToArray();
                }

                if (img == null)
                    return lrm.GetValue("ErrorUploadingImage");

                // Posts the bytes named after the current item's number plus .jpg, with the
                // logged-in user's name; a false reply is reported as an upload error.
                if (!await new Models.Data.API.Image.Post.Request((Application.Current.Properties["loginResponse"] as Response).Username, Item.No_ + ".jpg", img).GetResponseAsync(0))
                    return lrm.GetValue("ErrorUploadingImage"); 
            }
            catch (Exception)
            {
                // The photo is disposed on the failure path as well, since the exception can come
                // before the dispose inside the using block.
                photo.Dispose();
                return lrm.GetValue("ErrorUploadingImage");
            }
            finally
            {
                Uploading = false;
                IsBusy = false;
                OnPropertyChanged("BusyLoading");
                OnPropertyChanged("BusyUploading");
            }
            // After a successful upload the item is searched again by its number, so Item is
            // reselected and GetItemImage reloads the new picture; the method still returns
            // success whatever this refresh does.
            try
            {
                this.SearchText = this.Item.No_;
                await Search();
            }
            catch (Exception)
            {
               
            }
            return "";
        }
        #endregion
    }
}
