/*
 * Parses and verifies a text license made of "Key: Value" lines followed by a Signatur line. The
 * text before the signature is checked with ECDSA against the embedded public key before any field
 * is read, so a failed check throws before the fields are parsed. The parsed fields give the
 * licensee, a day volume, an issue date, an optional expiry date, an optional previous volume, and
 * the Abgleich letters that CanBeImported uses to require a first install or a matching volume and
 * licensee.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace RALRAREX.Application.License
{
    class SignedLicense
    {
        const string PUBLIC_KEY = "MFYwEAYHKoZIzj0CAQYFK4EEAAoDQgAE2o77EiUvsoe5FBFfeQSb+zz0FkEf3WA/g3r+7LfK8j5bGmRj2K1DEQZEr9HsSByebRLzZtCNT2eZy4lBkx805Q==";

        public SignedLicense(string licenseMessage)
        {
            // The search ignores case. The signed message is everything before the first match,
            // including its final line break.
            var indexOfSignature = licenseMessage.IndexOf("Signatur:", StringComparison.OrdinalIgnoreCase);
            if (indexOfSignature <= -1)
                throw new Exception("Die Signatur fehlt.");

            var prefix = licenseMessage.Substring(0, indexOfSignature);
            var suffix = licenseMessage.Substring(indexOfSignature);

            // ParseProperty keeps everything after the first colon in the suffix, trimmed, as the
            // Base64 signature.
            Signatur = ParseProperty(suffix).Value;
            if (!VerifySignature(prefix, Signatur))
                throw new Exception("Die Signatur der Lizenzdatei ist ungültig.");

            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // A line without a colon throws, and a repeated key keeps its last value. With "\r\n"
            // line endings, Trim removes the trailing "\r".
            foreach (var lines in prefix.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var prop = ParseProperty(lines);
                dict[prop.Key] = prop.Value;
            }

            this.Lizenznehmer = Get(dict, "Lizenznehmer", true);

            var volumen = Get(dict, "Volumen", false);
            // Non-numeric or negative values throw. Example: "30" gives 30, while "-5" fails.
            if (!int.TryParse(volumen, out var volumenInt) || volumenInt < 0)
                throw new Exception($"Volumen ist keine gültige Zahl: '{volumen}'");
            this.Volumen = volumenInt;

            // Ausgestellt is required, so ToDate cannot return null here.
            this.IssuedAt = ToDate(Get(dict, "Ausgestellt", false)).Value;
            this.ExpiresAt = ToDate(Get(dict, "Gültig bis", true));

            var vorvolumen = Get(dict, "Vorvolumen", true);
            if (vorvolumen != null)
            {
                if (!int.TryParse(vorvolumen, out var vorvolumenInt) || vorvolumenInt < 0)
                    throw new Exception($"Vorvolumen ist keine gültige Zahl: '{vorvolumen}'");
                this.Vorvolumen = vorvolumenInt;
            }

            // Upper-casing makes "ev" and "EV" equivalent; an empty value still counts as
            // HasAbgleich with no letters set.
            this.Abgleich = Get(dict, "Abgleich", true)?.Trim().ToUpperInvariant();
        }

        public string Lizenznehmer { get; }
        public DateTime? ExpiresAt { get; }
        public DateTime IssuedAt { get; }

        public int Volumen { get; }
        public int? Vorvolumen { get; }
        public string Abgleich { get; }

        public bool HasAbgleich => Abgleich != null;
        public bool IstErstlizenz => Abgleich != null && Abgleich.Contains("E");
        public bool AbgleichVolumen => Abgleich != null && Abgleich.Contains("V");
        public bool AbgleichLizenznehmer => Abgleich != null && Abgleich.Contains("L");

        public string Signatur { get; }



        internal static bool VerifySignature(string message, string signatureBase64)
        {
            // Both the key and the signature are DER bytes in Base64; malformed Base64 throws a
            // FormatException instead of returning false.
            var publicKey = EllipticCurve.PublicKey.fromDer(Convert.FromBase64String(PUBLIC_KEY));

            var signature = EllipticCurve.Signature.fromDer(Convert.FromBase64String(signatureBase64));
            return EllipticCurve.Ecdsa.verify(message, signature, publicKey);
        }

        private KeyValuePair<string, string> ParseProperty(string line)
        {
            // Splits at the first colon only, so a value may itself contain colons. Example: "Key:
            // a:b" gives the value "a:b".
            var index = line.IndexOf(':');
            if (index <= -1)
                throw new Exception($"Zeile '{line}' ist ungültig.");
            return new KeyValuePair<string, string>(line.Substring(0, index).Trim(), line.Substring(index + 1).Trim());
        }

        private DateTime? ToDate(string date)
        {
            if (string.IsNullOrEmpty(date))
                return null;

            // Only the dd.MM.yyyy format is accepted, and any other format throws.
            if (!DateTime.TryParseExact(date, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var value))
                throw new Exception($"'{date}' ist kein gültiges Datum.");
            return value;
        }

        private string Get(Dictionary<string, string> dict, string key, bool allowMissingOrEmpty)
        {
            // A value that is present but empty is allowed only when allowMissingOrEmpty is set. A
            // missing optional key returns null, while an empty one returns the empty string.
            if (dict.TryGetValue(key, out var value))
            {
                if (!allowMissingOrEmpty && string.IsNullOrEmpty(value))
                    throw new Exception($"Die Zeile mit '{key}' muss einen Wert enthalten.");
                return value;
            }

            if (allowMissingOrEmpty)
                return null;

            throw new Exception($"Eine Zeile mit '{key}' fehlt.");
        }
    }
}
