/*
 * Converts scheduling and patient data read from the practice files into the JSON model types.
 * Slots are grouped into one Date per day, ConversionListAddreason can then add reason ids to
 * those slots, and two mappers build Patient objects. The methods are static and share no state.
 * ConversionListAddreason parses each Date's day string back into a DateTime, so it expects the
 * yyyy-MM-dd strings that the grouping writes.
 */
namespace ManagerDAL.Converters
{
    using Business.Data;
    using Business.Data.Helpers;
    using InteropOW_C;
    using JsonModel;
    using Cyvelix.Core.Diagnostic;
    using ManagerDAL.Manager;
    using System;
    using System.Collections.Generic;

    public class ConverterObjBtrieve
    {
        /// <summary>
        /// Groups consecutive slots that share the day of Starting into one Date and keeps only
        /// each slot's time of day, e.g. 09:30 becomes "09:30:00". Input should be ordered by
        /// start: days A, A, B give two Dates, but A, B, A give three.
        /// </summary>
        public static List<Date> ConversionListBtrieveForListPointData(List<Business.Data.Helpers.Slot> slots,bool IfPatientExist)
        {
            var date = new Date(false);
            var listDateFinal = new List<Date>();
            foreach (var slot in slots)
            {
                try
                {
                    if (date.date == null)
                    {
                        date = new Date(IfPatientExist);
                        date.slots = new List<JsonModel.Slot>();
                        date.date = slot.Starting.Date.ToString("yyyy-MM-dd");
                        date.slots.Add(new JsonModel.Slot(slot.Starting.TimeOfDay.ToString(), slot.Stoping.TimeOfDay.ToString()));
                    }
                    else
                    {
                        if (date.date != slot.Starting.Date.ToString("yyyy-MM-dd"))
                        {
                            listDateFinal.Add(date);
                            date = new Date(IfPatientExist);
                            date.slots = new List<JsonModel.Slot>();
                            date.date = slot.Starting.Date.ToString("yyyy-MM-dd");
                            date.slots.Add(new JsonModel.Slot(slot.Starting.TimeOfDay.ToString(), slot.Stoping.TimeOfDay.ToString()));
                        }
                        else
                        {
                            date.slots.Add(new JsonModel.Slot(slot.Starting.TimeOfDay.ToString(), slot.Stoping.TimeOfDay.ToString()));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A slot that fails to convert is logged and skipped, and the loop continues
                    // with the rest.
                    CyvelixLog.Error("Echec lors de la conversion des slots",ex);
                }
            }
            try
            {
                // The group still open when the loop ends is added only here, because the loop
                // stores a group only when a new day begins.
                if (date.slots.Count > 0)
                {
                    listDateFinal.Add(date);
                }
            }
            catch
            {

            }
            return listDateFinal;
        }

        public static Patient ConversionPatient( EtCivEx_M patient,Cli_M cli)
        {
            var patientfinal = new Patient();
            patientfinal.PatientId = (int)patient.numero;
            if (patientfinal.Civilite != null)
            {
                patientfinal.Civilite = patient.civil;
            }
            patientfinal.Nom = patient.nom;
            patientfinal.Prenom = patient.prenom;
            if (patientfinal.NumeroSS != null)
            {
                patientfinal.NumeroSS = cli.numSS;
            }
            return patientfinal;
        }

        /// <summary>
        /// Adds to each slot the reason ids valid for it on its day, changes the given Dates in
        /// place and returns the same list. If the practitioner has no day-based reasons, the list
        /// is returned untouched. On an exception the error is logged and the list is returned with
        /// whatever was added so far.
        /// </summary>
        public static List<Date> ConversionListAddreason(List<Date> listDate, int IdPraticien)
        {
            try
            {
                if (reasonsManager.getListreasonsWithReasonbyday(IdPraticien).Count == 0)
                    return listDate;
                foreach (var date in listDate)
                {
                    var reasonday = Convert.ToDateTime(date.date);

                    foreach (var slot in date?.slots)
                    {
                        slot.reasonIds.AddRange(reasonsManager.getListIdReasonsbyday(slot, reasonday, IdPraticien));
                    }
                }
            }catch(Exception ex)
            {
                CyvelixLog.Error("Impossible de déterminer les raisons", ex);
            }
            return listDate;
        }

        /// <summary>
        /// Civilite is copied only when Civ is set, and any non-zero NumSMS marks the patient for
        /// SMS reminders.
        /// </summary>
        public static Patient ConversionPatientHelperToPatient(PatientHelper patient,int NumSMS)
        {
            var patientfinal = new Patient();
            patientfinal.PatientId = (int)patient.PatientId;
            if (patient.Civ != null)
            {
                patientfinal.Civilite = patient.Civ;
            }
            patientfinal.Nom = patient.Name;
            patientfinal.Prenom = patient.FirstName;
            if (NumSMS != 0)
                patientfinal.EstRappelSMS = true;
            patientfinal.DateNaissance = patient.DOB;
            return patientfinal;
        }
    }
}
