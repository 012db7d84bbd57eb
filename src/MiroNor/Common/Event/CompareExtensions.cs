/*
 * Maps Compare values to C# operator text, to their logical negation and to their mirror for
 * swapped operands, carrying the IgnoreCase bit through negation and mirroring.
 */
namespace MiroNor.Common.Event {
	public static class CompareExtensions {
		/// <summary>
		/// Values outside the six plain operators, such as combinations carrying IgnoreCase, fall
		/// back to the enum member name.
		/// </summary>
		public static string AsCSharp(this Compare compare) {
			return compare switch
			{
				Compare.NotEqual => "!=",
				Compare.LessThan => "<",
				Compare.LessThanOrEqual => "<=",
				Compare.GreaterThan => ">",
				Compare.GreaterThanOrEqual => ">=",
				Compare.Equal => "==",
				_ => compare.ToString()
			};
		}

		/// <summary>
		/// IgnoreCase is set aside and re-added to the result, and all bits except those of Equal
		/// and NotEqual are masked off first; a value matching no case gives false with negate set
		/// to 0.
		/// </summary>
		public static bool TryNegate(this Compare compare, out Compare negate) {
			var modifier = compare & Compare.IgnoreCase;
			compare &= Compare.Equal | Compare.NotEqual;

			switch (compare) {
				case Compare.NotEqual:
					negate = Compare.Equal | modifier;
					return true;
				case Compare.LessThan:
					negate = Compare.GreaterThanOrEqual | modifier;
					return true;
				case Compare.LessThanOrEqual:
					negate = Compare.GreaterThan | modifier;
					return true;
				case Compare.GreaterThan:
					negate = Compare.LessThanOrEqual | modifier;
					return true;
				case Compare.GreaterThanOrEqual:
					negate = Compare.LessThan | modifier;
					return true;
				case Compare.Equal:
					negate = Compare.NotEqual | modifier;
					return true;
				default:
					negate = 0;
					return false;
			}
		}

		/// <summary>
		/// When exactly one of LessThan and GreaterThan is set, both bits are toggled to swap
		/// direction. Anything containing NotEqual is returned unchanged with true. Otherwise the
		/// result is true only if no bits beyond IgnoreCase, Equal, LessThan and GreaterThan are
		/// set, and mirror is written even when it is false.
		/// </summary>
		public static bool TryMirror(this Compare compare, out Compare mirror) {
			mirror = compare;

			if (compare.HasFlag(Compare.NotEqual)) {
				return true;
			}

			var lessThan = compare.HasFlag(Compare.LessThan);
			var greaterThan = compare.HasFlag(Compare.GreaterThan);

			if (lessThan ^ greaterThan) {
				mirror ^= Compare.LessThan | Compare.GreaterThan;
			}

			return (compare & (Compare.IgnoreCase | Compare.Equal | Compare.LessThan | Compare.GreaterThan)) == compare;
		}
	}
}
