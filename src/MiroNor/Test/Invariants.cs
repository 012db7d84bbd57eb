namespace MiroNor.Test {
	static class Invariants {
		/// <summary>
		/// <paramref name="target"/> の不変条件を <paramref name="invariant"/> で検査します。
		/// </summary>
		public static void Check(IHasInvariants target, Invariant invariant) {
			// Does no checking itself; the target decides how a broken invariant is reported.
			target.CheckInvariants(invariant);
		}
	}
}
