/*
 * Static entry points for appointment data. Each method opens an AdvanceAgendaBaseModel for one
 * provider's connection, performs one query or insert, and closes the model in a finally block
 * even when opening fails. A failed open is logged with the provider index, connection and status.
 */
using Business.Data.BTR;
using InteropOW_C;
using System.Collections.Generic;

namespace Business.Data.Helpers
{
    public class AppointementsModel
    {
        /// <summary>
        /// Returns the model's open slots between filterWith.Starting and filterWith.Stoping for
        /// the room, or null when the agenda cannot be opened; filterWith must not be null.
        /// </summary>
        public static List<Slot> AllOpenSlots(string strConnection, Slot filterWith, int providerIndex = 0, byte room = 0)
        {
            AdvanceAgendaBaseModel modelBtr = new AdvanceAgendaBaseModel();
            modelBtr.SetConnectionPath(strConnection, providerIndex);
            try
            {
                InteropOW_C.StatusBtr sts = modelBtr.Open(OpenModeBtr.Normal);
                if (sts == InteropOW_C.StatusBtr.InteropBtr_StsNoError)
                {
                        return modelBtr.AllOpenSlots(filterWith.Starting, filterWith.Stoping, room);
                }
                else
                    Online.Framework.OnlineLog.Error("Unable to  open Agenda data for cabinet " + providerIndex + " - " + strConnection + " : " + sts);
                return null;
            }
            finally
            {
                modelBtr.Close();
            }
        }

        public static bool Add(string strConnection, Slot slotToUse, string lastName, string firstName, string notes, ushort colors, uint cyvelixPatientFolderNumber = 0, int providerIndex = 0, string TelNumber = "")
        {
            // Rejected inputs are an empty connection, a null slot, both names empty, or a slot
            // that ends before it starts; a zero-length slot passes. No model is opened in that
            // case.
            if (string.IsNullOrEmpty(strConnection) || slotToUse == null || (string.IsNullOrEmpty(lastName) && string.IsNullOrEmpty(firstName)) || slotToUse.Stoping < slotToUse.Starting)
            {
                Online.Framework.OnlineLog.Error("Bad parameters for Agenda Add function.");
                return false;
            }
            AdvanceAgendaBaseModel modelBtr = new AdvanceAgendaBaseModel();
            modelBtr.SetConnectionPath(strConnection, providerIndex);
            try
            {
                InteropOW_C.StatusBtr sts = modelBtr.Open(OpenModeBtr.Normal);
                if (sts == InteropOW_C.StatusBtr.InteropBtr_StsNoError)
                {
                    // Duration is the slot length, e.g. 9:00 to 9:30 gives 30 minutes; the room is
                    // narrowed to sbyte for Fauteuil.
                    RV_AGENDA_M row = new RV_AGENDA_M()
                    {
                        Hour = slotToUse.Starting,
                        Duration = slotToUse.Stoping - slotToUse.Starting,
                        Fauteuil = (sbyte)slotToUse.Room,
                        nom = lastName,
                        prenom = firstName,
                        Remark = notes,
                        Fiche = cyvelixPatientFolderNumber,
                        Colors = colors,
                        PhoneNumber = TelNumber
                    };
                    return modelBtr.InsertAppointement(row, true);
                }
                else
                    Online.Framework.OnlineLog.Error("Unable to  open Agenda data for cabinet " + providerIndex + " - " + strConnection + " : " + sts);
                return false;
            }
            finally
            {
                modelBtr.Close();
            }
        }
    }
}
