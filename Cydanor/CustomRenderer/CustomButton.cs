/*
 * A Button subtype that adds no members of its own.
 */
using Xamarin.Forms;

namespace Cydanor.CustomRenderer
{
    public class CustomButton : Button
    {
    }
}
