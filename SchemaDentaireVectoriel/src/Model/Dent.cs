/*
 * Models one tooth, identified by a two-digit number, with flags for absence, selection and
 * selectability; its quadrant, arcade and sextant are derived from that number by integer
 * arithmetic.
 */
namespace SchemaDentaireVectoriel.Model
{
    public class Dent
    {
        public Dent()
        {}

        public bool Selectionnable { get; set; } = true;
        public int Numero
        {
            get;
            set;
        }
        public bool Absente
        {
            get;
            set;
        }
        public bool Selectionnee
        {
            get;
            set;
        }
        public int Arcade
        {
            get
            {
                // Quadrants 30 and 40 give 2, while 10, 20 and any smaller value give 1; e.g. 36 →
                // quadrant 30 → 30/10 = 3 > 2 → 2.
                return (Quadrant/10 > 2)? 2 : 1;
            }
        }
        public int Quadrant
        {
            get
            {
                // Integer division drops the unit digit: 47/10*10 = 40.
                return Numero/10 * 10;
            }
        }
        public int Sextant
        {
            get
            {
                switch (Quadrant)
                {
                    case 10:
                        // Units 4 and up go to their quadrant's own sextant; units below 4 of
                        // quadrants 10 and 20 share 4, and of 30 and 40 share 7, e.g. 13 → 4, 15 →
                        // 3, 23 → 4.
                        return (Numero%10 >= 4) ? 3 : 4; 
                    case 20:
                        return (Numero%10 >= 4) ? 5 : 4;
                    case 30:
                        return (Numero%10 >= 4) ? 6 : 7;
                    case 40:
                        return (Numero%10 >= 4) ? 8 : 7;
                }
                // Any quadrant other than 10, 20, 30 or 40 gives 0.
                return 0;
            }
        }
    }


}
