/*
 * Moves the extra client fields between the typed properties of a Client2V3 and the byte block
 * ArrayData where they are stored with variable layout. The block opens with a table of 4-byte
 * slots, one per field index: a little-endian 16-bit position, then a little-endian 16-bit length.
 * A stored position maps to ArrayData index position − 716. GetDataZoneVariable reads every slot
 * into its property, and SetDataZoneVariable writes them back, placing each field right after the
 * one before it. Strings are kept as ANSI bytes with a trailing zero counted in the length. The
 * rights periods and care-path data are kept as the raw bytes of marshalled interop structs,
 * converted through BtrHelper.
 */
using BtrNetLib.Interop;
using BtrNetModel;
using BtrNetModel.EntitiesV3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace BtrNetLib
{
    /// <summary>
    /// Holds no state of its own; every method reads or rewrites the ArrayData and properties of
    /// the Client2V3 it is given.
    /// </summary>
    public static class ClientZoneVariable
    {
        
        #region Convert zone variable

        /// <summary>
        /// GetDataZoneVariable
        /// </summary>
        /// <param name="cli"></param>
	    //  Peuple les nouveaux champs de la Net, par rapport a la zone variable 
	    //  Les datas en zone variable non existantes en variables Net, doivent etre passées directement dans la zone variable 
	    // aux fonction l'utilisant lors de l lecture du client 
        public static void GetDataZoneVariable(Client2V3 cli)
        {
            // A null client is ignored. For a client that has fewer extra fields than a given
            // index, the helpers return null, so that property is overwritten with null rather
            // than left as it was.
            if (cli == null)
                return;

            #region String
            // Each property is overwritten with what its slot yields, so a field absent from the
            // record, or stored with length zero, becomes null.
            cli.AT1 = GetDataString(cli, ChampVariable.AT1);
            cli.AT2 = GetDataString(cli, ChampVariable.AT2);
            cli.ALD1 = GetDataString(cli, ChampVariable.ALD1);
            cli.ALD2 = GetDataString(cli, ChampVariable.ALD2);
            cli.GENERAL1 = GetDataString(cli, ChampVariable.GENERAL1);
            cli.GENERAL2 = GetDataString(cli, ChampVariable.GENERAL2);
            cli.Caisse = GetDataString(cli, ChampVariable.Caisse);
            // The rights periods are decoded from a marshalled struct, not from a string.
            cli.PeriodeDroits = GetDataPeriodeDroits(cli, ChampVariable.PeriodeDroits);
            cli.NomdeJeuneFille = GetDataString(cli, ChampVariable.NomdeJeuneFille);
            cli.TauxSesamSansVital = GetDataString(cli, ChampVariable.TauxSesamSansVital);
            cli.Tel3 = GetDataString(cli, ChampVariable.Tel3);
            cli.Email = GetDataString(cli, ChampVariable.Email);
            cli.ParcoursDeSoin = GetDataPds(cli, ChampVariable.Parcours);

            #endregion
            
        }

        /// <summary>
        /// SetDataZoneVariable
        /// </summary>
        /// <param name="cli"></param>
	    //  Peuple les champs de la zone variable avec les nouveaux champs Net
        public static void SetDataZoneVariable(Client2V3 cli)
        {
            // A null rights period or care path is replaced on the client itself by an empty
            // object with empty lists. It is then still written as a full struct record, and the
            // client keeps these new objects afterwards.
            if (cli.PeriodeDroits == null)
            {
                cli.PeriodeDroits = new PeriodeDroitsV3();
                cli.PeriodeDroits.ListePeriodeDroitsAMC = new List<DatePeriodeV3>();
                cli.PeriodeDroits.ListePeriodeDroitsAMO = new List<DatePeriodeV3>();
                cli.PeriodeDroits.ListePeriodeDroitsCouv = new List<CouverturePeriodeV3>();
            }
            if (cli.ParcoursDeSoin == null)
            {
                cli.ParcoursDeSoin = new SituationPdsV3();
                cli.ParcoursDeSoin.MedecinTraitant = new IdentPraticienV3();
            }
            // Each call places its field right after the slot of index − 1 as that slot stands at
            // that moment. The final layout therefore depends on the order of these calls and on
            // earlier calls having already updated their slots.
            SetDataString(cli, ChampVariable.AT1, cli.AT1);
            SetDataString(cli, ChampVariable.AT2, cli.AT2);
            SetDataString(cli, ChampVariable.ALD1, cli.ALD1);
            SetDataString(cli, ChampVariable.ALD2, cli.ALD2);
            SetDataString(cli, ChampVariable.GENERAL1, cli.GENERAL1);
            SetDataString(cli, ChampVariable.GENERAL2, cli.GENERAL2);
            SetDataString(cli, ChampVariable.Caisse, cli.Caisse);
            SetDataPeriodeDroits(cli, ChampVariable.PeriodeDroits, cli.PeriodeDroits);
            SetDataString(cli, ChampVariable.NomdeJeuneFille, cli.NomdeJeuneFille);
            SetDataString(cli, ChampVariable.TauxSesamSansVital, cli.TauxSesamSansVital);
            SetDataString(cli, ChampVariable.Tel3, cli.Tel3);
            SetDataString(cli, ChampVariable.Email, cli.Email);
            SetDataPds(cli, ChampVariable.Parcours, cli.ParcoursDeSoin);
        }

        /// <summary>
        /// GetDataString
        /// </summary>
        /// <param name="cli"></param>
        /// <param name="ch"></param>
        /// <returns></returns>
        private static string GetDataString(Client2V3 cli, ChampVariable ch)
        {
            // The enum value is the field's slot number; the slot's 4 bytes start at index × 4.
            var index = (short)ch;

            // NombreChampsSupp is the number of slots present: index 3 needs at least 4, otherwise
            // the field is absent and null is returned.
            if (cli.NombreChampsSupp < index + 1)
                return null;

            // Little-endian decoding: bytes 0x10 and 0x03 give 16 + 3 × 256 = 784, which is read
            // from ArrayData at 784 − 716 = 68.
            var iPos = cli.ArrayData[index * (4) + 0] + (cli.ArrayData[index * (4) + 1] * 256);
            var iLen = cli.ArrayData[index * (4) + 2] + (cli.ArrayData[index * (4) + 3] * 256);

            // The stored length counts the trailing zero, so iLen − 1 bytes are decoded. A length
            // of 1 gives an empty string and a length of 0 gives null.
            if (iLen > 0)
            {
                return InteropBtrieve.Ansi.GetString(cli.ArrayData.ToArray(), iPos - 716, iLen - 1);
            }

            return null;
        }

        /// <summary>
        /// GetDataPeriodeDroits
        /// </summary>
        /// <param name="cli"></param>
        /// <param name="ch"></param>
        /// <returns></returns>
        private static PeriodeDroitsV3 GetDataPeriodeDroits(Client2V3 cli, ChampVariable ch)
        {
            var index = (short)ch;

            if (cli.NombreChampsSupp < index + 1)
                return null;

            var iPos = cli.ArrayData[index * (4) + 0] + (cli.ArrayData[index * (4) + 1] * 256);
            var iLen = cli.ArrayData[index * (4) + 2] + (cli.ArrayData[index * (4) + 3] * 256);

            if (iLen > 0)
            {
                // The stored bytes are copied into unmanaged memory sized for the struct and
                // marshalled back. Copying at most min(iLen, structSize) keeps a record longer
                // than the struct from overrunning the buffer.
                var structSize = Marshal.SizeOf(default(InteropBtrieve.btrPeriodeDroit));
                IntPtr ptr = Marshal.AllocHGlobal(structSize);
                Marshal.Copy(cli.ArrayData.ToArray(), iPos - 716, ptr, Math.Min(iLen, structSize));
                // The struct is read from the pointer and converted before the buffer is freed on
                // the next line.
                var dataRes = BtrHelper.ConversionBtrToNet<InteropBtrieve.btrPeriodeDroit, PeriodeDroitsV3>((InteropBtrieve.btrPeriodeDroit)InteropBtrieve.PtrToStructure(ptr, typeof(InteropBtrieve.btrPeriodeDroit)));
                Marshal.FreeHGlobal(ptr);
                return dataRes;
            }

            return null;
        }

        /// <summary>
        /// GetDataPds
        /// </summary>
        /// <param name="cli"></param>
        /// <param name="ch"></param>
        /// <returns></returns>
        private static SituationPdsV3 GetDataPds(Client2V3 cli, ChampVariable ch)
        {
            var index = (short)ch;

            if (cli.NombreChampsSupp < index + 1)
                return null;

            var iPos = cli.ArrayData[index * (4) + 0] + (cli.ArrayData[index * (4) + 1] * 256);
            var iLen = cli.ArrayData[index * (4) + 2] + (cli.ArrayData[index * (4) + 3] * 256);

            if (iLen > 0)
            {
                // Same decoding as for the rights periods, using the size of the care-path struct.
                var structSize = Marshal.SizeOf(default(InteropBtrieve.btrSitParcours));
                IntPtr ptr = Marshal.AllocHGlobal(structSize);
                Marshal.Copy(cli.ArrayData.ToArray(), iPos - 716, ptr, Math.Min(iLen, structSize));
                var dataRes = BtrHelper.ConversionBtrToNet<InteropBtrieve.btrSitParcours, SituationPdsV3>((InteropBtrieve.btrSitParcours)InteropBtrieve.PtrToStructure(ptr, typeof(InteropBtrieve.btrSitParcours)));
                Marshal.FreeHGlobal(ptr);
                return dataRes;
            }

            return null;
        }

        /// <summary>
        /// SetDataString
        /// </summary>
        /// <param name="cli"></param>
        /// <param name="ch"></param>
        /// <param name="data"></param>
        private static void SetDataString(Client2V3 cli, ChampVariable ch, string data)
        {
            var index = (short)ch;

            if (cli.NombreChampsSupp < index + 1)
                return;

            // Slot 0 starts at position 768, which is ArrayData index 52. Any later slot starts
            // where slot index − 1 ends (position plus length), so a field with length 0 takes no
            // room.
            var iPos = 768;
            var iPrevLen = 0;

            if (index > 0)
            {
                iPos = cli.ArrayData[(index - 1) * (4) + 0] + (cli.ArrayData[(index - 1) * (4) + 1] * 256);
                iPrevLen = cli.ArrayData[(index - 1) * (4) + 2] + (cli.ArrayData[(index - 1) * (4) + 3] * 256);
                iPos = iPos + iPrevLen;
            }

            // Writes the low byte, then the high byte. The byte casts keep only 16 bits, so
            // positions and lengths are limited to 65535.
            cli.ArrayData[index * 4 + 0] = (byte)(iPos & 0xff);
            cli.ArrayData[index * 4 + 1] = (byte)(iPos / 256);

            // The length is the ANSI bytes plus one for the terminating zero: "Paris" gives 5
            // bytes and length 6. Null gives length 0 and writes no bytes, which GetDataString
            // reads back as null. An empty string gives length 1 and reads back as empty.
            var tmpData = data == null ? null : InteropBtrieve.Ansi.GetBytes(data);
            var iLen = data == null ? 0 : tmpData.Length + 1;

            cli.ArrayData[index * 4 + 2] = (byte)(iLen & 0xff);
            cli.ArrayData[index * 4 + 3] = (byte)(iLen / 256);

            if (iLen > 0)
            {
                // Copies the text bytes, then writes the zero at the last counted position. All
                // writes go into ArrayData, which must already be large enough to hold them.
                for (int i = 0; i < iLen - 1; i++)
                {
                    cli.ArrayData[iPos - 716 + i] = tmpData[i];
                }
                cli.ArrayData[iPos - 716 + iLen - 1] = (byte)'\0';
            }
        }

        /// <summary>
        /// SetDataPeriodeDroits
        /// </summary>
        /// <param name="cli"></param>
        /// <param name="ch"></param>
        /// <param name="data"></param>
        private static void SetDataPeriodeDroits(Client2V3 cli, ChampVariable ch, PeriodeDroitsV3 data)
        {
            var index = (short)ch;

            if (cli.NombreChampsSupp < index + 1)
                return;

            var iPos = 768;
            var iPrevLen = 0;

            if (index > 0)
            {
                iPos = cli.ArrayData[(index - 1) * (4) + 0] + (cli.ArrayData[(index - 1) * (4) + 1] * 256);
                iPrevLen = cli.ArrayData[(index - 1) * (4) + 2] + (cli.ArrayData[(index - 1) * (4) + 3] * 256);
                iPos = iPos + iPrevLen;
            }

            // The object is converted to its interop struct. The record length is the struct's
            // marshalled size, which is fixed for the type whatever the object holds.
            var tmpData = BtrHelper.ConversionNetToBtr<PeriodeDroitsV3, InteropBtrieve.btrPeriodeDroit>( data );

            cli.ArrayData[index * 4 + 0] = (byte)(iPos & 0xff);
            cli.ArrayData[index * 4 + 1] = (byte)(iPos / 256);

            var iLen = System.Runtime.InteropServices.Marshal.SizeOf(tmpData);

            cli.ArrayData[index * 4 + 2] = (byte)(iLen & 0xff);
            cli.ArrayData[index * 4 + 3] = (byte)(iLen / 256);

            // Serialises the struct through an unmanaged buffer into a managed byte array, then
            // copies that array into ArrayData at the computed offset.
            Byte[] arrayByte = new Byte[iLen];
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(iLen);
            InteropBtrieve.StructureToPtr(tmpData, ptr);
            System.Runtime.InteropServices.Marshal.Copy(ptr, arrayByte, 0, iLen);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);

            for (int i = 0; i < iLen; i++)
            {
                cli.ArrayData[iPos - 716 + i] = arrayByte[i];
            }
        }

        /// <summary>
        /// SetDataPds
        /// </summary>
        /// <param name="cli"></param>
        /// <param name="ch"></param>
        /// <param name="data"></param>
        private static void SetDataPds(Client2V3 cli, ChampVariable ch, SituationPdsV3 data)
        {
            var index = (short)ch;

            if (cli.NombreChampsSupp < index + 1)
                return;

            var iPos = 768;
            var iPrevLen = 0;

            if (index > 0)
            {
                iPos = cli.ArrayData[(index - 1) * (4) + 0] + (cli.ArrayData[(index - 1) * (4) + 1] * 256);
                iPrevLen = cli.ArrayData[(index - 1) * (4) + 2] + (cli.ArrayData[(index - 1) * (4) + 3] * 256);
                iPos = iPos + iPrevLen;
            }

            // Same layout steps as SetDataPeriodeDroits, using the care-path struct.
            var tmpData = BtrHelper.ConversionNetToBtr<SituationPdsV3, InteropBtrieve.btrSitParcours>( data );

            cli.ArrayData[index * 4 + 0] = (byte)(iPos & 0xff);
            cli.ArrayData[index * 4 + 1] = (byte)(iPos / 256);

            var iLen = System.Runtime.InteropServices.Marshal.SizeOf(tmpData);

            cli.ArrayData[index * 4 + 2] = (byte)(iLen & 0xff);
            cli.ArrayData[index * 4 + 3] = (byte)(iLen / 256);

            Byte[] arrayByte = new Byte[iLen];
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(iLen);
            InteropBtrieve.StructureToPtr(tmpData, ptr);
            System.Runtime.InteropServices.Marshal.Copy(ptr, arrayByte, 0, iLen);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);

            for (int i = 0; i < iLen; i++)
            {
                cli.ArrayData[iPos - 716 + i] = arrayByte[i];
            }
        }

        #endregion
    }
}
