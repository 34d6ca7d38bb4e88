/*
 * Read-only view of an Aufpunkt with its type, an hourly dose-rate limit, a nullable yearly limit
 * and the positions it occupies.
 */
using RALRAREX.Application.Model.Primitives;
using System.Collections.Generic;

namespace RALRAREX.Application.Model.Views
{
    public interface IAufpunkt
    {
        string Name { get; }
        AufpunktTyp Typ { get; }
        double DLgrenz_µSvPerHour { get; }
        double? DLgrenz_mSvPerAnno { get; }

        IEnumerable<IAufpunktPosition> Positionen { get; }
    }
}
