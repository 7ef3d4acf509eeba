/*
 * Wraps a Stateless state machine that follows the app from start through login, onboarding and
 * content readiness, with branches for logout and re-authorization. The constructor sets every
 * permitted transition, and calling Configure again for the same state adds to that state's setup.
 * Callers check CanFire, send triggers through Fire, which queues them on the dispatcher, and
 * attach entry handlers with OnStateChange. Two flags record whether the NoUser or OnBoarding
 * states were ever entered.
 */
using System;
using SelreRia.Utilities;
using static Stateless.StateMachine<SelreRia.Models.StateManager.State, SelreRia.Models.StateManager.Triggers>;

namespace SelreRia.Models
{

    public class StateManager
    {
        public enum State
        {
            AppStart,
            AppInitialize,
            NoUser,
            LoggedIn,
            OnBoarding,
            OnBoarded,
            ContentReady,
            Syncing,
            ReAuthorizing
        }

        public enum Triggers
        {
            AppStarted,
            AppInitializedWithUser,
            AppInitializedNoUser,
            RequiresOnBoarding,
            OnBoarded,
            ContentConnected,
            Logout,
            ReAuth
        }

        /// <summary>
        /// Set by the entry actions of NoUser and OnBoarding. No member of this class resets them,
        /// so each stays true once its state has been entered.
        /// </summary>
        public bool WentToNoUserState { get; private set; }
        public bool WentToOnboardingState { get; private set; }

        private readonly Stateless.StateMachine<State, Triggers> _fsm;

        public Logger _logger;

        /// <summary>
        /// Reads the machine directly, so it does not yet show a trigger that Fire has queued but
        /// the dispatcher has not run.
        /// </summary>
        public State CurrentState => _fsm.State;

        public StateManager()
        {
            _logger = Logger.Create(this);

            _fsm = new Stateless.StateMachine<State, Triggers>(State.AppStart);

            // Normal path: AppStart goes on AppStarted to AppInitialize, on AppInitializedWithUser
            // to LoggedIn, on OnBoarded to OnBoarded, and on ContentConnected to ContentReady.
            // With RequiresOnBoarding, LoggedIn goes to OnBoarding first and then to OnBoarded. A
            // trigger that is neither permitted nor ignored in the current state makes Stateless
            // throw InvalidOperationException.
            _fsm.Configure(State.AppStart)
                .Permit( Triggers.AppStarted, State.AppInitialize);

            _fsm.Configure(State.AppInitialize)
                .Permit( Triggers.AppInitializedNoUser, State.NoUser)
                .Permit( Triggers.AppInitializedWithUser, State.LoggedIn);

            // NoUser ignores Logout, so a repeated logout keeps the state without an exception or
            // an entry action.
            _fsm.Configure(State.NoUser)
                .Permit(Triggers.AppInitializedWithUser, State.LoggedIn)
                .Ignore(Triggers.Logout);

            _fsm.Configure(State.LoggedIn)
                .Permit(Triggers.RequiresOnBoarding, State.OnBoarding)
                .Permit(Triggers.OnBoarded, State.OnBoarded);


            _fsm.Configure(State.NoUser)
                .OnEntry(() => WentToNoUserState = true);

            _fsm.Configure(State.OnBoarding)
                .Permit(Triggers.OnBoarded, State.OnBoarded);

            _fsm.Configure(State.OnBoarding)
                .OnEntry(() => WentToOnboardingState = true);

            _fsm.Configure(State.OnBoarded)
                .Permit(Triggers.ContentConnected, State.ContentReady);

            _fsm.Configure(State.OnBoarding)
                .Ignore(Triggers.RequiresOnBoarding);

            _fsm.Configure(State.OnBoarding)
                .Permit(Triggers.Logout, State.NoUser);

            _fsm.Configure(State.OnBoarded)
                .Permit(Triggers.Logout, State.NoUser);

            _fsm.Configure(State.ContentReady)
                .Permit(Triggers.Logout, State.NoUser);

            // RequiresOnBoarding from ContentReady returns to LoggedIn, not to OnBoarding, so a
            // second RequiresOnBoarding is needed to reach OnBoarding.
            _fsm.Configure(State.ContentReady)
                .Permit(Triggers.RequiresOnBoarding, State.LoggedIn);

            _fsm.Configure(State.LoggedIn)
                .Permit(Triggers.Logout, State.NoUser);


            // RE-AUTH STUFF

            _fsm.Configure(State.ReAuthorizing)
                .Permit(Triggers.AppInitializedWithUser, State.LoggedIn);

            _fsm.Configure(State.ReAuthorizing)
            .Permit(Triggers.Logout, State.NoUser);

            // ReAuth is ignored while already re-authorizing. This state is left only by
            // AppInitializedWithUser to LoggedIn or by Logout to NoUser.
            _fsm.Configure(State.ReAuthorizing)
                .Ignore(Triggers.ReAuth);

            _fsm.Configure(State.ContentReady)
                .Permit(Triggers.ReAuth, State.ReAuthorizing);
            _fsm.Configure(State.OnBoarded)
                .Permit(Triggers.ReAuth, State.ReAuthorizing);
            _fsm.Configure(State.LoggedIn)
                .Permit(Triggers.ReAuth, State.ReAuthorizing);

            // Runs after every transition and logs its source and destination.
            _fsm.OnTransitioned(t => { _logger.Info($"State Change:: {t.Source} => {t.Destination}", ".ctor"); });
        }

        /// <summary>
        /// Checks against the current state only, so a trigger queued by Fire but not yet run is
        /// not taken into account.
        /// </summary>
        public bool CanFire(Triggers trigger)
        {
            return _fsm.CanFire(trigger);
        }

        public void Fire(Triggers trigger)
        {
            try
            {
                // The transition is queued at Background priority and this method returns before
                // it runs. The state change and its entry actions therefore happen later, on the
                // dispatcher thread.
                ServiceContext.Instance.Dispatcher.InvokeAsync(() => { _fsm.Fire(trigger); }, System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (InvalidOperationException e)
            {
                _logger.Error("InvalidOperationException." + e.Message + ".", e, nameof(StateManager.Fire));
            }
        }

        /// <summary>
        /// Adds an entry action to the given state. It runs on every later entry into that state,
        /// alongside any entry actions already configured.
        /// </summary>
        public void OnStateChange(State state, Action<Transition> action)
        {
            _fsm.Configure(state)
                .OnEntry(action);
        }
    }
}
