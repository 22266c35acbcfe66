/*
 * Shared colours of the app, held as static readonly fields that are built once when the class is
 * first used.
 */
using Xamarin.Forms;

namespace Cydanor.Helpers
{
    public static class ColorFactory
    {
        public static readonly Color MainRed = Color.FromRgb(226, 29, 36);
        public static readonly Color White = Color.White;
        public static readonly Color DarkGray = Color.FromRgb(64, 64, 64);
        public static readonly Color MediumGray = Color.FromRgb(128, 128, 128);
        public static readonly Color LightGray = Color.FromRgb(211, 211, 211);

        // Level colours, from easy to very hard.
        public static readonly Color Nivel_Facil = Color.FromRgb(46, 160, 67);
        public static readonly Color Nivel_Intermedio = Color.FromRgb(240, 160, 0);
        /// <summary>
        /// Static initializers run in textual order, so MainRed must stay declared above this line
        /// for the hard level to copy its value.
        /// </summary>
        public static readonly Color Nivel_Dificil = MainRed;
        public static readonly Color Nivel_MuitoDificil = Color.Black;
    }
}
