/*
 * Gathers fixed data file names as static read-only string fields; each field holds a bare file
 * name with no directory part.
 */
namespace BtrNetLib
{
    public class BtrConstant
    {
        public static readonly string FILE_CLIENTS_DAT = "Clients.dat";
        public static readonly string FILE_CLIENTS2_DAT = "Clients2.dat";
        public static readonly string FILE_CLIENTS3_DAT = "Clieindx.dat";
        public static readonly string FILE_CLIENTS4_DAT = "Clients4.dat";
        public static readonly string FILE_CLIEMUT_DAT = "Cliemut.dat";
    }
}
