namespace MeldaRix.Services
{
    /// <summary>
    /// MD5 over the framework's implementation. Fed in pieces through HashCore and read through
    /// HashFinal, or in one call through ComputeHash; Initialize starts a new hash.
    /// </summary>
    public class MD5Managed
    {
        #region Accessors

        private readonly System.Security.Cryptography.MD5 _md5 = System.Security.Cryptography.MD5.Create();

        #endregion

        #region Methods

        public void Initialize()
        {
            _md5.Initialize();
        }

        public void HashCore(byte[] array, int ibStart, int cbSize)
        {
            _md5.TransformBlock(array, ibStart, cbSize, null, 0);
        }

        public byte[] HashFinal()
        {
            _md5.TransformFinalBlock(new byte[0], 0, 0);
            return _md5.Hash;
        }

        public byte[] ComputeHash(byte[] data)
        {
            return _md5.ComputeHash(data);
        }

        #endregion
    }
}
