/*
 * Builds a CabinetDentaireV3 by reading two fixed-layout binary files directly with BinaryReader
 * and marshalling each block into an interop struct. FILE_CONST_DAT holds a common block followed
 * by one cabinet block per practitioner, with the count taken from CabinetCommun.NombreCabinets.
 * FILE_CONST2_DAT holds a header, which is skipped, then one block per practitioner in the same
 * order, matched by position. The cabinet details record is then added from
 * BtrNetDALManager.CabDetailsRepo. Any failure along the way yields null instead of an exception,
 * and the write members throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using BtrNetLib;
using BtrNetLib.Converter;
using BtrNetModel.EntitiesV3;
using BtrNetLib.Interop;
using BtrNetDAL.BtrNetException;
using BtrNetDAL.Logging;
using BtrNetDAL.Interfaces;

namespace BtrNetDAL.Repository
{
    public class CabinetRepository : IGenericDataRepository<CabinetDentaireV3>
    {
        private static readonly ILog Logger = LogProvider.GetCurrentClassLogger();

        internal CabinetRepository()
        {
        }

        public CabinetDentaireV3 GetCabinet()
        {
            // This is the only check that throws; getCabinet itself reports every failure as null.
            if (!BtrNetDALManager.IsInit)
            {
                throw new DALNotInitializeException("Erreur sur GetCabinet");
            }
            return getCabinet();
        }

        public bool Add(CabinetDentaireV3 item)
        {
            throw new NotImplementedException();
        }

        public bool Remove(CabinetDentaireV3 item)
        {
            throw new NotImplementedException();
        }

        public bool Update(CabinetDentaireV3 item)
        {
            throw new NotImplementedException();
        }

        private CabinetDentaireV3 getCabinet()
        {
            // Declared outside the try so the catch block can free a handle that is still pinned
            // when marshalling or conversion throws.
            GCHandle gcHandle = new GCHandle();
            CabinetDentaireV3 cabinetComplet = new CabinetDentaireV3();
            cabinetComplet.CabinetCommun = null;
            cabinetComplet.Praticiens = new List<PraticienV3>();
            cabinetComplet.CabinetDetails = null;

            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(BtrNetDALManager.FILE_CONST_DAT)))
                {
                    // lecture infos commune cabinet
                    int sizeCommun = Marshal.SizeOf(default(InteropBtrieve.constWCommun));
                    int sizeCabinet = Marshal.SizeOf(default(InteropBtrieve.constWCabinet));

                    // The bytes are pinned so their address stays fixed while PtrToStructure
                    // copies them into the struct, and the handle is freed right after conversion.
                    // If constWCommun marshals to N bytes, exactly N bytes are read, which leaves
                    // the reader at the first cabinet block.
                    gcHandle = GCHandle.Alloc(reader.ReadBytes(sizeCommun), GCHandleType.Pinned);

                    InteropBtrieve.constWCommun cabinetCommun = (InteropBtrieve.constWCommun)InteropBtrieve.PtrToStructure(
                                                                                              gcHandle.AddrOfPinnedObject(),
                                                                                              typeof(InteropBtrieve.constWCommun));

                    cabinetComplet.CabinetCommun = BtrHelper.ConversionBtrToNet<InteropBtrieve.constWCommun, CabinetCommunV3>(cabinetCommun);
                    gcHandle.Free();

                    // A null conversion stops the whole read, and the method returns null rather
                    // than a partly built cabinet.
                    if (cabinetComplet.CabinetCommun == null)
                    {
                        Logger.Error($"Impossivle de créer l'objet 'CabinetCommunV3' erreur sur lecture fichier : {BtrNetDALManager.FILE_CONST_DAT}");
                        return null;
                    }
                    
                    // The loop count comes from the file's own common block. With NombreCabinets =
                    // 3, exactly three cabinet blocks are read and three practitioners are added,
                    // in file order.
                    for (int i = 0; i < cabinetComplet.CabinetCommun.NombreCabinets; i++)
                    {
                        gcHandle = GCHandle.Alloc(reader.ReadBytes(sizeCabinet), GCHandleType.Pinned);
                        InteropBtrieve.constWCabinet cabinet = (InteropBtrieve.constWCabinet)InteropBtrieve.PtrToStructure(
                                                                                              gcHandle.AddrOfPinnedObject(),
                                                                                              typeof(InteropBtrieve.constWCabinet));
                        PratWV3 w = BtrHelper.ConversionBtrToNet<InteropBtrieve.constWCabinet, PratWV3>(cabinet);
                        gcHandle.Free();

                        if (w != null)
                        {
                            var p = new PraticienV3();
                            p.PratWV3 = w;
                            cabinetComplet.Praticiens.Add(p);
                        }
                        else
                        {
                            Logger.Error($"Impossivle de créer l'objet 'PratWV3' pour le praticien {i}");
                            return null;
                        }
                    }
                }

                using (BinaryReader reader = new BinaryReader(File.OpenRead(BtrNetDALManager.FILE_CONST2_DAT)))
                {
                    int sizeEntete = Marshal.SizeOf(default(InteropBtrieve.constW2Entete));
                    int sizeCabinet = Marshal.SizeOf(default(InteropBtrieve.constW2Cabinet));
                    // passe l'entete de la table
                    reader.ReadBytes(sizeEntete);

                    // The second file is read once for each practitioner already built, so block i
                    // of FILE_CONST2_DAT completes Praticiens[i]; its header is skipped and not
                    // used for the count.
                    for (int i = 0; i < cabinetComplet.Praticiens.Count; i++)
                    {
                        gcHandle = GCHandle.Alloc(reader.ReadBytes(sizeCabinet), GCHandleType.Pinned);
                        InteropBtrieve.constW2Cabinet cabinet = (InteropBtrieve.constW2Cabinet)InteropBtrieve.PtrToStructure(
                                                                                              gcHandle.AddrOfPinnedObject(),
                                                                                              typeof(InteropBtrieve.constW2Cabinet));
                        PratW2V3 pw2 = BtrHelper.ConversionBtrToNet<InteropBtrieve.constW2Cabinet, PratW2V3>(cabinet);
                        gcHandle.Free();

                        if (pw2 != null)
                        {
                            cabinetComplet.Praticiens[i].PratW2V3 = pw2;
                        }
                        else
                        {
                            Logger.Error($"Impossible de créer l'objet 'PratW2V3' pour le praticien {i}");
                            return null;
                        }
                    }
                }

                // rajout des CabinetDetails
                try
                {
                    // A failure here is swallowed. The cabinet is still returned with
                    // CabinetDetails left null, whether the lookup threw or found no record.
                    cabinetComplet.CabinetDetails = BtrNetDALManager.CabDetailsRepo.GetCabinetDetails();

                }
                catch
                {
                    cabinetComplet.CabinetDetails = null;
                }

                return cabinetComplet;
            }
            catch (Exception e)
            {
                Logger.ErrorException("Erreur sur la getCabinet", e);

                // Free resets the handle, so IsAllocated is true only when an exception came
                // between Alloc and Free; this check prevents freeing the same handle twice.
                if (gcHandle.IsAllocated)
                {
                    gcHandle.Free();
                }

                return null;
            }
        }
    }
}
