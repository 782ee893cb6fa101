/*
 * The same tile with a fully transparent background instead of the default tint.
 */
using Xamarin.Forms;

namespace DorraTra.Views
{
    public class OverviewViewTileAllTransparent : OverviewViewTile
    {
        public OverviewViewTileAllTransparent() : base(Color.Transparent)
        {
        }
    }
}
