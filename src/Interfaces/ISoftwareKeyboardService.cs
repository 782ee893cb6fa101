/*
 * Platform service that reports whether the soft keyboard is showing; App resolves it for
 * ExtendedEntry.
 */
namespace DorraTra.Interfaces
{
    public interface ISoftwareKeyboardService
    {
        bool IsKeyboardVisible { get; }
    }
}
