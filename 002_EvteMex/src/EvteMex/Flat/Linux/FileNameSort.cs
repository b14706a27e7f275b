/*
 * Orders names the way people expect for numbered files, so file2 comes before file10. On Windows
 * it uses the native logical string compare; elsewhere it uses culture comparison with numeric
 * ordering, ignoring case.
 */
using System.Collections.Generic;

namespace EvteMex.Flat.Linux
{
    public class FileNameSort : System.Collections.IComparer
    {
        /// <summary>
        /// Shlwapi.dll exists only on Windows; elsewhere Compare uses the culture's numeric ordering.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string param1, string param2);

        public int Compare(object name1, object name2)
        {
            // Two nulls are equal and a single null sorts first; otherwise both values are
            // compared through ToString().
            if (name1 == null && name2 == null)
            {
                return 0;
            }

            if (name1 == null)
            {
                return -1;
            }

            if (name2 == null)
            {
                return 1;
            }

            if (!System.OperatingSystem.IsWindows())
            {
                return System.Globalization.CultureInfo.CurrentCulture.CompareInfo.Compare(name1.ToString(), name2.ToString(), System.Globalization.CompareOptions.IgnoreCase | System.Globalization.CompareOptions.NumericOrdering);
            }
            return StrCmpLogicalW(name1.ToString(), name2.ToString());

        }
    }
}
