using System;
using Xamarin.Forms;

namespace Cydanor.CustomRenderer
{
    /// <summary>
    /// A menu button: an icon and a text over a background image tinted with Overlay.
    /// ImageIconButtonRenderer turns touches into the Notify calls.
    /// </summary>
    public class ImageIconButton : View
    {
        public string Text { get; set; }

        public Color Overlay { get; set; }

        public new string Background { get; set; }

        public string Icon { get; set; }

        public event EventHandler Clicked;

        public void NotifyTouchDown()
        {
            Opacity = 0.7;
        }

        public void NotifyTouchUp()
        {
            Opacity = 1;
        }

        public void NotifyClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
