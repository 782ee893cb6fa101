/*
 * Button that is enabled only while the application's properties hold true under
 * "cameraButtonEnabled"; a missing key, a non-bool value or no running application leaves it
 * disabled.
 */
using Xamarin.Forms;

namespace DorraTra.CustomControls
{
    public class CameraButton : Button
    {
        public CameraButton()
        {
            SetIsEnabled();
        }

        /// <summary>
        /// The flag is read only when this is called, so a later change to it takes effect only
        /// after another call.
        /// </summary>
        public void SetIsEnabled()
        {
            IsEnabled = Application.Current != null
                && Application.Current.Properties.TryGetValue("cameraButtonEnabled", out var enabled)
                && enabled is bool b && b;
        }
    }
}
