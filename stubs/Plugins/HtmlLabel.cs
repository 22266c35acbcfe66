// Stand-in for Plugin.HtmlLabel (not served here): a plain Label; its Text keeps the HTML.
namespace Plugin.HtmlLabel
{
    public class HtmlLabel : Xamarin.Forms.Label
    {
    }
}
