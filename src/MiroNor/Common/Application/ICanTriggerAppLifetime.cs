namespace MiroNor.Common.Application
{
    /// <summary>
    /// Raises the events of <see cref="IAppLifetime"/>: called by the start-up runner and by the platform host.
    /// </summary>
    public interface ICanTriggerAppLifetime
    {
        /// <summary>
        /// RuntimeSetup raises Initializing/Initialized around initialisation and
        /// Finishing/Finished around shutdown.
        /// </summary>
        void AppIsInitializing();
        void AppIsInitialized();

        void AppIsPaused();
        void AppIsResumed();

        void AppIsActivated();
        void AppIsDeactivated();

        void AppIsStarted();
        void AppIsStopped();

        void AppIsFinishing();
        void AppIsFinished();
    }
}
