namespace DragonPop
{
    public interface IEncryptor
    {
        byte[] Encrypt(byte[] data);

        /// <summary>
        /// False when the data cannot be read back, for example after it was altered.
        /// </summary>
        bool Decrypt(byte[] data, out byte[] decrypted);
    }
}
