/*
 * Entry subclass that adds no members or behaviour of its own.
 */
using Xamarin.Forms;

namespace DorraTra.CustomControls
{
    public class ScannerEntry : Entry
    {
    }
}
