/*
 * Runs activation.exe end to end. Each test builds a PC from temp folders and runs the program
 * under mono, with the registry and DMI variables pointing into those folders. It then checks
 * which serial numbers the stub service recorded and what GotValidID the program left in the
 * registry. The constructor points the program's config at the fixture's service before any test
 * runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace activation.Tests
{
    // Runs the built activation.exe under Mono against the stub service, as a user does.
    public class JobTests : IClassFixture<ActivationServiceFixture>
    {
        private readonly ActivationServiceFixture service;

        public JobTests(ActivationServiceFixture service)
        {
            this.service = service;
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "activation.exe.config");
            // Every value="..." attribute in activation.exe.config becomes the fixture's
            // Activation.asmx URL. The file is edited in place in the output folder, so the change
            // stays for later runs.
            File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "value=\"[^\"]*\"", "value=\"" + service.Url + "Activation.asmx\""));
        }

        [Fact]
        public void ActRegistersTheSerialNumberAndRecordsIt()
        {
            string pc = NewPc("SN-0001");
            Assert.Equal(new[] { "SN-0001" }, RunAndRecord(pc, "/Act"));
            Assert.Equal("1", GotValidID(pc));
        }

        [Fact]
        public void ActOnceActivatedSendsNothing()
        {
            string pc = NewPc("SN-0002");
            RunAndRecord(pc, "/Act");
            Assert.Empty(RunAndRecord(pc, "/act"));
        }

        [Fact]
        public void ActWithoutSerialNumberSendsAndSetsNothing()
        {
            // With no product_serial file, the System.Management stub reports an empty
            // IdentifyingNumber. The program must then neither call the service nor set
            // GotValidID.
            string pc = NewPc(null);
            Assert.Empty(RunAndRecord(pc, "/Act"));
            Assert.Null(GotValidID(pc));
        }

        [Fact]
        public void WithoutActNothingHappens()
        {
            string pc = NewPc("SN-0004");
            Assert.Empty(RunAndRecord(pc));
            Assert.Empty(RunAndRecord(pc, "/Other"));
            Assert.Null(GotValidID(pc));
        }

        // A PC: a registry folder, and a DMI folder that holds its serial number, if any.
        private static string NewPc(string serialNumber)
        {
            string pc = ActivationServiceFixture.NewFolder();
            // The dmi folder is created even without a serial number, so DMI_ID_PATH always names
            // an existing folder and only product_serial is missing.
            Directory.CreateDirectory(Path.Combine(pc, "dmi"));
            if (serialNumber != null)
            {
                File.WriteAllText(Path.Combine(pc, "dmi", "product_serial"), serialNumber + "\n");
            }
            return pc;
        }

        // Runs activation.exe on the PC; returns what the service recorded meanwhile.
        private string[] RunAndRecord(string pc, params string[] args)
        {
            // All tests of the class share one record file. Skipping the count taken here returns
            // only the lines added during this run, e.g. 2 before and 3 after gives the last one.
            int before = service.Recorded().Length;
            ProcessStartInfo start = new ProcessStartInfo("mono", "activation.exe " + string.Join(" ", args))
            {
                UseShellExecute = false,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            // Mono's registry and the System.Management stub are redirected into this PC's
            // folders, so PCs don't share state.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(pc, "registry");
            start.EnvironmentVariables["DMI_ID_PATH"] = Path.Combine(pc, "dmi");
            using (Process program = Process.Start(start))
            {
                // A run that takes over 60 seconds is killed and fails the test instead of hanging
                // it.
                if (!program.WaitForExit(60000))
                {
                    program.Kill();
                    throw new TimeoutException("activation.exe did not end");
                }
            }
            return service.Recorded().Skip(before).ToArray();
        }

        private static string GotValidID(string pc)
        {
            // Mono's file-based registry keeps LocalMachine\Software\Sony Corporation\UserInfoUnit
            // as these lower-case folders, with its values in values.xml. A missing file or a
            // missing GotValidID gives null.
            string values = Path.Combine(pc, "registry", "LocalMachine", "software", "sony corporation", "userinfounit", "values.xml");
            return File.Exists(values)
                ? XDocument.Load(values).Root.Elements("value").Where(v => (string)v.Attribute("name") == "GotValidID").Select(v => v.Value).SingleOrDefault()
                : null;
        }
    }
}
