/*
 * Lists lots through a caller-supplied view model and pops itself when one is selected. It runs no
 * search of its own when it appears, and a null or empty title keeps the existing page title.
 */
using DorraTra.Models.Data.API.WELVAVEX.StoredProcedures;
using DorraTra.ViewModels.WarehousePages.Lots;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorraTra.Views.WarehousePages.Lots
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LotListPage : ContentPage
    {
        readonly LotListViewModel vm;

        public LotListPage(LotListViewModel vm, string title)
        {
            InitializeComponent();

            BackgroundImageSource = "Abstract_black_background_1920x1080.jpg";
            if (!string.IsNullOrEmpty(title))
                Title = title;

            this.vm = vm;
            BindingContext = vm;

            vm.ItemSelected += Vm_ItemSelected;
        }

        private async void Vm_ItemSelected(LotHeader lot)
        {
            // The caller handles the choice; close the list
            vm.ItemSelected -= Vm_ItemSelected;
            // The handler is removed before popping, so a repeated selection cannot pop twice.
            await Navigation.PopAsync();
        }
    }
}
