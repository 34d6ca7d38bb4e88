/*
 * Loads material sets. In a material file each entry has a density and either its own RPSF file or
 * a reference material whose file and density it takes. Load reads the entries with
 * MaterialReader, resolves the references, reads each RPSF file once with RPSFReader and wraps the
 * tables in MaterialRPSFs. It then replaces Materials and the name map together and raises
 * PropertyChanged. The constructor lists the selectable files and loads Standard.txt, so
 * GetMaterial works from the start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using RALRAREX.Application.Serializers;

namespace RALRAREX.Application.Model.Basics
{
    /// <summary>
    /// Holds the material set of the current project. The selectable material files lie in
    /// sysdata/materialien, the RPSF tables they name in sysdata/basisdaten.
    /// </summary>
    public class MaterialManager : IMaterialResolver, INotifyPropertyChanged
    {
        /// <summary>
        /// The material set of legacy projects and of projects not saved yet.
        /// </summary>
        public const string STANDARD_MATERIAL_DATEI = "Standard.txt";

        private readonly string mMaterialDir;
        private readonly string mBasisdatenDir;
        private Dictionary<string, Material> mMaterialien;

        /// <summary>
        /// Starts with the standard set loaded.
        /// </summary>
        public MaterialManager(string sysdataDir)
        {
            mMaterialDir = Path.Combine(sysdataDir, "materialien");
            mBasisdatenDir = Path.Combine(sysdataDir, "basisdaten");
            // Full paths sorted case-insensitively, fixed at construction; a missing materialien
            // folder makes GetFiles throw, and construction fails with it.
            MaterialFiles = Directory.GetFiles(mMaterialDir, "*.txt").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();
            LoadLegacyMaterialSet();
        }

        public Material[] Materials { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public string[] MaterialFiles { get; }

        /// <summary>
        /// null for an unknown name.
        /// </summary>
        public Material GetMaterial(string materialName)
        {
            // Case-sensitive, because the map built in Load uses the default string comparer.
            if (materialName != null && mMaterialien.TryGetValue(materialName, out Material material))
            {
                return material;
            }
            return null;
        }

        public void LoadLegacyMaterialSet()
        {
            Load(Path.Combine(mMaterialDir, STANDARD_MATERIAL_DATEI));
        }

        /// <summary>
        /// Replaces the current set only when the whole file and its RPSF tables were read.
        /// </summary>
        public void Load(string materialFile)
        {
            var daten = MaterialReader.Read(materialFile);
            // An empty file throws before the current set is touched.
            if (daten.Count == 0)
            {
                throw new Exception($"Materialdatei '{materialFile}' enthält keine Materialien.");
            }
            // Cache for this call only, keyed by the full RPSF path without regard to case, so
            // materials that share a file read it once.
            var tabellen = new Dictionary<string, Dictionary<string, RPSF>>(StringComparer.OrdinalIgnoreCase);
            var materialien = new List<Material>();
            foreach (var materialDaten in daten)
            {
                var tabellenMaterial = materialDaten;
                if (materialDaten.RefMaterial != null)
                {
                    // Only one level is resolved: the referenced entry's RPSF file and density are
                    // used, and its own RefMaterial is not followed. Example: Beton2 (density 2.0)
                    // refers to Beton (2.3), so Beton's tables are used with RPSFDichte 2.3 and a
                    // factor of 2.0 / 2.3.
                    tabellenMaterial = daten.FirstOrDefault(m => m.Name == materialDaten.RefMaterial)
                        ?? throw new Exception($"Referenzmaterial '{materialDaten.RefMaterial}' von Material '{materialDaten.Name}' fehlt in Datei '{materialFile}'.");
                }
                // The check applies to the entry that supplies the tables, so a referencing
                // material need not name a file of its own.
                if (tabellenMaterial.RPSFDatei == null)
                {
                    throw new Exception($"Material '{tabellenMaterial.Name}' in Datei '{materialFile}' nennt keine RPSF-Datei.");
                }
                var rpsfDatei = Path.Combine(mBasisdatenDir, tabellenMaterial.RPSFDatei);
                if (!tabellen.TryGetValue(rpsfDatei, out var nuklidTabellen))
                {
                    nuklidTabellen = RPSFReader.Read(rpsfDatei);
                    tabellen[rpsfDatei] = nuklidTabellen;
                }

                var material = new Material
                {
                    Name = materialDaten.Name,
                    Dichte = materialDaten.Dichte,
                    RefMaterialName = materialDaten.RefMaterial,
                };
                // The owner is passed so that a lookup without a density uses the material's own
                // density, while the table entry's density is the base of the scaling.
                material.RPSFs = new MaterialRPSFs(material, tabellenMaterial.Name, rpsfDatei, tabellenMaterial.Dichte, nuklidTabellen);
                materialien.Add(material);
            }

            var map = new Dictionary<string, Material>();
            foreach (var material in materialien)
            {
                // With duplicate names the later entry wins in the map, while Materials keeps
                // both.
                map[material.Name] = material;
            }
            // Assigned only after every entry and table has been read, so an exception above
            // leaves the previous set in place.
            Materials = materialien.ToArray();
            mMaterialien = map;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Materials)));
        }
    }
}
