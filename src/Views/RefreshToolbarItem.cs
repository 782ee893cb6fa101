/*
 * Toolbar item preset with the caption "Refresh"; the page using it attaches the Clicked handler.
 */
using Xamarin.Forms;

namespace DorraTra.Views
{
    public class RefreshToolbarItem : ToolbarItem
    {
        public RefreshToolbarItem()
        {
            Text = "Refresh";
        }
    }
}
