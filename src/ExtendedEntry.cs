/*
 * Entry that leaves showing and hiding the soft keyboard to the platform by raising one of two
 * events. ToggleKeyboard chooses which event to raise from the keyboard service that App exposes.
 */
using System;
using DorraTra.Interfaces;
using Xamarin.Forms;

namespace DorraTra
{
    public class ExtendedEntry : Entry
    {
        /// <summary>
        /// Bindable so XAML can set it; it defaults to true, and nothing in this class reads it.
        /// </summary>
        public static readonly BindableProperty ShowVirtualKeyboardOnFocusProperty =
            BindableProperty.Create(nameof(ShowVirtualKeyboardOnFocus), typeof(bool), typeof(ExtendedEntry), true);

        public bool ShowVirtualKeyboardOnFocus
        {
            get => (bool)GetValue(ShowVirtualKeyboardOnFocusProperty);
            set => SetValue(ShowVirtualKeyboardOnFocusProperty, value);
        }

        // Raised for the platform, which shows or hides the soft keyboard.
        public event EventHandler ShowKeyboardRequested;
        public event EventHandler HideKeyboardRequested;

        public void ShowKeyboard()
        {
            // Nothing happens when no handler is attached.
            ShowKeyboardRequested?.Invoke(this, EventArgs.Empty);
        }

        public void HideKeyboard()
        {
            HideKeyboardRequested?.Invoke(this, EventArgs.Empty);
        }

        public void ToggleKeyboard()
        {
            // Casts Application.Current to App, so this works only once this app is running.
            if (((App)Application.Current).Softwarekeyboardservice.IsKeyboardVisible)
            {
                HideKeyboard();
            }
            else
            {
                ShowKeyboard();
            }
        }
    }
}
