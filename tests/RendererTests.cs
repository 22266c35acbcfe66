/*
 * Checks that the renderer registered for ImageIconButton raises Clicked only for a touch-down
 * followed by a touch-up, and not for a lone touch-up.
 */
using System;
using Android.Views;
using Cydanor.CustomRenderer;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Cydanor.Tests
{
    public class RendererTests
    {
        [Fact]
        public void ImageIconButtonClicksOnlyForADownThenAnUp()
        {
            using (var s = new PhoneSession())
            {
                var button = new ImageIconButton { Text = "Ride" };
                var clicks = 0;
                button.Clicked += (o, e) => clicks++;
                // The renderer type comes from the Xamarin.Forms registrar, so the test covers
                // whichever renderer is registered for ImageIconButton; it is built with its
                // parameterless constructor and then given the button as its element.
                var renderer = (View)Activator.CreateInstance(Registrar.Registered.GetHandlerType(typeof(ImageIconButton)));
                ((IVisualElementRenderer)renderer).SetElement(button);

                renderer.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up));
                Assert.Equal(0, clicks);

                renderer.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down));
                renderer.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up));
                Assert.Equal(1, clicks);
            }
        }
    }
}
