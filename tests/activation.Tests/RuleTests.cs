/*
 * Calls snActivation, CommonTextLog and the Activation client in process, checking one rule per
 * test. The rules cover the client's proxy after a failed attempt, false from an unreachable
 * service, which TLS errors the certificate callback accepts, when the registry counts as
 * activated, and the format of log lines. Tests that change the default proxy or the current
 * directory restore it in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using activation.eu.pelvovan.activation;
using Microsoft.Win32;
using Xunit;

namespace activation.Tests
{
    public class RuleTests : IClassFixture<ActivationServiceFixture>
    {
        private readonly ActivationServiceFixture service;

        public RuleTests(ActivationServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void FailedProxyLeavesTheCallToTheNextTry()
        {
            snActivation program = new snActivation();
            Activation activation = new Activation { Url = "http://activation.example/Activation.asmx" };

            // Nothing listens on a port just freed by FreePort, so the call through that proxy
            // fails and returns false.
            Assert.False(program.SendSerialNumberwithSpecificProxy2Server(activation, "http://127.0.0.1:" + ActivationServiceFixture.FreePort(), "SN-PROXY"));
            Assert.Same(WebRequest.DefaultWebProxy, activation.Proxy);
            // With the proxy cleared first, the next Assert.Same can pass only because the failed
            // call put DefaultWebProxy back on the client.
            activation.Proxy = null;
            // A proxy address that is not a valid URI also gives false rather than an exception.
            Assert.False(program.SendSerialNumberwithSpecificProxy2Server(activation, "http://[unusable", "SN-PROXY"));
            Assert.Same(WebRequest.DefaultWebProxy, activation.Proxy);

            activation.Url = service.Url + "Activation.asmx";
            // An empty proxy string reaches the fixture's service directly. No other test of this
            // class reaches the service, so exactly one line is recorded.
            Assert.True(program.SendSerialNumberwithSpecificProxy2Server(activation, "", "SN-PROXY"));
            Assert.Equal(new[] { "SN-PROXY" }, service.Recorded());
        }

        [Fact]
        public void SendSerialNumber2ServerFailsWhenTheServiceCannotBeReached()
        {
            IWebProxy before = WebRequest.DefaultWebProxy;
            // The process-wide DefaultWebProxy is pointed at a freed loopback port where nothing
            // listens. The finally block puts the old proxy back for other tests.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ActivationServiceFixture.FreePort());
            try
            {
                Assert.False(new snActivation().SendSerialNumber2Server("SN-UNREACHABLE"));
            }
            finally
            {
                WebRequest.DefaultWebProxy = before;
            }
        }

        [Fact]
        public void CertificateCheckRefusesCertificatesWithErrors()
        {
            // The installed callback is called directly with a null sender, certificate and chain,
            // so it has to decide from the SslPolicyErrors value alone.
            new snActivation().ValidCertiCheck();
            RemoteCertificateValidationCallback check = ServicePointManager.ServerCertificateValidationCallback;
            Assert.True(check(null, null, null, SslPolicyErrors.None));
            Assert.False(check(null, null, null, SslPolicyErrors.RemoteCertificateChainErrors));
        }

        [Fact]
        public void IsActivatedOnlyWhenGotValidIDIsOne()
        {
            // Mono's registry is pointed at a new empty folder, so the UserInfoUnit key is absent
            // at the first check.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", ActivationServiceFixture.NewFolder());
            snActivation program = new snActivation();
            Assert.False(program.IsActivated());
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Sony Corporation\\UserInfoUnit"))
            {
                // An existing key without GotValidID, and the value "2", both count as not
                // activated. Only "1" does.
                Assert.False(program.IsActivated());
                key.SetValue("GotValidID", "2");
                Assert.False(program.IsActivated());
                key.SetValue("GotValidID", "1");
                Assert.True(program.IsActivated());
            }
        }

        [Fact]
        public void AddTextLogAppendsStampedLines()
        {
            string before = Environment.CurrentDirectory;
            Environment.CurrentDirectory = ActivationServiceFixture.NewFolder();
            try
            {
                new CommonTextLog().AddTextLog("first");
                new CommonTextLog().AddTextLog("second");
                // The literal is verbatim and keeps both backslashes. Under Mono on Linux the name
                // has no root, so it resolves inside the fresh current directory.
                string[] lines = File.ReadAllLines(@"C:\\test4registerunit.log");
                // Each line is split at its last ": ", e.g. "<time>: first" gives ": first". The
                // two separate instances must append to the file, not overwrite it.
                Assert.Equal(new[] { ": first", ": second" }, lines.Select(line => line.Substring(line.LastIndexOf(": "))));
                // DateTime.Parse throws on a prefix that is not a date, which fails Assert.All.
                Assert.All(lines, line => DateTime.Parse(line.Substring(0, line.LastIndexOf(": "))));
            }
            finally
            {
                Environment.CurrentDirectory = before;
            }
        }
    }
}
