using System;
using RALRAREX.Application.License;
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
    }
}
