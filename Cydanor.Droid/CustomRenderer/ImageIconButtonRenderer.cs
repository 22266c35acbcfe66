/*
 * Turns raw Android touches on an image button view into the shared control's touch-down, touch-up
 * and clicked notifications. A press flag links a Down to the next Up, so a click is raised only
 * when the release follows a press this renderer saw.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;

using Android.Views.InputMethods;

using Plugin.CurrentActivity;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Cydanor.CustomRenderer;
using Cydanor.Droid.CustomRenderer;

[assembly: ExportRenderer(typeof(ImageIconButton), typeof(ImageIconButtonRenderer))]
namespace Cydanor.Droid.CustomRenderer
{
    public class ImageIconButtonRenderer : VisualElementRenderer<Xamarin.Forms.View>
    {

        /// <summary>
        /// Set on Down and cleared on every Up. Moves and cancels leave it unchanged.
        /// </summary>
        Boolean clicked;

        public ImageIconButtonRenderer()
            : base(global::Android.App.Application.Context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);

            // Touch is hooked once, and the handler reads the current element, so a changed element
            // gets the clicks and a cleared one gets none.
            this.Touch -= OnTouch;
            if (e.NewElement != null)
                this.Touch += OnTouch;
        }

        void OnTouch(object sender, TouchEventArgs args)
        {
            ImageIconButton imageIconButton = Element as ImageIconButton;

            // Masking removes the pointer index bits, so secondary-pointer events do not match
            // Down or Up.
            switch (args.Event.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Down:

                    clicked = true;
                    imageIconButton.NotifyTouchDown();

                    break;

                case MotionEventActions.Up:

                    imageIconButton.NotifyTouchUp();

                    // An Up without a recorded Down, such as one whose Down went to another view,
                    // reports the release but not a click.
                    if (clicked)
                    {
                        imageIconButton.NotifyClicked();
                    }

                    clicked = false;

                    break;

                default:

                    break;

            }
        }
    }
}
