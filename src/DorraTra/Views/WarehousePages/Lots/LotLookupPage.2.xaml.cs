using DorraTra.ViewModels.WarehousePages.Lots;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.WarehousePages.Lots
{
    public partial class LotLookupPage : ContentPage
    {
    }
}
