/*
 * Runs a state machine whose states are objects keyed by an enum value, and which is itself a
 * state, so one machine can sit inside another as a single state. AddState hands each state the
 * machine's owner and key, Configure records the initial current and global keys, and Enter
 * switches to them. Each Execute asks the global state and then the current state for a
 * transition, applies it, and runs whichever state is then active. Interrupt transitions push the
 * current key on a stack and completing one pops it back, while GenericEnum wraps keys so
 * default(U) can mark "no state".
 */
using System;
using System.Collections.Generic;


namespace Welderix.Util {
    //------------------------------------------------------------------------
    //  Definition of class FSM:
    //
    //  Base class for a finite state machine.  The global state is
    //  updated before the current state.
    //------------------------------------------------------------------------

    //uses a generic struct enum across platforms
    //can be used to change the state of a type T through a state of an enum type U
    public class FiniteStateMachine<T, U> : FSMState<T, U> where U : struct, IConvertible, IComparable, IFormattable {
        /// <summary>
        /// Active state object; null before Enter, after Exit, or when the last key had no
        /// registered state.
        /// </summary>
        protected FSMState<T, U> CurrentState;
        protected GenericEnum<U> InitialState = new GenericEnum<U>();

        protected FSMState<T, U> CurrentGlobalState;
        protected GenericEnum<U> InitialGlobalState = new GenericEnum<U>();

        /// <summary>
        /// Key of the current state, updated by ChangeState even when no state is registered under
        /// it; compared against None to tell whether Enter must initialise.
        /// </summary>
        protected GenericEnum<U> currentState = new GenericEnum<U>();
        protected GenericEnum<U> currentGlobalState = new GenericEnum<U>();

        protected Stack<U> PreviousStateList;

        /// <summary>
        /// One table serves both current and global lookups, so a global state must be registered
        /// here like any other.
        /// </summary>
        protected Dictionary<U, FSMState<T, U>> States;

        public FiniteStateMachine(T owner) {
            Owner = owner;
            States = new Dictionary<U, FSMState<T, U>>();
            PreviousStateList = new Stack<U>();
            currentState   = GenericEnum<U>.None();
            currentGlobalState = GenericEnum<U>.None();
        }

        //Convinience property for simple FSMs
        public override U State {
            // Reads State from the active state object, which for a nested machine is the inner
            // machine's current key; with no active state this throws.
            get { return CurrentState.State; }
            set { 
                // Setting the key that is already current does nothing, so the state is not exited
                // and re-entered.
                if (currentState != value)
                    ChangeState(value);
            }
        }

        public U GlobalState {
            set { 
                if (currentGlobalState != value)
                    ChangeGlobalState(value);
            }
        }

        public FSMState<T, U> Current {
            get {
                return CurrentState;
            }
        }

        public void AddState(U key, FSMState<T, U> state) {
            if (!States.ContainsKey(key)) {
                // A state gets its owner and key only here, and a key already present is logged
                // and ignored rather than replaced.
                state.Owner = Owner;
                state.Key = key;
                States.Add(key, state);
            }
            else
                Debug.Log("Attempting to replace state: " + key);
        }

        public void Configure(U initState, U initGlobalState) {

            InitialState = initState;
            InitialGlobalState = initGlobalState;

            // default(U) doubles as "no state", so the enum's default value cannot serve as the
            // initial state.
            if (InitialState == GenericEnum<U>.None())
                Debug.Log("Invalid initial state: " + initState);
        }

        public void ChangeState(U NewState) {

            if (CurrentState != null)
                CurrentState.Exit();

            currentState.Value = NewState;
            CurrentState = null;

            // TryGetValue leaves CurrentState null when the key is missing; the key is still
            // recorded, and the message goes to the Error channel of Welderix.Util.Debug.
            States.TryGetValue(NewState, out CurrentState);

            if (CurrentState != null)
                CurrentState.Enter();
            else
                Debug.Log("Couldn't find state: " + NewState);

        }

        public void ChangeGlobalState(U NewState) {

            if (CurrentGlobalState != null)
                CurrentGlobalState.Exit();

            currentGlobalState.Value = NewState;
            CurrentGlobalState = null;

            States.TryGetValue(NewState, out CurrentGlobalState);

            if (CurrentGlobalState != null)
                CurrentGlobalState.Enter();
            else
                Debug.Log("Couldn't find state: " + NewState);
        }


        public void PushState(U NewState) {
            // Saves the key, not the state object, so popping looks the state up again and calls
            // its Enter.
            PreviousStateList.Push(currentState.Value);
            ChangeState(NewState);
        }

        public void PopState() {
            if (PreviousStateList.Count > 0) {
                U NewState = PreviousStateList.Pop();
                ChangeState(NewState);
            }
        }

        public override void Enter()
        {
            // Only initialises what is not already running, so a second Enter without an Exit
            // keeps the current states; the global state is skipped when none was configured.
            if (currentGlobalState == GenericEnum<U>.None() && InitialGlobalState != GenericEnum<U>.None())
                ChangeGlobalState(InitialGlobalState.Value);
            if (currentState == GenericEnum<U>.None())
                ChangeState(InitialState.Value);
        }

