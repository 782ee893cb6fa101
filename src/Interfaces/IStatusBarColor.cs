/*
 * Platform service contract for setting the status bar colour from a colour string.
 */
namespace DorraTra.Interfaces
{
    public interface IStatusBarColor
    {
        void ChangeStatusColor(string color);
    }
}
