using System;
using System.Security.Cryptography;

namespace DragonPop {
  /*
  * This presents a basic form of encryption.
  * An XOR pass is applied to the data, stored as $xored
  * The XOR'ed data is munged together with some salt, stored as $munged
  * SHA1 the $munged data, stored as $digest
  * Munge $digest and $xored together.
  *
  *   o-----------------------o
  *   |     DATA    SALT      |
  *   |     |         |       |
  *   |    XOR        |       |
  *   |     |         |       |
  *   | XOR'ed DATA   |       |
  *   |     |         |       |
  *   |     o----MUNGE       |
  *   |          |           |
  *   |          o---------- SHA1
  *   |          |           |
  *   |     |         |       |
  *   |     o--MUNGE--o       |
  *   |          ^            |
  *   |          |            |
  *   o~=~=~=~=~=|=~=~=~=~=~=~o
  *              |
  *   o~=~=~=~=~=|=~=~=~=~=~=~o
  *   |          |            |
  *   |          v            |
  *   |     |         |       |
  *   |     o--MUNGE--o       |
  *   |          |            |
  *   |          o---------- SHA1
  *   |          |            ^
  *   |          v            |
  *   |     o-MUNGE-o         |
  *   |     |  |    |         |
  *   |     |  o-- XOR        |
  *   |     |       |         |
  *   |     |   XOR'ed DATA   |
  *   |     |       |         |
  *   |     o------ XOR       |
  *   |          |            |
  *   |        DATA           |
  *   |                       |
  *   o-----------------------o
  */
  public class HashedXorEncryptor : IEncryptor {

    private byte[] salt;
    private byte[] key;

    /// <summary>
    /// key must be non-empty, because Xor indexes it with a modulo of its length.
    /// </summary>
    public HashedXorEncryptor(byte[] salt, byte[] key) {
      this.salt = salt;
      this.key = key;
    }

    /// <summary>
    /// Output is the 20-byte SHA1 of xored data plus salt, followed by the xored data. 10 input
    /// bytes become 30.
    /// </summary>
    public byte[] Encrypt(byte[] data) {
      byte[] xored = Xor(data, key);
      byte[] munged = Munge(xored, salt);
      byte[] digest = Sha1(munged);
      return Munge(digest, xored);
    }

    /// <summary>
    /// Needs the 20-byte digest plus at least one data byte. Anything of 20 bytes or fewer is
    /// refused, and decrypted is null.
    /// </summary>
    public bool Decrypt(byte[] data, out byte[] decrypted) {
      // fail
      if (data.Length < 21) {
        decrypted = null;
        return false;
      }

      // Everything after the digest is the xored data, e.g. 30 bytes leave 10.
      byte[] xored = new byte[data.Length - 20];
      Array.Copy(data, 20, xored, 0, data.Length - 20);

      byte[] munged = Munge(xored, salt);
      byte[] digest = Sha1(munged);

      // The digest is recomputed with the same salt. Any differing byte rejects the whole input.
      for (int i = 0, l = 20; i < l; i++) {
        if (data[i] != digest[i]) {
          decrypted = null;
          return false;
        }
      }

      decrypted = Xor(xored, key);
      return true;
    }

    private byte[] Xor(byte[] data, byte[] key) {
      byte[] result = new byte[data.Length];
      for (int i = 0, l = data.Length; i < l; i++) {
        // The key repeats across the data, e.g. with a 4-byte key, byte 5 uses key byte 1.
        result[i] = (byte)(data[i] ^ key[i % key.Length]);
      }
      return result;
    }

    private byte[] Sha1(byte[] data) {
      using (SHA1Managed sha = new SHA1Managed()) {
        return sha.ComputeHash(data);
      }
    }

    /// <summary>
    /// Plain concatenation of a then b, e.g. 3 and 2 bytes give 5.
    /// </summary>
    private byte[] Munge(byte[] a, byte[] b) {
      byte[] result = new byte[a.Length + b.Length];

      Array.Copy(a, 0, result, 0, a.Length);
      Array.Copy(b, 0, result, a.Length, b.Length);

      return result;
    }
  }

}