        public override void Execute()
        {
            if (CurrentGlobalState != null) {
                // The global state decides first, and only normal transitions apply to it; the
                // interrupt kinds are ignored here.
                TransitionType transition = TransitionType.TRANS_NORMAL;
                U NewState = CurrentGlobalState.Transition(out transition);
                if (!NewState.Equals(currentGlobalState.Value))
                    switch (transition) {
                        case TransitionType.TRANS_NORMAL:
                            GlobalState = NewState;
                            break;
                        
                        case TransitionType.TRANS_INTERRUPT:
                            break;

                        case TransitionType.TRANS_INTERRUPT_COMPLETE:
                            break;
                    }
                // Rechecked because the change above may have found no registered state.
                if (CurrentGlobalState != null)
                    CurrentGlobalState.Execute();
            }

            if (CurrentState != null) {
                TransitionType transition = TransitionType.TRANS_NORMAL;
                U NewState = CurrentState.Transition(out transition);
                // A transition fires only when the returned key differs from the current one, so a
                // state returning its own key stays.
                if (!NewState.Equals(currentState.Value))
                    switch (transition) {
                        case TransitionType.TRANS_NORMAL:
                            State = NewState;
                            break;

                        case TransitionType.TRANS_INTERRUPT:
                            // Example: Patrol returns (Attack, TRANS_INTERRUPT), so Patrol is
                            // pushed and Attack entered; later Attack returns any other key with
                            // TRANS_INTERRUPT_COMPLETE, that key is ignored, and PopState exits
                            // Attack and re-enters Patrol.
                            PushState(NewState);
                            break;

                        case TransitionType.TRANS_INTERRUPT_COMPLETE:
                            PopState();
                            break;
                    }
                if (CurrentState != null)
                    CurrentState.Execute();
            }
        }

        public override void Exit()
        {
            // Setting both keys back to None is what makes a later Enter start again from the
            // configured initial states; with no state registered under the default value, each
            // change also logs that it found none.
            ChangeGlobalState(GenericEnum<U>.None());
            ChangeState(GenericEnum<U>.None());
        }
    }

    public enum TransitionType
    {
        TRANS_NORMAL,
        TRANS_INTERRUPT,
        TRANS_INTERRUPT_COMPLETE
    }

    //--------------------------------------------------------------------------
    // State base class of a state in a FiniteStateMachine
    // State can belong to an FSM parent directly, or to a child FSM contained 
    // by a parent state in a parent FSM
    //--------------------------------------------------------------------------
    public abstract class FSMState<T, U> where U : struct, IConvertible, IComparable, IFormattable 
    {
        protected T _owner;
        protected GenericEnum<U> _state = new GenericEnum<U>();
        
        protected FSMState() {}

        public abstract void Enter();
        public abstract void Execute();
        public abstract void Exit();

        //default transition is not to transition
        public virtual U Transition(out TransitionType type) {
            // Returning its own key with a normal type means no change, since Execute acts only on
            // a differing key.
            type = TransitionType.TRANS_NORMAL;
            return _state.Value;
        }

        public virtual U State {
            get { return _state.Value; }
            set { }
        }

        /// <summary>
        /// Set only by AddState; this key is what the default Transition and State return.
        /// </summary>
        internal U Key {
            set { _state.Value = value; }
        }

        public T Owner {
            get { return _owner; }
            internal set { _owner = value; }
        }
    }

    //--------------------------------------------------------------------------
    // Generic Enum
    //--------------------------------------------------------------------------
    // this is the missing "parts" of a C# enum type.  Spec does not allow for
    // enums to implement interfaces.
    //--------------------------------------------------------------------------
    public class GenericEnum<U> where U : struct, IConvertible, IComparable, IFormattable {

        protected static class Operator {
 
            private static readonly U none;

            static Operator() {
                GenericEnum<U>.Operator.none = default(U);
            }

            public static U None {
                get { return GenericEnum<U>.Operator.none; }
            }

            public static bool Equal(U val1, U val2) {
                return val1.Equals(val2);
            }
        }

        protected U _value;

        // constructors
        public GenericEnum() {
            _value = GenericEnum<U>.Operator.None;
        }

        public GenericEnum(U val) {
            _value = val;
        }

        public U Value {
            get { return _value; }
            set { _value = value; }
        }

        // operators
        public static implicit operator GenericEnum<U>(U src) {
            // Lets a raw key be assigned or compared wherever a wrapper is expected, as in
            // InitialState = initState.
            return new GenericEnum<U>(src);
        }

        public static U None() {
            return GenericEnum<U>.Operator.None;
        }

        public static bool operator ==(GenericEnum<U> one, GenericEnum<U> other) {
            // Compares wrapped values rather than references; both operands must be non-null
            // because _value is read directly.
            return GenericEnum<U>.Operator.Equal(one._value, other._value);
        }
        public static bool operator !=(GenericEnum<U> one, GenericEnum<U> other) {
            return !GenericEnum<U>.Operator.Equal(one._value, other._value);
        }

        public static bool operator ==(GenericEnum<U> one, U other) {
            return one == (GenericEnum<U>)other;
        }
        public static bool operator !=(GenericEnum<U> one, U other) {
            return one != (GenericEnum<U>)other;
        }

        // standard methods
        public override bool Equals(object obj) {
            // Matches only another wrapper with an equal value; a bare U passed as object is boxed
            // as U and gives false.
            if (obj is GenericEnum<U>)
                return (GenericEnum<U>)obj == this;
            return false;
        }

        // get hash code
        public override int GetHashCode() {
            return _value.GetHashCode();
        }

        public override string ToString() {
            return _value.ToString();
        }
    }
}
