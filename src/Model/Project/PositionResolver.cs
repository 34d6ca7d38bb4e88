using System.Collections.Generic;
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Model.Project
{
    /// <summary>
    /// Finds the positions of a project being loaded by name. Of several positions with the same
    /// name the first one wins.
    /// </summary>
    class PositionResolver
    {
        private readonly Dictionary<string, IPosition> mPositionen = new Dictionary<string, IPosition>();

        public void AddPosition(IPosition position)
        {
            if (!mPositionen.ContainsKey(position.Name))
            {
                mPositionen.Add(position.Name, position);
            }
        }

        /// <summary>
        /// Null for an unknown name.
        /// </summary>
        public IPosition Resolve(string name)
        {
            return name != null && mPositionen.TryGetValue(name, out IPosition position) ? position : null;
        }
    }
}
