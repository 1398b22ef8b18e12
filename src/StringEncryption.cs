/*
 * Encrypts and decrypts text with Rijndael, 128-bit block, under a 256-bit key that PBKDF2 derives
 * from a passphrase. EncryptString returns "iv:salt:ciphertext" with each part in Base64.
 * DecryptString splits that text, derives the same key from the embedded salt and reverses the
 * cipher. With dynamic false a fixed IV and salt are used, so the same input and passphrase always
 * give the same output.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// 使い方 : 暗号化・復号化したい文字列 + 暗号化するキー
/// 文字列の暗号化をする。
/// </summary>
public static class StringEncryption
{
    /************************************
     * PUBLIC VALIABLES
     * *********************************/
    
    /* ビット数 */
    public static readonly int KEY_LENGTH_BITS = 256;

    /* secure length */
    public static readonly int SALT_LENGTH = 8;
    
    /* デフォルトの中途キー */
    public static readonly byte[] DEFAULT_IV = new byte[] {1, 6, 0, 4, 8, 6, 7, 1, 9, 0, 5, 12, 7,  14,  1,  1};
    
    /* デフォルトのランダムキー */
    public static readonly byte[] DEFAULT_SALT = new byte[] {0, 0, 0, 0, 0, 0, 0, 0};

    private static readonly RNGCryptoServiceProvider _rng = new RNGCryptoServiceProvider();

    /// <summary>
    /// 文字列を復号
    /// </summary>
    public static string DecryptString(string ciphertext, string passphrase)
    {
        // The limit of 3 keeps any further ':' in the last section. Input with fewer than two
        // colons makes sections[1] or sections[2] throw IndexOutOfRangeException.
        string[] sections = ciphertext.Split(":".ToCharArray(), 3);
        byte[] iv         = Convert.FromBase64String(sections[0]);
        byte[] salt       = Convert.FromBase64String(sections[1]);
        byte[] ctBytes    = Convert.FromBase64String(sections[2]);
        byte[] key        = _DeriveKeyFromPassphrase(passphrase, salt);
        
        // 復号処理
        byte[] pt         = _DoCryptoOperation(ctBytes, key, iv, false);
        // Bytes are read as UTF-8, matching the string overload of EncryptString.
        return Encoding.UTF8.GetString(pt);
    }

    /// <summary>
    /// バイトの暗号化
    /// </summary>
    public static string EncryptString(byte[] plaintext, string passphrase, bool dynamic)
    {
        byte[] iv, salt, key;
        if (dynamic) {
            // 16 bytes matches Rijndael's default 128-bit block, which is the IV length it
            // expects.
            iv   = _GenerateRandomBytes(16);
            salt = _GenerateRandomBytes(SALT_LENGTH);
            key  = _DeriveKeyFromPassphrase(passphrase, salt);
        } else {
            iv   = DEFAULT_IV;
            salt = DEFAULT_SALT;
            key  = _DeriveKeyFromPassphrase(passphrase, salt);
        }
        byte[] ct = _DoCryptoOperation(plaintext, key, iv, true);
        return string.Format("{0}:{1}:{2}", Convert.ToBase64String(iv), Convert.ToBase64String(salt), Convert.ToBase64String(ct));
    }

    /// <summary>
    /// string → Encoding.UTF8.GetBytes(data)の仕組みが使われている
    /// </summary>
    public static string EncryptString(string plaintext, string passphrase, bool dynamic = true)
    {
        return EncryptString(Encoding.UTF8.GetBytes(plaintext), passphrase, dynamic);
    }

    /************************************
     * PRIVATE FUNCTION
     * *********************************/
    
    /* パスフレーズから鍵を生成 */
    private static byte[] _DeriveKeyFromPassphrase(string passphrase, byte[] salt, int iterationCount = 2000)
    {
        // Rfc2898DeriveBytes is PBKDF2 with HMAC-SHA1. Salt and iteration count must match on both
        // sides, and every caller here uses the default of 2000.
        Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(passphrase, salt, iterationCount);
        // 256 / 8 = 32 bytes, which makes Rijndael use a 256-bit key.
        return pbkdf2.GetBytes(KEY_LENGTH_BITS / 8);
    }
    
    /* ランダムバイナリ生成 */
    private static byte[] _GenerateRandomBytes(int lengthBytes)
    {
        byte[] a = new byte[lengthBytes];
        _rng.GetBytes(a);

        return a;
    }

    /* 暗号化or複合化処理 */
    private static byte[] _DoCryptoOperation(byte[] inputData, byte[] key, byte[] iv, bool encrypt)
    {
        byte[] res = null;
        using (RijndaelManaged rijndael = new RijndaelManaged()) {
            using (MemoryStream s = new MemoryStream()) {
                ICryptoTransform c = encrypt ? rijndael.CreateEncryptor(key, iv) : rijndael.CreateDecryptor(key, iv);
                // Disposing the CryptoStream writes the final padded block into s, so s.ToArray()
                // has to come after this using block.
                using (CryptoStream cs = new CryptoStream(s, c, CryptoStreamMode.Write)) {
                    cs.Write(inputData, 0, inputData.Length);
                }
                res = s.ToArray();
            }
        }
        return res;
    }
}
