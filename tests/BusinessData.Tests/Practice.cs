using System;
using System.IO;
using System.Text;
using Business.Data.BTR;
using InteropOW_C;
using Tests.Shared;
using Xunit;

// The engine is process-wide (transactions, the shared session flag of the models): no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BusinessData.Tests
{
    /// <summary>
    /// A practice's data folder made by the engine stand-in's own tool (stubs/btrieve/mkbtrdata), with
    /// one agenda (AGENDA01.DAT, AGENLOG01.DAT) and its settings file CABINET1.INI.
    /// </summary>
    public sealed class Practice : IDisposable
    {
        public static readonly Encoding Ansi = Encoding.GetEncoding(1252);
        public static readonly DateTime Monday = new DateTime(2030, 6, 3);

        public string Path { get; }

        public Practice(string agendaSettings = "Nb fauteuil=2\r\nLundi=8h00, Ouvert, 12h00, 14h00, Ouvert, 18h00\r\n")
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "bd-" + Guid.NewGuid().ToString("N"));
            MkBtrData.Create(Path, 1);
            Settings(agendaSettings);
        }

        public string this[string file] => System.IO.Path.Combine(Path, file);

        /// <summary>
        /// Writes CABINET1.INI as the practice software does: Windows-1252, CRLF.
        /// </summary>
        public void Settings(string agenda, string more = "")
        {
            File.WriteAllText(this["CABINET1.INI"], "[Agenda]\r\n" + agenda + more, Ansi);
        }

        /// <summary>
        /// Agenda of practitioner 1, opened as the programs open it.
        /// </summary>
        public AdvanceAgendaBaseModel Agenda()
        {
            var agenda = new AdvanceAgendaBaseModel();
            agenda.SetConnectionPath(Path, 1);
            Assert.Equal(StatusBtr.B_NO_ERROR, agenda.Open(OpenModeBtr.Normal));
            return agenda;
        }

        public static RV_AGENDA_M Rdv(DateTime start, int minutes, sbyte chair, uint fiche, string nom, string remark = null)
        {
            return new RV_AGENDA_M
            {
                Hour = start, Duration = TimeSpan.FromMinutes(minutes), Fauteuil = chair, Fiche = fiche,
                nom = nom, prenom = "Jean", Remark = remark, PhoneNumber = "0611223344", Colors = 3
            };
        }

        public void Dispose()
        {
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
