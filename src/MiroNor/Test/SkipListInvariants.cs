/*
 * Lets a type check its own invariants by passing each condition, with a description, to a
 * callback.
 */
using MiroNor.Collections;

namespace MiroNor.Test {
	delegate void Invariant(string description, bool condition);
	interface IHasInvariants {
		void CheckInvariants(Invariant invariant);
	}
}
