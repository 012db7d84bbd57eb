using System;
using System.Collections.Generic;
using System.Linq;

namespace MiroNor.Common.Utils
{
    /// <summary>
    /// A state machine whose transitions have names: walking a name takes the transition of that name that starts
    /// at the current state. Thread-safe; <see cref="Changed"/> is raised after each walk (outside the lock).
    /// </summary>
    /// <typeparam name="TState">The type of the states.</typeparam>
    public class NamedTransitionStateMachine<TState>
    {
        private readonly object _sync = new object();
        private readonly bool _changedOnSelfTransition;
        private readonly HashSet<TState> _states = new HashSet<TState>();
        private readonly Dictionary<string, List<Transition>> _transitions = new Dictionary<string, List<Transition>>();
        private TState _currentState;

        /// <param name="initialState">The state the machine starts in.</param>
        /// <param name="changedOnSelfTransition">Whether a transition from a state to itself raises <see cref="Changed"/>.</param>
        public NamedTransitionStateMachine(TState initialState, bool changedOnSelfTransition)
        {
            _currentState = initialState;
            _changedOnSelfTransition = changedOnSelfTransition;
        }

        /// <summary>
        /// Raised after the machine walked a transition.
        /// </summary>
        public event Action Changed;

        public TState CurrentState
        {
            get
            {
                lock (_sync)
                    return _currentState;
            }
        }

        public void AddState(TState state)
        {
            lock (_sync)
                _states.Add(state);
        }

        /// <summary>
        /// Creates a transition between two states added before; add it under a name with <see cref="AddTransition"/>.
        /// </summary>
        public Transition CreateTransition(TState from, TState to)
        {
            lock (_sync)
            {
                if (!_states.Contains(from))
                    throw new ArgumentException($"Unknown state {from}.", nameof(from));
                if (!_states.Contains(to))
                    throw new ArgumentException($"Unknown state {to}.", nameof(to));
            }
            return new Transition(from, to);
        }

        /// <summary>
        /// Adds transitions under a name (at most one of them may start at a given state).
        /// </summary>
        public void AddTransition(string name, params Transition[] transitions)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            lock (_sync)
            {
                if (!_transitions.TryGetValue(name, out var list))
                    _transitions[name] = list = new List<Transition>();
                foreach (var transition in transitions)
                {
                    if (list.Any(t => EqualityComparer<TState>.Default.Equals(t.From, transition.From)))
                        throw new ArgumentException($"Transition '{name}' already leaves state {transition.From}.", nameof(transitions));
                    list.Add(transition);
                }
            }
        }

        /// <summary>
        /// Walks the transition of the given name that starts at the current state; returns false when there is none.
        /// </summary>
        public bool TryWalk(string name)
        {
            bool raise;
            lock (_sync)
            {
                if (name == null || !_transitions.TryGetValue(name, out var list))
                    return false;

                var current = _currentState;
                var transition = list.FirstOrDefault(t => EqualityComparer<TState>.Default.Equals(t.From, current));
                if (transition == null)
                    return false;

                _currentState = transition.To;
                raise = _changedOnSelfTransition || !EqualityComparer<TState>.Default.Equals(transition.From, transition.To);
            }

            if (raise)
                Changed?.Invoke();
            return true;
        }

        /// <summary>
        /// A transition from one state to another.
        /// </summary>
        public sealed class Transition
        {
            internal Transition(TState from, TState to)
            {
                From = from;
                To = to;
            }

            public TState From { get; }

            public TState To { get; }
        }
    }
}
