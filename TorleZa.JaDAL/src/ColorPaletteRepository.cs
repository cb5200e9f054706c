/*
 * Reads ColorPalette rows from the database, either one row by exact name or the whole table. Each
 * call opens its own TorleZaContext and disposes it before returning. Any exception is passed to
 * JaDALManager.ProcessException and the method returns null.
 */
using TorleZa.JaModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleZa.JaDAL
{
    public class ColorPaletteRepository : IColorPaletteRepository
    {
        /// <summary>
        /// Search rdv type color
        /// </summary>
        /// <param name="colorName"></param>
        /// <returns>the color or null</returns>
        public ColorPalette GetColorByName(string colorName)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // The name must match exactly. If several rows match, the first one returned
                    // wins, and no match gives null.
                    return ctx.ColorPalettes.Where(r => r.Name == colorName).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return null;
            }
        }

        /// <summary>
        /// Get all color defined in Database
        /// </summary>
        /// <returns>a color List</returns>
        public IList<ColorPalette> GetColorPalettes()
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // An empty table yields an empty list, so a null result comes only from the
                    // catch below.
                    return ctx.ColorPalettes.Select(r => r).ToList();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return null;
            }
        }
    }
}
