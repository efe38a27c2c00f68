using System;

namespace DORDETEC
{
    public static class NamingUtils
    {
        public static string GetPlayerPreferencesKey(Type type, string key)
        {
            // For example, type DORDETEC.Foo with key "Bar" gives "DORDETEC.Foo.Bar".
            return string.Format("{0}.{1}", type.FullName, key);
        }
    }
}
