/*
 * Declares the WCF service contract through which another process can drive the application. It
 * offers transport commands, settings for trace count, duration and interval, a storage switch,
 * calibration and per-head acquisition. It also answers queries for the port number and the
 * current head.
 */
using System.ServiceModel;

namespace ZenbeLor.Mobius.Services
{
    [ServiceContract]
    public interface IMobiusService
    {
        #region Operation Contracts

        // Transport
        [OperationContract]
        void Play();

        [OperationContract]
        void Record();

        [OperationContract]
        void Pause();

        [OperationContract]
        void Stop();

        // Actions
        [OperationContract]
        void SetNumTraces(int nTraces);

        /// <summary>
        /// Duration is passed as whole hours and minutes plus fractional seconds; SetTraceInterval
        /// splits its value the same way.
        /// </summary>
        [OperationContract]
        void SetTraceDuration(int traceDuration_hours, int traceDuration_mins, double traceDuration_secs);

        [OperationContract]
        void SetTraceInterval(int traceInterval_hours, int traceInterval_mins, double traceInterval_secs);

        [OperationContract]
        void SetEnableStorage(bool storageOn);

        [OperationContract]
        void Calibrate(int head);

        [OperationContract]
        int GetPortNumber();

        [OperationContract]
        int GetHead();

        [OperationContract]
        void SwitchToThisWindow();

        [OperationContract]
        void SaveChanges();

        [OperationContract]
        void SetHeadSwitchDelay(int head);

        [OperationContract]
        void AcquireNextTrace(int head);

        #endregion Operation Contracts
    }
}
