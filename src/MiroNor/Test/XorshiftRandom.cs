namespace MiroNor.Test {
	/// <summary>
	/// Marsaglia の xorshift (128 ビット) による高速な擬似乱数生成器です。
	/// </summary>
	sealed class XorshiftRandom {
		/// <summary>
		/// Fixed seed: every instance yields the same sequence, which keeps tests repeatable.
		/// </summary>
		private uint _x = 123456789;
		private uint _y = 362436069;
		private uint _z = 521288629;
		private uint _w = 88675123;

		/// <summary>
		/// 0 以上 <see cref="int.MaxValue"/> 以下の乱数を返します。
		/// </summary>
		public int Next() {
			var t = _x ^ (_x << 11);
			_x = _y;
			_y = _z;
			_z = _w;
			_w = _w ^ (_w >> 19) ^ t ^ (t >> 8);
			// Masking off the sign bit keeps the result in 0..int.MaxValue.
			return (int)(_w & int.MaxValue);
		}
	}
}
