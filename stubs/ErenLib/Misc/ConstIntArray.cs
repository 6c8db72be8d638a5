// Stand-in for the maker's ErenLib (not to be had): an int array that is not changed after it is
// made, compared and hashed by its elements (used as a fingerprint of image sums).
using System;

namespace ErenLib.Misc
{
    public class ConstIntArray : IEquatable<ConstIntArray>
    {
        private readonly int[] _arr;
        private int? _hashCode;

        /// <summary>With copy false the array is kept by reference: the caller must not change it afterwards.</summary>
        public ConstIntArray(int[] arr, bool copy)
        {
            _arr = copy ? (int[])arr.Clone() : arr;
        }

        public int Length => _arr.Length;

        public int this[int i] => _arr[i];

        /// <summary>The elements never change, so a clone may share them.</summary>
        public ConstIntArray Clone()
        {
            return new ConstIntArray(_arr, false);
        }

        public bool Equals(ConstIntArray x)
        {
            if (x == null || x._arr.Length != _arr.Length) return false;
            for (int i = 0; i < _arr.Length; i++)
            {
                if (_arr[i] != x._arr[i]) return false;
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ConstIntArray);
        }

        public override int GetHashCode()
        {
            if (_hashCode == null)
            {
                var h = 17;
                foreach (var v in _arr) h = h * 31 + v;
                _hashCode = h;
            }
            return _hashCode.Value;
        }
    }
}
