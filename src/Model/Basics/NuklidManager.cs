/*
 * Reads the nuclide table once, at construction, and turns each row into a Nuklid, converting the
 * half-life to minutes. It keeps an array in file order and a map by name for lookups.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using RALRAREX.Application.Serializers;

namespace RALRAREX.Application.Model.Basics
{
    /// <summary>
    /// The nuclides of the nuclide table sysdata/basisdaten/nuklide.txt, in file order.
    /// </summary>
    public class NuklidManager : INuklidResolver
    {
        private const string NUKLID_DATEI = "nuklide.txt";

        /// <summary>
        /// Stands for "no nuclide"; it is not part of Nuklide and is compared by reference.
        /// </summary>
        public static readonly Nuklid NULL = new Nuklid("-", 0, double.PositiveInfinity, "min");

        private readonly Dictionary<string, Nuklid> mNuklide = new Dictionary<string, Nuklid>();

        public NuklidManager(string sysdataDir)
        {
            Nuklide = NuklidReader.Read(Path.Combine(sysdataDir, "basisdaten", NUKLID_DATEI))
                .Select(n => new Nuklid(n.Name, n.Aequivalentdosisleistungskonstante, n.HalbwertszeitWert, n.HalbwertszeitEinheit))
                .ToArray();
            foreach (var nuklid in Nuklide)
            {
                // For a repeated name the later row wins in the map, while Nuklide keeps both
                // rows.
                mNuklide[nuklid.Name] = nuklid;
            }
        }

        public Nuklid[] Nuklide { get; }

        public Nuklid GetNuklid(string name)
        {
            // The strict form: throws for an unknown or null name where TryGetNuklid returns null.
            return TryGetNuklid(name) ?? throw new KeyNotFoundException($"Nuklid '{name}' ist unbekannt.");
        }

        public Nuklid TryGetNuklid(string name)
        {
            // A null name returns null here instead of reaching the dictionary, which rejects null
            // keys.
            if (name != null && mNuklide.TryGetValue(name, out Nuklid nuklid))
            {
                return nuklid;
            }
            return null;
        }
    }
}
