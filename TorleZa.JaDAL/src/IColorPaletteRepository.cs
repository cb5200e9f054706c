/*
 * Read access to colour palette entries, fetched singly by name or all together.
 */
using System.Collections.Generic;
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface IColorPaletteRepository
    {
        ColorPalette GetColorByName(string colorName);
        IList<ColorPalette> GetColorPalettes();
    }
}
