/*
 * Models the lifecycle of a pausable component as a state machine with named transitions. The
 * constructor registers six states and, for each transition name, one or more source-to-target
 * edges. A walk then moves the machine only when the current state matches an edge under that
 * name. A typical cycle is Idle -Start-> Restoring -UnPaused-> Active -Pause-> Pausing -Paused->
 * Paused -UnPause-> Activating -UnPaused-> Active. Each walk attempt and its outcome is written to
 * the diagnostic log.
 */
using MiroNor.Common.Log;
using MiroNor.Common.Utils;

namespace MiroNor.Common.Application
{
    internal class PauseStateMachine : NamedTransitionStateMachine<PauseStateMachine.States>
    {
        private readonly ILogging _logging;

        public PauseStateMachine(ILogging logging)
            : this(States.Idle, logging)
        {
        }

        /// <summary>
        /// Registers every state before creating any transition. Several transition names group
        /// edges from different source states, so the same name can be walked from more than one
        /// state.
        /// </summary>
        internal PauseStateMachine(States initialState, ILogging logging)
            : base(initialState, false)
        {
            _logging = logging;

            _logging.Diagnostic($"{nameof(PauseStateMachine)}: Initial state: {initialState}.");

            AddState(States.Idle);
            AddState(States.Restoring);
            AddState(States.Activating);
            AddState(States.Pausing);
            AddState(States.Active);
            AddState(States.Paused);

            var start = CreateTransition(States.Idle, States.Restoring);
            AddTransition(nameof(Transitions.Start), start);
            var restoringToActive = CreateTransition(States.Restoring, States.Active);
            var activatingToActive = CreateTransition(States.Activating, States.Active);
            // UnPaused finishes both the initial restore and a later un-pause, so it is accepted
            // from Restoring or from Activating.
            AddTransition(nameof(Transitions.UnPaused), restoringToActive, activatingToActive);
            var paused = CreateTransition(States.Restoring, States.Paused);
            var pausedEx = CreateTransition(States.Pausing, States.Paused);
            // Paused is accepted both straight out of Restoring and at the end of a Pause request
            // that is still in Pausing.
            AddTransition(nameof(Transitions.Paused), paused, pausedEx);
            var pause = CreateTransition(States.Active, States.Pausing);
            AddTransition(nameof(Transitions.Pause), pause);
            var pausedToActivating = CreateTransition(States.Paused, States.Activating);
            AddTransition(nameof(Transitions.UnPause), pausedToActivating);
            var stop1 = CreateTransition(States.Idle, States.Idle);
            var stop2 = CreateTransition(States.Restoring, States.Idle);
            var stop3 = CreateTransition(States.Activating, States.Idle);
            var stop4 = CreateTransition(States.Active, States.Idle);
            var stop5 = CreateTransition(States.Pausing, States.Idle);
            var stop6 = CreateTransition(States.Paused, States.Idle);
            // Stop has one edge from each of the six states, including Idle back to Idle, so Stop
            // never depends on where the machine currently is.
            AddTransition(nameof(Transitions.Stop), stop1, stop2, stop3, stop4, stop5, stop6);
            var rollback1 = CreateTransition(States.Pausing, States.Active);
            var rollback2 = CreateTransition(States.Activating, States.Paused);
            // Rollback undoes an in-flight step: Pausing returns to Active and Activating returns
            // to Paused.
            AddTransition(nameof(Transitions.Rollback), rollback1, rollback2);
        }

        public bool TryWalk(Transitions transition)
        {
            // Passes the enum member name, which matches the names registered with nameof in the
            // constructor.
            var isTransitionWalked = TryWalk(transition.ToString());

            _logging.Diagnostic(
                $"{nameof(PauseStateMachine)}: Walking to transition `{transition}` {(isTransitionWalked ? "succeed" : "failed")}. Current state: {CurrentState}.");

            return isTransitionWalked;
        }

        public enum States
        {
            Idle,
            Restoring,
            Active,
            Paused,
            Pausing,
            Activating
        }

        public enum Transitions
        {
            Start,
            Pause,
            Paused,
            UnPause,
            UnPaused,
            /// <summary>
            /// Activated is an alias with the same numeric value as UnPaused.
            /// </summary>
            Activated = UnPaused,
            Stop,
            Rollback
        }
    }
}
