/*
 * Turns a local file or folder name into a name for the cloud side. Double quotes become single
 * quotes, the characters \ / : * ? < > are dropped, and dots are removed from both ends. The three
 * tables are filled once in the static constructor and are only read afterwards.
 */
using System.Collections.Generic;

namespace MeldaRix.Sync.MigrationEngine.Helpers
{
    public static class SfItemNameConversionHelper
    {
        private static Dictionary<char, char> localToSfCharConversionMap = new Dictionary<char, char>();
        private static HashSet<char> charsIgnoredInSfItemName = new HashSet<char>();
        private static HashSet<char> charsIgnoredInSfItemNameIfTrailing = new HashSet<char>();
        static SfItemNameConversionHelper()
        {
            localToSfCharConversionMap['\"'] = '\'';

            charsIgnoredInSfItemName.Add('\\');
            charsIgnoredInSfItemName.Add('/');
            charsIgnoredInSfItemName.Add(':');
            charsIgnoredInSfItemName.Add('*');
            charsIgnoredInSfItemName.Add('?');
            charsIgnoredInSfItemName.Add('<');
            charsIgnoredInSfItemName.Add('>');

            charsIgnoredInSfItemNameIfTrailing.Add('.');
        }

        public static string ConvertToSfItemName(string localItemName)
        {
            List<char> sfItemNameChars = new List<char>();

            // For example, "..my:file?.txt." is trimmed to "my:file?.txt" and then becomes
            // "myfile.txt" in the loop.
            localItemName = localItemName.Trim(new char[] { '.' });

            int ch_iter = 0;
            int len = localItemName.Length;
            // ch_iter counts characters so that the last one can be recognised. A mapped character
            // is replaced without being checked against the ignore sets.
            foreach (char ch in localItemName)
            {
                ch_iter++;

                if (localToSfCharConversionMap.ContainsKey(ch))
                {
                    sfItemNameChars.Add(localToSfCharConversionMap[ch]);
                }
                else if (ch_iter != len || charsIgnoredInSfItemNameIfTrailing.Contains(ch) == false)
                {
                    if (!charsIgnoredInSfItemName.Contains(ch))
                    {
                        sfItemNameChars.Add(ch);
                    }
                }
            }

            // A name made only of dropped characters or dots gives an empty string.
            return new string(sfItemNameChars.ToArray());
        }
    }
}
