/*
 * Plain data holder with three public string fields and no behaviour or validation.
 */
using Online.Framework;


namespace InteropOW_C
{
    public class AdresseVille
    {
        public string ville;
        public string cp;
        public string region;
    }
}
