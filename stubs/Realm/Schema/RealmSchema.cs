// Stand-in for Realms.Schema.RealmSchema (Realm .NET SDK). Keeps the list of types registered as
// the default schema; the stand-in store uses it to find the classes named in its file.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Realms.Schema
{
    public class RealmSchema
    {
        private static readonly object _lock = new object();
        private static readonly List<Type> _defaultTypes = new List<Type>();

        public static void AddDefaultTypes(IEnumerable<Type> types)
        {
            lock (_lock)
            {
                foreach (var type in types)
                {
                    if (!_defaultTypes.Contains(type))
                        _defaultTypes.Add(type);
                }
            }
        }

        internal static Type FindDefaultType(string fullName)
        {
            lock (_lock)
                return _defaultTypes.FirstOrDefault(t => t.FullName == fullName);
        }
    }
}
