/*
 * A toolbar item whose text is the fixed, unlocalized word Add.
 */
using Xamarin.Forms;

namespace DorraTra.Views
{
    public class AddToolbarItem : ToolbarItem
    {
        public AddToolbarItem()
        {
            Text = "Add";
        }
    }
}
