using System;
using System.Text;

namespace CloudConnector.Utilities
{
    public static class SecureLiteralsUtility
    {
        public static String Obfuscate(String plainText)
        {
            byte[] encryptionKey = Encoding.ASCII.GetBytes("OBFUSCATION_KEY_PLACEHOLDER");

            byte[] plainBytes = Encoding.Default.GetBytes(plainText);
            byte[] cypherBytes = new byte[plainBytes.Length];
            int keyPosition = 0;
            for (int plainPosition = 0; plainPosition < plainBytes.Length; plainPosition++)
            {
                // The key index wraps to 0 after the last key byte, so the key repeats over input
                // longer than itself.
                if (keyPosition >= encryptionKey.Length)
                {
                    keyPosition = 0;
                }
                cypherBytes[plainPosition] = (byte) (plainBytes[plainPosition] ^ encryptionKey[keyPosition++]);
            }
            String cypherText = Convert.ToBase64String(cypherBytes);

            return cypherText;
        }

        public static String DeObfuscate(String cypherText)
        {
            if (String.IsNullOrEmpty(cypherText))
            {
                return string.Empty;
            }

            byte[] encryptionKey = Encoding.ASCII.GetBytes("OBFUSCATION_KEY_PLACEHOLDER");

            // Input that is not valid Base64 throws FormatException here.
            byte[] cypherBytes = Convert.FromBase64String(cypherText);
            byte[] plainBytes = new byte[cypherBytes.Length];
            int keyPosition = 0;
            for (int cypherPosition = 0; cypherPosition < cypherBytes.Length; cypherPosition++)
            {
                if (keyPosition >= encryptionKey.Length)
                {
                    keyPosition = 0;
                }
                plainBytes[cypherPosition] = (byte) (cypherBytes[cypherPosition] ^ encryptionKey[keyPosition++]);
            }
            String plainText = Encoding.Default.GetString(plainBytes);

            return plainText;
        }
    }
}
