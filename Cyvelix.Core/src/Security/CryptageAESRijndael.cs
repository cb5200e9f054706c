/*
 * Encrypts a string with RC2 under a freshly generated key and IV, and decrypts it back. Code
 * encrypts a 4-byte length prefix followed by the UTF-8 text, and returns the key and IV through
 * its ref parameters. CryptePsw joins key, IV and ciphertext into one array, which is the layout
 * Décode splits apart. Décode then decrypts and cuts the text back to the stored length, so output
 * of Code alone is not valid input for Décode.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Cyvelix.Core.Security
{
    /// <summary>
    /// Crypto service using RC2 algorithm
    /// </summary>
    public static class CryptageAESRijndael
    {
        /// <summary>
        /// These lengths fix the shared layout: 16 key bytes, then 8 IV bytes, then ciphertext
        /// whose plaintext begins with a 4-byte length.
        /// </summary>
        static int LONGUEUR_CLE = 16;
        static int LONGUEUR_SCRAMBLE = 8;
        static int LONGUEUR_TAILLE = 4;

        public static byte[] Code(string s, ref byte[] byClé, ref byte[] byScramble)
        {
            UTF8Encoding uEncoder = new UTF8Encoding();
            RC2CryptoServiceProvider engine = new RC2CryptoServiceProvider();
            System.IO.MemoryStream ms;
            CryptoStream csCrypt;
            byte[] byBuffer, bySortie;

            byBuffer = uEncoder.GetBytes(s);

            byClé = new byte[LONGUEUR_CLE];
            byScramble = new byte[LONGUEUR_SCRAMBLE];
            // Both arrays are replaced by the engine's generated key and IV, so each call uses new
            // values and the caller must keep them to decrypt.
            GénèreClés(ref byClé, ref byScramble);

            //Effectue le cryptage
            ICryptoTransform encrypteur = engine.CreateEncryptor(byClé, byScramble);
            ms = new MemoryStream();
            csCrypt = new CryptoStream(ms, encrypteur, CryptoStreamMode.Write);

            byte[] tailleChaine = new byte[LONGUEUR_TAILLE];
            // Stores the character count, not the UTF-8 byte count, little-endian; for example,
            // 300 gives 2C 01 00 00.
            tailleChaine[0] = (byte)(s.Length & 0xFF);
            tailleChaine[1] = (byte)((s.Length >> 8) & 0xFF);
            tailleChaine[2] = (byte)((s.Length >> 16) & 0xFF);
            tailleChaine[3] = (byte)((s.Length >> 24) & 0xFF);

            csCrypt.Write(tailleChaine, 0, LONGUEUR_TAILLE);
            csCrypt.Write(byBuffer, 0, byBuffer.Length);
            // FlushFinalBlock pads and writes the last block; without it ms would lack the tail of
            // the ciphertext.
            csCrypt.FlushFinalBlock();
            bySortie = ms.ToArray();

            return bySortie;
        }

        public static string Décode(byte[] byCodé)
        {
            UTF8Encoding uEncoder = new UTF8Encoding();
            RC2CryptoServiceProvider engine = new RC2CryptoServiceProvider();
            System.IO.MemoryStream ms, ms2;
            CryptoStream csCrypt;
            byte[] byBuffer;
            byte[] byEntrée = byCodé;
            byte[] byClé = new byte[LONGUEUR_CLE];
            byte[] byScramble = new byte[LONGUEUR_SCRAMBLE];


            ms = new MemoryStream(byEntrée);
            ms.Read(byClé, 0, byClé.Length);
            ms.Read(byScramble, 0, byScramble.Length);
            // Everything after key and IV is ciphertext; an input shorter than 24 bytes gives a
            // negative size and the allocation throws.
            byBuffer = new byte[byEntrée.Length - (LONGUEUR_CLE + LONGUEUR_SCRAMBLE)];
            ms.Read(byBuffer, 0, byBuffer.Length);
            ms2 = new MemoryStream(byBuffer);


            ICryptoTransform decryptEngine = engine.CreateDecryptor(byClé, byScramble);
            csCrypt = new CryptoStream(ms2, decryptEngine, CryptoStreamMode.Read);
            byte[] byChaineLen = new byte[LONGUEUR_TAILLE];
            // For "abc", the plaintext is 7 bytes padded to one 8-byte block, so byBuffer is 8 and
            // this array is 4. It receives "abc" plus one unused zero byte.
            byte[] byDEntrée = new byte[byBuffer.Length - LONGUEUR_TAILLE];
            csCrypt.Read(byChaineLen, 0, LONGUEUR_TAILLE);
            csCrypt.Read(byDEntrée, 0, byDEntrée.Length);
            int nLongueurChaine = byChaineLen[0] |
            (byChaineLen[1] << 8) |
            (byChaineLen[2] << 16) |
            (byChaineLen[3] << 24);

            string str = uEncoder.GetString(byDEntrée);
            // The cut drops trailing characters decoded from unused zero bytes, so "abc\0" becomes
            // "abc".
            return str.Substring(0, nLongueurChaine);
        }

        /// <summary>
        /// Returns false on any exception thrown inside the try, and bPsw keeps its previous value.
        /// </summary>
        public static bool CryptePsw(string sPsw, ref byte[] bPsw)
        {
            try
            {
                byte[] bCle = null, bScramble = null;
                byte[] byCode = Code(sPsw, ref bCle, ref bScramble);
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                ms.Write(bCle, 0, bCle.Length);
                ms.Write(bScramble, 0, bScramble.Length);
                ms.Write(byCode, 0, byCode.Length);
                bPsw = ms.ToArray();
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static void GénèreClés(ref byte[] byClé, ref byte[] byScramble)
        {
            RC2CryptoServiceProvider engine = new RC2CryptoServiceProvider();
            engine.GenerateIV();
            byScramble = engine.IV;
            engine.GenerateKey();
            byClé = engine.Key;
            return;
        }
    }
}
