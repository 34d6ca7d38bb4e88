/*
 * Checks that SignedLicense rejects text without a signature line or with a signature that does
 * not verify, and that InternetTime gives null when no time server answers.
 */
using System;
using System.Net;
using System.Net.Sockets;
using RALRAREX.Application.License;
using RALRAREX.Application.PInvoke;
using Xunit;

namespace RALRAREX.Tests
{
    public class LicenseTests
    {
        const string TEXT = "Lizenznehmer: Muster GmbH\nVolumen: 10\nAusgestellt: 01.02.2026\n";

        [Fact]
        public void LicenseWithoutSignatureLineIsRejected()
        {
            var ex = Assert.Throws<Exception>(() => new SignedLicense(TEXT));
            Assert.Equal("Die Signatur fehlt.", ex.Message);
        }

        [Fact]
        public void LicenseChangedAfterSigningIsRejected()
        {
            // a well-formed DER signature, made over another text, by another key
            var signature = EllipticCurve.Ecdsa.sign(TEXT, new EllipticCurve.PrivateKey()).toBase64();
            var changed = TEXT.Replace("Volumen: 10", "Volumen: 1000");
            var ex = Assert.Throws<Exception>(() => new SignedLicense(changed + "Signatur: " + signature));
            Assert.Equal("Die Signatur der Lizenzdatei ist ungültig.", ex.Message);
        }

        [Fact]
        public void InternetTimeIsNullWhenTheServerCannotBeReached()
        {
            // a port on this machine that was free a moment ago: nothing answers there
            int port;
            // Binding to port 0 lets the system pick a free port, released again when the client
            // is disposed.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }

            Assert.Null(InternetTime.TryGetUtcNow("localhost", port));
        }
    }
}
