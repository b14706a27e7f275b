using System.Collections.Generic;

namespace EvteMex.Flat.Linux
{
    public class FileNameSort : System.Collections.IComparer
    {
        /// <summary>
        /// Shlwapi.dll exists only on Windows, so calling Compare elsewhere fails when the function
        /// is first resolved.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Shlwapi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string param1, string param2);

        public int Compare(object name1, object name2)
        {
            // Nulls sort before any name.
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

            // Runs of digits compare by numeric value, so "file2" sorts before "file10".
            return StrCmpLogicalW(name1.ToString(), name2.ToString());

        }
    }
}
