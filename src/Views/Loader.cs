/*
 * A 100 by 100 spinner that plays a Lottie animation from a bundled JSON file. It starts by itself
 * and reverses direction on each repeat.
 */
using Lottie.Forms;
using Xamarin.Forms;

namespace DorraTra.Views
{
    public class Loader : ContentView
    {
        public Loader()
        {
            Content = new AnimationView
            {
                Animation = "1672-spinner.json",
                RepeatMode = RepeatMode.Reverse,
                AutoPlay = true,
                HeightRequest = 100,
                WidthRequest = 100
            };
        }
    }
}
