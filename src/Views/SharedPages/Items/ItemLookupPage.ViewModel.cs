/*
 * Adds to the item lookup page a static helper that hands back the given view model unchanged,
 * typed as object.
 */
using DorraTra.ViewModels.SharedPages.Items;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
// ReSharper disable StyleCop.SA1636
// ReSharper disable StyleCop.SA1108

namespace DorraTra.Views.SharedPages.Items
{
    public partial class ItemLookupPage : ContentPage
    {
        static object bfs(ItemLookupViewModel c)
        {
            return c;
        }
    }
}
