/*
 * Links an Aufpunkt to a position, with a stay time in hours and a flag for each source position.
 */
using System.Collections.Generic;

namespace RALRAREX.Application.Model.Views
{
    public interface IAufpunktPosition
    {
        IPosition Position { get; }
        IAufpunkt Aufpunkt { get; }
        double AufenthaltszeitH { get; }
        Dictionary<IQuellePosition, bool> AktiveQuellePositionen { get; }
    }
}
