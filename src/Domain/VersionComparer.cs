using System;

namespace CloudConnector.Domain
{
    public static class VersionComparer
    {
        /// <summary>
        /// Compares dot-separated version numbers part by part as numbers, so "10" is above "9". A missing or non-numeric part counts as 0.
        /// </summary>
        /// <returns>A positive number if the second version is the higher one, a negative number if the first is, otherwise 0.</returns>
        public static int CompareVersionNumbers(string firstVersionNumber, string secondVersionNumber)
        {
            var firstParts = firstVersionNumber.Split('.');
            var secondParts = secondVersionNumber.Split('.');
            for (int i = 0; i < Math.Max(firstParts.Length, secondParts.Length); i++)
            {
                var comparison = GetPart(secondParts, i).CompareTo(GetPart(firstParts, i));
                if (comparison != 0)
                {
                    return comparison;
                }
            }

            return 0;
        }

        private static long GetPart(string[] parts, int index)
        {
            long part;
            return index < parts.Length && long.TryParse(parts[index], out part) ? part : 0;
        }
    }
}
