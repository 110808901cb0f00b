// ReSharper disable once CheckNamespace


namespace welsaFen.Security.Cryptography
{
    /// <summary>
    /// ABCD Struct
    /// </summary>
    internal struct ABCDStruct
    {
        /// <summary>
        /// Four unsigned 32-bit words; being a struct, each copy is independent.
        /// </summary>
        public uint A;
        public uint B;
        public uint C;
        public uint D;
    }
}
