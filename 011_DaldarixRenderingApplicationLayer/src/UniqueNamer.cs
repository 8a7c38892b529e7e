using System.Collections.Generic;
using Daldarix.Common.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// Hands out each name once; a name already given gets the first free number appended ("Name 2").
    /// </summary>
    public class UniqueNamer : IUniqueNamer
    {
        private readonly HashSet<string> names = new HashSet<string>();

        public string MakeUnique(string name)
        {
            var unique = name;
            for (var number = 2; !names.Add(unique); number++)
            {
                unique = name + " " + number;
            }
            return unique;
        }
    }
}
