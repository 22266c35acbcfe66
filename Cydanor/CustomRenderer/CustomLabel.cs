/*
 * A Label whose font follows Tipo: the setter stores the value, maps Bold and Medium to their
 * FontFactory fonts and maps anything else to the regular one.
 */
using Cydanor.Helpers;
using Xamarin.Forms;

namespace Cydanor.CustomRenderer
{
    /// <summary>
    /// A label whose Tipo picks one of the app's fonts.
    /// </summary>
    public class CustomLabel : Label
    {
        public enum Tipo_Label { Regular, Medium, Bold }

        Tipo_Label tipo;

        public CustomLabel()
        {
            // Goes through the setter so that FontFamily is set even if Tipo is never assigned.
            Tipo = Tipo_Label.Regular;
        }

        public Tipo_Label Tipo
        {
            get { return tipo; }
            set
            {
                tipo = value;
                FontFamily = value == Tipo_Label.Bold ? FontFactory.BoldFont
                    : value == Tipo_Label.Medium ? FontFactory.MediumFont
                    : FontFactory.RegularFont;
            }
        }
    }
}
