/*
 * Read-only view of a source, with its nuclide, activity, reduction factor, count per day,
 * shielding and the positions it occupies.
 */
using RALRAREX.Application.Model.Basics;
using System.Collections.Generic;

namespace RALRAREX.Application.Model.Views
{
    public interface IQuelle
    {
        string Name { get; }
        Nuklid Nuklid { get; }
        double Aktivitaet { get; }
        double RedFaktor { get; }
        int AnzahlProTag { get; }
        IAbschirmung Abschirmung { get; }

        IEnumerable<IQuellePosition> Positionen { get; }
    }
}
