// Stand-in for Stormlion.PhotoBrowser: Show hands the photos to the device stand-in through PhotoBrowser.Shown.
using System;
using System.Collections.Generic;

namespace Stormlion.PhotoBrowser
{
    public class Photo
    {
        public string URL { get; set; }
        public string Title { get; set; }
    }

    public class PhotoBrowser
    {
        // The device stand-in listens here and shows the photos.
        public static event Action<PhotoBrowser> Shown;

        public List<Photo> Photos { get; set; }

        public void Show() => Shown?.Invoke(this);
    }
}
