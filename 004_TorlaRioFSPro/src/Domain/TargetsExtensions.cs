/*
 * Adds a target only when no target in the collection has the same Id; names are not compared.
 */
using System.Linq;

namespace TorlaRio.FSPro.Domain
{
    public static class TargetsExtensions
    {
        public static void AddIfNotExists(this TorlaRio.FSPro.Store.Targets targets, TorlaRio.FSPro.Store.Target target)
        {
            var exists = targets
                .Where(t => t.Id == target.Id)
                .Any();

            if (!exists)
                targets.Add(target);
        }
    }
}
