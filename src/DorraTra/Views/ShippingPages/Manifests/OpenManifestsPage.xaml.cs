using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.ShippingPages.Manifests
{
    public partial class OpenManifestsPage : ContentPage
    {
    }
}
