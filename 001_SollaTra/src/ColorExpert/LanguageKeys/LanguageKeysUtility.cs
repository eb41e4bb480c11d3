/*
 * Adds a dictionary lookup that returns the given default when the key is absent or the lookup
 * throws, for example when the key is null.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SollaTra.ColorExpert.LanguageKeys
{
    internal static class LanguageKeysUtility
    {
        public static String GetValue(this Dictionary<String, String> dict, String key, String defaultvalue)
        {
            String value = defaultvalue;

            try
            {
                if (!dict.TryGetValue(key, out value))
                {
                    value = defaultvalue;
                }
            }
            catch
            {
                ;
            }

            return value;
        }
    }
}
