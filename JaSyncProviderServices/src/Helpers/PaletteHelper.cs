/*
 * Builds a random colour packed into an int, with red in bits 16 to 23, green in bits 8 to 15 and
 * blue in bits 0 to 7. When a colour is given, each channel is averaged with it.
 */
using System;
using System.Windows.Media;

namespace JaSyncProviderServices.Helpers
{
    public static class PaletteHelper
    {
        public static int GetRandomFColor(Color? mix = null)
        {
            Random rd = new Random();
            // Next(255) returns 0 to 254, so no channel reaches 255.
            byte R = (byte)rd.Next(255), G = (byte)rd.Next(255), B = (byte)rd.Next(255);
            if (mix != null)
            {
                R = (byte)((R + mix.Value.R) / 2);
                G = (byte)((G + mix.Value.G) / 2);
                B = (byte)((B + mix.Value.B) / 2);
            }
            Color rndColor = Color.FromRgb(R, G, B);
            return (rndColor.R << 16) + (rndColor.G << 8) + rndColor.B;
        }
    }
}
