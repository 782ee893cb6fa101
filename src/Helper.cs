/*
 * Gives a short 50 ms vibration as feedback for a button press.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DorraTra
{
    public static class Helper
    {
        public static Task VibrateButtonClick(object sender)
        {
            // Any exception from Vibrate is swallowed so the click still goes ahead; the returned
            // task is always already complete.
            try
            {
                Vibration.Vibrate(TimeSpan.FromMilliseconds(50));
            }
            catch (Exception) { }

            return Task.CompletedTask;
        }
    }
}
