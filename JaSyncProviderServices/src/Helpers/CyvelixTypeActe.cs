using System;
using System.Collections.Generic;
using System.Linq;

namespace JaSyncProviderServices.Helpers
{
    /// <summary>
    /// A set of registered colours stored as a bit mask, where bit i stands for the colour with
    /// Index i.
    /// </summary>
    public class CyvelixTypeActe
    {
        private List<CyvelixColor> _colors;

        public List<CyvelixColor> Colors { get { return _colors; } private set { _colors = value; } }

        public CyvelixTypeActe()
        {
            _colors = new List<CyvelixColor>();
        }

        public CyvelixTypeActe(ushort code)
        {
            _colors = new List<CyvelixColor>();

            // A ushort is never negative, so this test always passes.
            if (code >= 0)
            {
                // Only the low bits up to the registered count (16) are read. For example, code
                // 0x0005 gives Noir and Vert.
                for (ushort i = 0; i < CyvelixColor.CyvelixRegisteredColors.Count; i++)
                {
                    if ((code & (1 << i)) != 0)
                    {
                        this._colors.Add(CyvelixColor.CyvelixRegisteredColors.ElementAt(i));
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only a colour whose Value is registered. The registered instance with that
        /// Value is stored, and a duplicate is not rejected.
        /// </summary>
        public bool AddColor(CyvelixColor color)
        {
            // Contrôle la présence de la couleur dans le tableau des couleurs répertoriées.
            var resultColor = CyvelixColor.CyvelixRegisteredColors.FirstOrDefault(c => c.Value == color.Value);

            if (resultColor != null)
            {
                this._colors.Add(resultColor);
                return true;
            }

            return false;
        }

        public ushort ToCode()
        {
            int weight = 0;
            foreach (CyvelixColor color in Colors)
            {
                // Adding rather than OR-ing means a colour added twice carries into the next bit.
                // For example, Vert twice, 4+4, reads back as Maron.
                weight = weight + (1 << color.Index);
            }

            return (ushort)weight;
        }
    }
}
