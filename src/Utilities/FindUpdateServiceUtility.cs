/*
 * Derives a branch user name, branch name and cloud server host from a client certificate file
 * name. The user name is everything after the first underscore of the file name without its
 * extension. The last hyphen-separated part of that name is parsed as an index into a fixed host
 * list, and the first part is the branch. GetBranchUserNameAndCloudServerUrl chains these steps
 * and throws InvalidOperationException when the name or index cannot be obtained.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CloudConnector.Utilities
{
    public static class FindUpdateServiceUtility
    {
        #region Fields
        /// <summary>
        /// Position is the instance number: 0 selects the first host and 1 the second.
        /// IsValidCloudInstanceNumber bounds checks against this array's length.
        /// </summary>
        private static readonly string[] CloudServerUrls = new string[]
        {
            "demo-cloud.connector.example",
            "cloud.connector.example",
        };
        #endregion

        /// <summary>
        /// Takes the part after the last hyphen, so "branch-1" gives 1 and "a-b-7" gives 7. A name
        /// without a hyphen, or a non-numeric last part, gives null.
        /// </summary>
        public static int? GetCloudInstanceNumberFromUserName(string threefactorUserName)
        {
            String[] split = threefactorUserName.Split('-');
            if (split.Length < 2)
            {
                return null;
            }

            int instanceNumber;

            if (int.TryParse(split.Last(), NumberStyles.Any , CultureInfo.InvariantCulture, out instanceNumber) == false)
            {
                return null;
            }

            return instanceNumber;
        }

        /// <summary>
        /// Returns the text before the first hyphen, so "branch-1" gives "branch". A name without a
        /// hyphen gives null.
        /// </summary>
        public static string GetBranchNameFromUserName(string threeFactorUserName)
        {
            String[] split = threeFactorUserName.Split('-');
            if (split.Length < 2)
            {
                return null;
            }

            return split[0];
        }

        public static Tuple<string, string> GetBranchUserNameAndCloudServerUrl(string pathToClientCertificateFile)
        {
            var userName = GetCloudBranchUserName(pathToClientCertificateFile);
            if (string.IsNullOrEmpty(userName))
            {
                throw new InvalidOperationException(string.Format("Invalid file path of client certificate {0}. Could not get branch user name.", pathToClientCertificateFile));
            }

            var cloudIndexOrNull = FindUpdateServiceUtility.GetCloudInstanceNumberFromUserName(userName);
            // The range check must come first, because GetCloudServerUrl indexes the array without
            // any bounds check.
            if (cloudIndexOrNull.HasValue == false || FindUpdateServiceUtility.IsValidCloudInstanceNumber(cloudIndexOrNull.Value) == false)
            {
                throw new InvalidOperationException(string.Format("Could not get cloud instance number from branch user name: {0}", userName));
            }

            var url = FindUpdateServiceUtility.GetCloudServerUrl(cloudIndexOrNull.Value);

            return new Tuple<string, string>(userName, url);
        }

        /// <summary>
        /// An out-of-range number throws IndexOutOfRangeException, so callers check it with
        /// IsValidCloudInstanceNumber first.
        /// </summary>
        public static string GetCloudServerUrl(int cloudInstanceNumber)
        {
            return  CloudServerUrls[cloudInstanceNumber];
        }

        /// <summary>
        /// For example, "client_branch-1.pfx" becomes "client_branch-1", splits into "client" and
        /// "branch-1", and returns "branch-1". Later underscores are rejoined, so "a_b_c-0" gives
        /// "b_c-0", while a name with no underscore gives null.
        /// </summary>
        private static string GetCloudBranchUserName(string certificateFilePath)
        {
            var certificateFileNameWithoutExtension = Path.GetFileNameWithoutExtension(certificateFilePath);
            string[] split = certificateFileNameWithoutExtension.Split('_');
            if (split.Length < 2)
            {
                return null;
            }

            return string.Join("_", split.Skip(1).ToArray());
            
        }

        /// <summary>
        /// Accepts 0 through Length-1, which is 0 or 1 with the two hosts listed.
        /// </summary>
        public static bool IsValidCloudInstanceNumber(int instanceNumber)
        {
            return instanceNumber > -1 && instanceNumber < FindUpdateServiceUtility.CloudServerUrls.Length;
        }
    }
}
