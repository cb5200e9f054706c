/*
 * Loads SQL scripts embedded as manifest resources in this assembly, building each resource name
 * from a procedure name. The two enumerating methods walk the shared AvailableSlots list, creation
 * scripts forwards and removal scripts backwards. The single-name lookups return null rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

namespace TorleZa.JaDAL.Configuration
{
    public static class ProceduresManager
    {
        /// <summary>
        /// Procedure names handled in bulk. Their order is the creation order and, reversed, the
        /// removal order, so each name needs both a .sql and a .Remove.sql resource.
        /// </summary>
        private static List<string> AvailableSlots = new List<string>() { 
            "NonNullableListIntType",
            "GetAvailableSlots",
            "MissedAppointments" };

        /// <summary>
        /// Lazy iterator: a script is read only when the caller advances, and its stream is
        /// disposed before the next one opens. A missing resource gives a null stream, and the
        /// StreamReader constructor then throws mid-enumeration.
        /// </summary>
        public static IEnumerable<string> GetCreationQueries()
        {
            foreach (var slot in AvailableSlots)
            {
                string resourceName = string.Format("TorleZa.JaDAL.Procedures.{0}.sql", slot);
                var assembly = Assembly.GetExecutingAssembly();
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    using (TextReader tr = new StreamReader(stream))
                    {
                        yield return tr.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// The name need not be in AvailableSlots; for example "GetAvailableSlots" reads
        /// TorleZa.JaDAL.Procedures.GetAvailableSlots.sql.
        /// </summary>
        public static string GetCreationQuery(string spName)
        {
            try
            {
                string resourceName = string.Format("TorleZa.JaDAL.Procedures.{0}.sql", spName);
                var assembly = Assembly.GetExecutingAssembly();
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    using (TextReader tr = new StreamReader(stream))
                    {
                        return tr.ReadToEnd();
                    }
                }
            }
            catch
            {
                // Any failure, including a missing resource, comes back as null, so callers must
                // check for it.
                return null;
            }
        }

        public static string GetRemoveQuery(string spName)
        {
            try
            {
                string resourceName = string.Format("TorleZa.JaDAL.Procedures.{0}.Remove.sql", spName);
                var assembly = Assembly.GetExecutingAssembly();
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    using (TextReader tr = new StreamReader(stream))
                    {
                        return tr.ReadToEnd();
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        public static IEnumerable<string> GetRemoveQueries()
        {
            List<string> availableSlots = new List<string>(AvailableSlots);
            // Reverses a copy because List.Reverse works in place and would flip the shared static
            // list for every later call.
            availableSlots.Reverse();
            foreach (var slot in availableSlots)
            {
                string resourceName = string.Format("TorleZa.JaDAL.Procedures.{0}.Remove.sql", slot);
                var assembly = Assembly.GetExecutingAssembly();
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    using (TextReader tr = new StreamReader(stream))
                    {
                        yield return tr.ReadToEnd();
                    }
                }
            }
        }
    }
}
