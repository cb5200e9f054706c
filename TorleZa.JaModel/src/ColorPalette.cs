/*
 * Names an integer color value under a numeric palette id.
 */
namespace TorleZa.JaModel
{
    public class ColorPalette
    {
        public int ColorPaletteId { get; set; }
        public string Name { get; set; }
        public int Color { get; set; }
    }
}
