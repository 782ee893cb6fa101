// Stand-in for Com.Airbnb.Xamarin.Forms.Lottie: an animation view that shows nothing.
using Xamarin.Forms;

namespace Lottie.Forms
{
    public enum RepeatMode { Reverse }

    public class AnimationView : View
    {
        public string Animation { get; set; }
        public RepeatMode RepeatMode { get; set; }
        public bool AutoPlay { get; set; }
        public float Speed { get; set; } = 1;
    }
}
