namespace welsaFen.Security.Cryptography
{
    using System;

    /// <summary>
    /// HMAC construction over MD5 with a 64-byte block. The key is folded into the inner and outer
    /// pads whenever it is set, so ComputeHash only has to concatenate and hash.
    /// </summary>
    public sealed class HMACMD5
    {
        private const int BLOCK_SIZE = 64;

        private byte[] _key;
        private byte[] _inner, _outer;

        public HMACMD5(string key)
            : this(key, System.Text.Encoding.UTF8)
        {
        }

        /// <summary>
        /// Converts the input string based on the encoding method, then uses
        /// the byte array as the key input.
        /// </summary>
        public HMACMD5(string key, System.Text.Encoding encoding)
            : this(encoding.GetBytes(key))
        {
        }

        public HMACMD5(byte[] key)
        {
            InitializeKey(key);
        }

        public byte[] Key
        {
            get { return _key; }
            set { InitializeKey(value); }
        }

        /// <summary>
        /// HMACMD5 the specified string.
        /// </summary>
        /// <returns>Returns a System.Byte[16] array containing the HMACMD5 hash.</returns>
        public byte[] ComputeHash(string buffer)
        {
            return ComputeHash(buffer, System.Text.Encoding.UTF8);
        }
        
        /// <summary>
        /// Converts the input string based on the encoding method, then HMACMD5
        /// the resulting byte array.
        /// </summary>
        /// <returns>Returns a System.Byte[16] array containing the HMACMD5 hash.</returns>
        public byte[] ComputeHash(string buffer, System.Text.Encoding encoding)
        {
            return ComputeHash(encoding.GetBytes(buffer));
        }

        /// <summary>
        /// HMACMD5 the specified byte array.
        /// </summary>
        /// <returns>Returns a System.Byte[16] array containing the HMACMD5 hash.</returns>
        public byte[] ComputeHash(byte[] buffer)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer", "The input cannot be null.");
            // The inner digest is MD5(key^0x36 pad || message), and the outer one is MD5(key^0x5C
            // pad || inner digest). Swapping the pads or the nesting order gives a different
            // 16-byte result.
            return MD5.GetHash(Combine(_outer, MD5.GetHash(Combine(_inner, buffer))));
        }

        /// <summary>
        /// HMACMD5s the specified string. The resulting hash is converted to its 
        /// base-64 string representation.
        /// </summary>
        /// <returns>Returns a base-64 string representation of the HMACMD5 hash in
        /// a System.String object.</returns>
        public string ComputeHashToBase64String(string buffer)
        {
            return System.Convert.ToBase64String(ComputeHash(buffer, System.Text.Encoding.UTF8));
        }
        
        /// <summary>
        /// Converts the input string based on the encoding method, then uses
        /// the byte array as the input for HMACMD5. The resulting hash is converted
        /// to its base-64 string representation.
        /// </summary>
        /// <returns>Returns a base-64 string representation of the HMACMD5 hash in
        /// a System.String object.</returns>
        public string ComputeHashToBase64String(string buffer, System.Text.Encoding encoding)
        {
            return System.Convert.ToBase64String(ComputeHash(buffer, encoding));
        }

        /// <summary>
        /// An empty key is accepted; both pads then hold only their constant bytes.
        /// </summary>
        private void InitializeKey(byte[] key)
        {
            if (key == null)
                throw new ArgumentNullException("key", "The Key cannot be null.");
            
            // As stated in RFC 2104, if the key is larger than the block size
            // then the key should be hashed with MD5 and the resulting hash is used as
            // the key to the calculation.
            if (key.Length > BLOCK_SIZE)
                _key = MD5.GetHash(key);
            else
                _key = key;
            
            UpdateIOPadBuffers();
        }

        /// <summary>
        /// Pads are refilled with the constants on every key change, so a new key is never XORed on
        /// top of the previous one. For a 20-byte key, bytes 20..63 stay 0x36/0x5C, which is the
        /// same as zero-padding the key.
        /// </summary>
        private void UpdateIOPadBuffers()
        {
            if (_inner == null)
                _inner = new byte[BLOCK_SIZE];
            if (_outer == null)
                _outer = new byte[BLOCK_SIZE];
            for (int i = 0; i < BLOCK_SIZE; i++)
            {
                _inner[i] = 0x36;
                _outer[i] = 0x5C;
            }
            // Key.Length is at most 64 here, because longer keys were replaced by their 16-byte
            // hash, so indexing the pads stays in range.
            for (int i = 0; i < this.Key.Length; i++)
            {
                _inner[i] ^= this.Key[i];
                _outer[i] ^= this.Key[i];
            }
        }

        /// <summary>
        /// Builds a new array; neither input is modified.
        /// </summary>
        private byte[] Combine(byte[] first, byte[] second)
        {
            byte[] combined = new byte[first.Length + second.Length];
            for (int i = 0; i < first.Length; i++)
                combined[i] = first[i];
            for (int i = 0; i < second.Length; i++)
                combined[i + first.Length] = second[i];
            return combined;
        }
    }
}
