using System;

namespace Scanner_OCR_Tool
{
    public class PlatformHelper
    {
        /// <summary>
        /// Reads the runtime's major version from Environment.Version, and any value other than 10
        /// gives true.
        /// </summary>
        public bool IsWin32Program()
        {
            if (Environment.Version.Major != 10)
                return true;
            return false;
        }

        /// <summary>
        /// Tests the same value as IsWin32Program with the opposite result, so exactly one of them
        /// returns true.
        /// </summary>
        public bool IsUWPProgram()
        {
            if (Environment.Version.Major == 10)
                return true;
            return false;
        }
    }
}
