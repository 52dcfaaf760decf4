using System;
using System.Security.Cryptography;

namespace DragonPop {
  /// <summary>
  /// IEncryptor that leaves data unchanged. Encrypt and Decrypt both return a fresh copy, so
  /// editing the result never changes the input. Decrypt always reports success because there is
  /// nothing to check.
  /// </summary>
  public class NullEncryptor : IEncryptor {

    public byte[] Encrypt(byte[] data) {
      byte[] encrypted = new byte[data.Length];
      Array.Copy(data, 0, encrypted, 0, data.Length);

      return encrypted;
    }

    public bool Decrypt(byte[] data, out byte[] decrypted) {
      byte[] _decrypted = new byte[data.Length];
      Array.Copy(data, 0, _decrypted, 0, data.Length);
      decrypted = _decrypted;

      return true;
    }
  }

}
