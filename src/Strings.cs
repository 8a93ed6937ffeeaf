/*
 * Decodes string literals by XOR with a 16-byte key read from an embedded manifest resource whose
 * name GetResourceName builds at runtime. The static constructor creates the single StringTable,
 * so the key is loaded on the first DecodeString call.
 */
using System;
using System.IO;
using System.Reflection;

internal sealed class Strings
{
    private sealed class StringTable
    {
        private static readonly ResourceNameDelegate fx;
        public static readonly StringTable Instance;
        byte[] bytes;

        static StringTable()
        {
            fx = new ResourceNameDelegate(GetResourceName);
            Instance = new StringTable();
        }

        private StringTable()
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(fx.Invoke());
            // If the resource is absent, bytes stays null and every later Decode throws.
            if (stream != null)
            {
                bytes = new byte[16];
                stream.Read(bytes, 0, bytes.Length);
            }
        }

        public string Decode(string s, int q)
        {
            char[] c = s.ToCharArray();
            int l = c.Length;

            while (--l >= 0)
            {
                // The mask is the same for every character, so applying it twice restores the
                // input; for q = 0xE196, q & 0xF picks key byte 6, ORed with 0xE196.
                c[l] = (char)(c[l] ^ (bytes[q & 0xF] | q));
            }

            return String.Intern(new string(c));
        }
    }

    private delegate string ResourceNameDelegate();

    public static string DecodeString(string s, int q)
    {
        return String.Intern(StringTable.Instance.Decode(s, q));
    }

    public static string GetResourceName()
    {
        char[] c = "ÊéÃÛ".ToCharArray();
        for (int l = c.Length; --l != -1; )
        {
            c[l] = (char)(c[l] ^ ~0xB1);
        }
        return new string(c);
    }
}
