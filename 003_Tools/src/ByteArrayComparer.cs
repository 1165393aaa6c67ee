/*
 * Compares byte arrays by length and content so they can serve as keys in hashed collections, and
 * gives equal arrays equal hash codes.
 */
namespace Tools;

public class ByteArrayComparer : IEqualityComparer<byte[]>
{
    private bool Compare(byte[] hash1, byte[] hash2)
    {
        if (hash1.Length != hash2.Length) { return false; }
        for (var i = 0; i < hash1.Length; i++)
        {
            if ((hash1[i] ^ hash2[i]) != 0)
            {
                return false;
            }
        }
        return true;
    }

    public bool Equals(byte[] x, byte[] y) => Compare(x, y);

    public int GetHashCode(byte[] obj)
    {
        var hashcode = 19;
        foreach (var b in obj)
        {
            // For {1, 2} this gives (19*31+1)*31+2 = 18292.
            hashcode = hashcode * 31 + b;
        }
        return hashcode;
    }
}
