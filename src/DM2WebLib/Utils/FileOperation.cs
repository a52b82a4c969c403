using System.Linq;
using System.Text;

namespace DM2WebLib.Utils
{
    public static class FileOperation
    {
        private static readonly char[] InvalidFileNameChars = "<>:\"/\\|?*".ToCharArray();

        /// <summary>
        /// Replaces the characters a file name may not hold (on any system: control characters and
        /// &lt;&gt;:"/\|?*) with the given character. trim also drops spaces and dots at both ends.
        /// </summary>
        public static string RemoveInvalidFileNameCharacter(string fileName, char replacement, bool trim)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }
            StringBuilder sb = new StringBuilder(fileName.Length);
            foreach (char c in fileName)
            {
                sb.Append(char.IsControl(c) || InvalidFileNameChars.Contains(c) ? replacement : c);
            }
            string name = sb.ToString();
            return trim ? name.Trim(' ', '.') : name;
        }
    }
}
