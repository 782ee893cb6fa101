/*
 * Platform service contract for setting the navigation bar colour from a colour string.
 */
namespace DorraTra.Interfaces
{
    public interface INavigationBarColor
    {
        void ChangeNavigationColor(string color);
    }
}
