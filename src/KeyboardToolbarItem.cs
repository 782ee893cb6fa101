/*
 * Toolbar item captioned "Keyboard"; it carries no command of its own.
 */
using Xamarin.Forms;

namespace DorraTra
{
    public class KeyboardToolbarItem : ToolbarItem
    {
        public KeyboardToolbarItem()
        {
            Text = "Keyboard";
        }
    }
}
