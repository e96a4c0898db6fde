// Stand-in for the Nolics ORMapper library (which can't be had here): the base of the generated
// primary and foreign key classes.
using System;

namespace Nolics.ORMapper.Base
{
    /// <summary>A key made of one or more values; a key built from DBNull is the null key.</summary>
    public abstract class ObKey
    {
        private readonly OdbDataProvider provider;
        private readonly bool isNull;

        protected ObKey(OdbDataProvider provider)
        {
            this.provider = provider;
        }

        protected ObKey(ObKey key)
        {
            provider = key.provider;
            isNull = key.isNull;
        }

        protected ObKey(OdbDataProvider provider, DBNull _null)
        {
            this.provider = provider;
            isNull = true;
        }

        public OdbDataProvider Provider
        {
            get { return provider; }
        }

        public bool IsNull
        {
            get { return isNull; }
        }

        public abstract object[] Keys();

        protected abstract bool KeysEqual(ObKey key);

        protected abstract int KeysHash();

        protected static int AddHash(int hash1, int hash2)
        {
            return unchecked(hash1 * 31 + hash2);
        }

        public override bool Equals(object obj)
        {
            ObKey other = obj as ObKey;
            if (other == null || other.GetType() != GetType() || other.isNull != isNull)
                return false;
            return isNull || KeysEqual(other);
        }

        public override int GetHashCode()
        {
            return isNull ? 0 : KeysHash();
        }
    }
}
