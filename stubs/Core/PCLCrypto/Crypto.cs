// Replaces PCLCrypto's hash algorithm provider, handing the work to System.Security.Cryptography.
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum HashAlgorithm
    {
        Sha256
    }

    public interface IHashAlgorithmProvider
    {
        byte[] HashData(byte[] data);
    }

    public interface IHashAlgorithmProviderFactory
    {
        IHashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm);
    }

    public static class WinRTCrypto
    {
        public static IHashAlgorithmProviderFactory HashAlgorithmProvider { get; } = new HashAlgorithmProviderFactory();

        private class HashAlgorithmProviderFactory : IHashAlgorithmProviderFactory
        {
            public IHashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm) => new Provider(algorithm);
        }

        private class Provider : IHashAlgorithmProvider
        {
            /// <summary>
            /// The algorithm argument is ignored and every provider hashes with SHA-256, whereas
            /// PCLCrypto chooses the hash from it.
            /// </summary>
            public Provider(HashAlgorithm algorithm)
            {
            }

            public byte[] HashData(byte[] data) => SHA256.HashData(data);
        }
    }
}
