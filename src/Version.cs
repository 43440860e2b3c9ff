/*
 * Reads the app's version code from a "version" text resource and formats it. The code is a
 * nine-digit integer with two digits each for major, minor and patch and three for build, so
 * 10203004 means 1.2.3 build 4. Code, DevVersionString and LiveVersionString each compute once and
 * cache, and both string properties derive from Code.
 */
using UnityEngine;

namespace QUARALIX.GALVEFEN_App
{
    public class Version
    {
        #region -- Members --
        /// <summary>
        /// -1 marks the code as not yet loaded; once read, Code never leaves it negative.
        /// </summary>
        static int code = -1;
        static string devVersion = null;
        static string liveVersion = null;
        #endregion

        #region -- Properties --
        public static int Code
        {
            get
            {
                if (code < 0)
                {
                    try
                    {
                        TextAsset verAsset = (TextAsset)Resources.Load("version", typeof(TextAsset));
                        if (verAsset != null)
                        {
                            // TryParse writes 0 on failure, so unreadable text yields 0 rather
                            // than -1; a missing resource leaves -1 until the check below.
                            int.TryParse(verAsset.text, out code);
                        }
                    }
                    catch { }
                }

                // Always ensure Version always has an actual value
                if (code < 0)
                {
                    code = 0;
                }

                return code;
            }
        }

        public static string DevVersionString
        {
            get
            {
                if (devVersion == null)
                {
                    devVersion = GetDevVersionString(Code);
                }
                return devVersion;
            }
        }

        public static string LiveVersionString
        {
            get
            {
                if (liveVersion == null)
                {
                    liveVersion = GetLiveVersionString(Code);
                }
                return liveVersion;
            }
        }
        #endregion

        #region -- Methods --
        public static string GetVersionCodeString(int code)
        {
            // Zero-pads to nine digits so the fixed substring positions work: 10203004 becomes
            // "010203004". Codes above 999999999 produce more digits and shift every field.
            return code.ToString("D9");
        }

        // returns version converted from a 9-digit integer code into a string
        public static string GetDevVersionString(int code)
        {
            string s = GetVersionCodeString(code);

            int major = int.Parse(s.Substring(0, 2));
            int minor = int.Parse(s.Substring(2, 2));
            int patch = int.Parse(s.Substring(4, 2));
            int build = int.Parse(s.Substring(6, 3));

            // For 10203004: major 1, minor 2, patch 3 and build 4 give "1.2.3b4"; the live form
            // gives "1.2.3".
            return major.ToString("0") + "." + minor.ToString("0") + "." + patch.ToString("0") + "b" + build.ToString("0");
        }

        // returns version converted from a 9-digit integer code into a string, omitting the build number, suitable for display on production apps
        public static string GetLiveVersionString(int code)
        {
            string s = GetVersionCodeString(code);

            int major = int.Parse(s.Substring(0, 2));
            int minor = int.Parse(s.Substring(2, 2));
            int patch = int.Parse(s.Substring(4, 2));

            return major.ToString("0") + "." + minor.ToString("0") + "." + patch.ToString("0");
        }

        /// <summary>
        /// Expects the padded nine-character string from GetVersionCodeString; a shorter string
        /// such as "1" makes Substring throw.
        /// </summary>
        public static int GetMajorNumber(string versionCode)
        {
            return int.Parse(versionCode.Substring(0, 2));
        }

        public static int GetMinorNumber(string versionCode)
        {
            return int.Parse(versionCode.Substring(2, 2));
        }

        public static int GetPatchNumber(string versionCode)
        {
            return int.Parse(versionCode.Substring(4, 2));
        }

        public static int GetBuildNumber(string versionCode)
        {
            return int.Parse(versionCode.Substring(6, 3));
        }

        public static int GetVersionCode(int major, int minor, int patch, int build)
        {
            // Inverse of the digit layout: (1, 2, 3, 4) gives 10203004. Minor and patch must stay
            // within 0..99 and build within 0..999, or they spill into the next field; patch 100
            // equals minor + 1.
            return (major * 10000000) + (minor * 100000) + (patch * 1000) + build;
        }

        // Compares the current code with supplied one, returns result of comparison
        // Use at patch level only, omits build version
        public static int CompareWithPatchVersion(int compareWith)
        {
            // Integer division by 1000 drops the build digits: 10203004 and 10203999 both become
            // 10203 and compare as equal.
            int patchVersion = Version.Code / 1000;
            int compareWithPatchVersion = compareWith / 1000;
            return patchVersion.CompareTo(compareWithPatchVersion);
        }
        #endregion
    }
}
