/*
 * Checks the hosting site's files against the service assembly. Each client-facing .svc path must
 * name, in its Service attribute, a type that implements the expected contract and that WCF can
 * describe. Web.config must hold exactly one connection string, named TorleZaContext, and every
 * security token handler type it lists must resolve.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using JaSyncProviderServices;
using Xunit;

namespace JaDAL.Tests
{
    public class ServiceHostTests
    {
        /// <summary>
        /// Goes five levels up from the test's output folder, then into the service project's Web
        /// folder, so the site's files are read from the source tree.
        /// </summary>
        private static readonly string Site = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "JaSyncProviderServices", "Web");

        [Fact]
        public void EachClientPathHasItsSvcAndTheWebConfigNamesRealTypes()
        {
            var expected = new[] {
                ("PatientProvider", typeof(IPatientDataProvider)), ("PraticienProvider", typeof(IPraticienDataProvider)),
                ("OpeningTimeProvider", typeof(IOpeningTimeDataProvider)), ("RDVTypeProvider", typeof(IRdvTypeDataProvider)),
                ("ExtraWorkProvider", typeof(IExtraWorkingTimeDataProvider)),
                ("RDVProvider", typeof(IAppointementDataProvider)), ("SMSProvider", typeof(ISMSDataProvider)) };
            foreach (var (path, contract) in expected)
            {
                var directive = File.ReadAllText(Path.Combine(Site, path + ".svc"));
                // The regex captures the Service attribute's value. GetType with throwOnError true
                // fails the test on a name the assembly lacks, instead of returning null.
                var service = typeof(CabinetBase).Assembly.GetType(Regex.Match(directive, "Service=\"([^\"]+)\"").Groups[1].Value, true);
                Assert.True(contract.IsAssignableFrom(service), path);
                // WCF can describe the contract (operations, data contracts).
                Assert.NotEmpty(ContractDescription.GetContract(contract, service).Operations);
            }

            var config = XDocument.Load(Path.Combine(Site, "Web.config"));
            // Single throws when there is no add element, or more than one.
            Assert.Equal("TorleZaContext", config.Descendants("connectionStrings").Elements("add").Single().Attribute("name").Value);
            foreach (var type in config.Descendants("securityTokenHandlers").Elements("add").Select(a => a.Attribute("type").Value))
                Assert.NotNull(Type.GetType(type, true));
        }
    }
}
