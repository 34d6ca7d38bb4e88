/*
 * Adds the collection of Unterbauteile to the members shared through IBauteilBase.
 */
using System.Collections.Generic;

namespace RALRAREX.Application.Model.Views
{
    public interface IBauteil : IBauteilBase
    {
        IEnumerable<IUnterbauteil> Unterbauteile { get; }

    }
}
