/*
 * Checks that a project survives a write and load through ProjectSerializer, and that a
 * distribution's value grid comes back unchanged through SaveDaten and LoadDaten. It also checks
 * that LoadDaten raises an IOException when the data file is missing or cut short. Each test gets
 * its own temporary folder, which Dispose deletes afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALRAREX.Application.Model.Persistence;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;
using RALRAREX.Application.Serializers;
using Newtonsoft.Json;
using Xunit;

namespace RALRAREX.Tests
{
    public class PersistenceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own fresh temporary
        /// subdirectory and no files are shared between tests.
        /// </summary>
        private readonly string mFolder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            // The delete is recursive, so the data files that SaveDaten writes into the folder are
            // removed as well.
            Directory.Delete(mFolder, true);
        }

        /// <summary>
        /// The grid holds a zero and the tiny value 1e-7, and the round-trip test compares them
        /// exactly, so any rounding in the data file makes the test fail.
        /// </summary>
        private static Verteilung VerteilungMitDaten()
        {
            return new Verteilung
            {
                Name = "V1", X = 1, Y = 2, Z = 3, Dim1 = 4, Dim2 = 5, Aufloesung = 0.5, Dimensionen = Ebene.XZ,
                Sichtbar = true, Adaptiv = true, Raumkorrektur = true, Zeit = 60,
                DatenDatei = "vtest.ralrarex3dvdat", DatenWidth = 2, Daten = new[] { 1.5f, 2.5f, 0f, 1e-7f },
            };
        }

        [Fact]
        public void ProjectDataWithEveryListSurvivesWriteAndLoad()
        {
            // One Abschirmung instance is referenced by a position, a source and a source
            // position, so the round trip must cope with the same object appearing three times.
            var abschirmung = new Abschirmung { Material = "Blei", Dicke = 0.01 };
            var data = new ProjectData
            {
                ID = "abc", Name = "Projekt", AdaptiveFn = true, AktuellerSichtbereich = "S1",
                Positionen = new List<Position> { new Position { Name = "P1", X = 1, Y = 2, Z = 3, Abschirmung = abschirmung } },
                Quellen = new List<Quelle> { new Quelle { Name = "Q1", Nuklid = "Cs-137", Aktivitaet = 10, RedFaktor = 0.5, AnzahlProTag = 3, Abschirmung = abschirmung,
                    Positionen = new[] { new QuellePosition { Position = "P1", AufenthaltszeitMin = 30, VersatzzeitMin = 5, Abschirmung = abschirmung } } } },
                Aufpunkte = new List<Aufpunkt> { new Aufpunkt { Name = "A1", Typ = AufpunktTyp.Bevölkerung, DLgrenz_µSvPerHour = 0.5, DLgrenz_mSvPerAnno = 1,
                    Positionen = new[] { new AufpunktPosition { Position = "P1", AufenthaltszeitMin = 90,
                        AktiveQuellePositionen = new List<QuellePositionReference> { new QuellePositionReference("Q1", "P1") },
                        InaktiveQuellePositionen = new List<QuellePositionReference>() } } } },
                Bauteile = new List<Bauteil> { new Bauteil { Name = "B1", Material = "Beton", X = 1, dX = 2, Dicke = 0.3, Dichte = 2.4, WinkelZ = 90,
                    Unterbauteile = new List<Unterbauteil> { new Unterbauteil { Name = "U1", Material = "Eisen", dY = 1 } } } },
                Verteilungen = new List<Verteilung> { VerteilungMitDaten() },
                Sichtbereiche = new List<Sichtbereich> { new Sichtbereich { Name = "S1", MinX = -1, MaxZ = 7 } },
            };
            var datei = Path.Combine(mFolder, "project.ralrarex3d");

            ProjectSerializer.Write(datei, data);
            // SaveDaten writes Daten into mFolder under the name in DatenDatei. LoadDaten reads it
            // back from the same folder, and only then does the loaded project hold the grid.
            data.Verteilungen[0].SaveDaten(mFolder);
            var geladen = ProjectSerializer.Load(datei);
            geladen.Verteilungen[0].LoadDaten(mFolder);

            // The byte at offset 5 of the project file must not be '{'. A file shorter than six
            // bytes makes the index throw, which also fails the test.
            Assert.NotEqual((byte)'{', File.ReadAllBytes(datei)[5]);
            // Serialising both object graphs with Newtonsoft and comparing the strings checks
            // every serialised property at once, with no custom equality needed.
            Assert.Equal(JsonConvert.SerializeObject(data), JsonConvert.SerializeObject(geladen));
            Assert.Equal(data.Verteilungen[0].Daten, geladen.Verteilungen[0].Daten);
        }

        [Fact]
        public void LoadDatenThrowsForMissingOrBrokenDataFile()
        {
            var verteilung = VerteilungMitDaten();
            // No data file exists before SaveDaten, so this first load must throw. ThrowsAny also
            // accepts subclasses of IOException.
            Assert.ThrowsAny<IOException>(() => verteilung.LoadDaten(mFolder));

            verteilung.SaveDaten(mFolder);
            var datei = Path.Combine(mFolder, verteilung.DatenDatei);
            var bytes = File.ReadAllBytes(datei);
            // The range bytes[..^2] drops the last two bytes, which leaves a truncated data file.
            File.WriteAllBytes(datei, bytes[..^2]);
            Assert.ThrowsAny<IOException>(() => verteilung.LoadDaten(mFolder));
        }
    }
}
