/*
 * Checks that ProgramSettings survive being written to User and Application configuration objects
 * and read back, and that ConfigurationFile reads MainMenu entries from a JSON file. Farben
 * flattens the eight colours and the dose-rate bands into strings, so two settings objects can be
 * compared as plain sequences.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALRAREX.Application.Configuration;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Settings;
using Xunit;

namespace RALRAREX.Tests
{
    public class SettingsTests
    {
        private static IEnumerable<string> Farben(ProgramSettings settings)
        {
            var farben = new[]
            {
                settings.ColorAufpunkt, settings.ColorAufpunktHighlight, settings.ColorQuelle, settings.ColorQuelleHighlight,
                settings.ColorBauteil, settings.ColorBauteilHighlight, settings.ColorUnterBauteil, settings.ColorUnterBauteilHighlight,
            };
            // Each band becomes its threshold key followed by the hex colour, so both threshold
            // and colour must match, in the same order.
            return farben.Select(c => c.ToHexString())
                .Concat(settings.DosisleistungsColors.Select(band => band.Key + " " + band.Value.ToHexString()));
        }

        [Fact]
        public void ChangedColoursAndBandsSurviveWriteAndRead()
        {
            // Alpha values of 128 and 64 and a band at PositiveInfinity check that transparency
            // and an infinite threshold survive the round trip.
            var settings = new ProgramSettings
            {
                ColorAufpunkt = new Color(1, 2, 3, 255),
                ColorAufpunktHighlight = new Color(4, 5, 6, 255),
                ColorQuelle = new Color(7, 8, 9, 128),
                ColorQuelleHighlight = new Color(10, 11, 12, 255),
                ColorBauteil = new Color(13, 14, 15, 255),
                ColorBauteilHighlight = new Color(16, 17, 18, 255),
                ColorUnterBauteil = new Color(19, 20, 21, 255),
                ColorUnterBauteilHighlight = new Color(22, 23, 24, 64),
                DosisleistungsColors = new[]
                {
                    new KeyValuePair<double, Color>(0.5, new Color(255, 0, 0, 255)),
                    new KeyValuePair<double, Color>(2.5, new Color(0, 0, 255, 128)),
                    new KeyValuePair<double, Color>(double.PositiveInfinity, new Color(30, 40, 50, 255)),
                },
            };
            var user = new User();
            var application = new RALRAREX.Application.Configuration.Application();

            // The settings are written to two separate targets, and reading them back needs both,
            // passed together to the constructor.
            settings.WriteToUserConfiguration(user);
            settings.WriteToApplicationConfiguration(application);
            var gelesen = new ProgramSettings(user, application);

            Assert.Equal(Farben(settings), Farben(gelesen));
        }

        [Fact]
        public void MainMenuEntriesAreReadFromTheApplicationSettings()
        {
            // The file gets a random name in the temp folder, and the finally block deletes it
            // even when an assertion fails.
            var datei = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(datei, "{ \"MainMenu\": { \"Quellen\": { \"Name\": \"Quellenliste\", \"Tooltip\": \"Alle Quellen\", \"ActiveImage\": \"an.png\", \"InactiveImage\": \"aus.png\" } } }");
            try
            {
                // With loadFromFile set to true, Content is expected to reflect the JSON written
                // above.
                var config = new ConfigurationFile<RALRAREX.Application.Configuration.Application>("Anwendung", datei, loadFromFile: true);

                // The property name "Quellen" from the JSON object becomes the dictionary key.
                var button = config.Content.MainMenu["Quellen"];
                Assert.Equal(new[] { "Quellenliste", "Alle Quellen", "an.png", "aus.png" }, new[] { button.Name, button.Tooltip, button.ActiveImage, button.InactiveImage });
            }
            finally
            {
                File.Delete(datei);
            }
        }
    }
}
