/*
 * Holds one loaded language's strings by id and formats lookups by filling %name% placeholders;
 * LoadLanguage must run before Get.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ARPGGame
{
    class LanguageManager
    {
        private static Dictionary<String, String> strings;

        public static void LoadLanguage(TiltedEngine.SObject language)
        {
            strings = new Dictionary<string, string>();
            foreach (KeyValuePair<String, TiltedEngine.SValue> pair in language)
            {
                // Duplicate keys make Dictionary.Add throw.
                strings.Add(pair.Key, pair.Value.GetString());
            }
        }

        public static String Get(String id, params String[] replace)
        {
            if (String.IsNullOrEmpty(id))
                return "";

            // An id like "greet?name=Bob" looks up "greet" and replaces %name% with Bob. An
            // unknown key returns the whole id unchanged, without these substitutions.
            String[] split = id.Split(new char[] { '?' });
            String ret;
            if (!strings.TryGetValue(split[0], out ret))
                ret = id;
            else
            {
                for (int i = 1; i < split.Length; i++)
                {
                    String[] tokens = split[i].Split(new char[] { '=' });
                    ret = ret.Replace("%" + tokens[0] + "%", tokens[1]);
                }
            }

            // replace holds name and value pairs: ("n", "3") turns %n% into 3.
            for (int i = 0; i < replace.Length; i += 2)
            {
                ret = ret.Replace("%" + replace[i] + "%", replace[i + 1]);
            }

            return ret;
        }
    }
}
