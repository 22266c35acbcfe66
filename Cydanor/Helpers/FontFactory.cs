namespace Cydanor.Helpers
{
    /// <summary>
    /// Android system font families; no font files ship with the app.
    /// </summary>
    public static class FontFactory
    {
        public static readonly string RegularFont = "sans-serif";
        public static readonly string MediumFont = "sans-serif-medium";
        public static readonly string BoldFont = "sans-serif-black";
    }
}
