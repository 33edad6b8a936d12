using evdaro.Clients.Packets;
using evdaro.Communication;

namespace evdaro.RemoteManagement.Services
{
    /// <summary>
    /// The power states.
    /// </summary>
    public enum UpsPowerStates
    {
        OnLine,
        OnBattery_BatteryGood,
        OnBattery_BatteryLow
    }
}

namespace evdaro.RemoteManagement.Services
{
    /// <summary>
    /// A UPS asked every SleepDuration on a background thread; each poll shows its answer on the
    /// service.
    /// </summary>
    public abstract class UpsService : Service
    {
        private System.Threading.Thread pollThread;
        private bool isShutdown = false;

        protected UpsService(ServicesGroup parent, ServiceSettings settings)
            : base(parent, settings)
        {
        }

        public UpsPowerStates PowerState { get; protected set; }

        internal override void Initialize()
        {
            base.Initialize();

            this.pollThread = new System.Threading.Thread(OnPollThread);
            this.pollThread.IsBackground = true;
            this.pollThread.Priority = System.Threading.ThreadPriority.Lowest;
            this.pollThread.Start();
        }

        internal override void Shutdown()
        {
            base.Shutdown();

            // This only sets the flag. The poll thread finishes its current Poll and sleep first,
            // so OnPollStopped can run up to one SleepDuration later.
            this.isShutdown = true;
        }

        private void OnPollThread()
        {
            while (!this.isShutdown)
            {
                // Exceptions from Poll are not caught here; implementations report failures
                // through ShowError themselves.
                Poll();

                System.Threading.Thread.Sleep(Program.Settings.SleepDuration);
            }

            OnPollStopped();
        }

        protected abstract void Poll();

        /// <summary>
        /// Runs on the poll thread once the service is shut down.
        /// </summary>
        protected virtual void OnPollStopped()
        {
        }

        /// <summary>
        /// Shows a UPS's answer on its service: alive, in good condition only on line.
        /// </summary>
        protected void Show(UpsPowerStates state, int batteryCharge)
        {
            this.IsAlive = true;
            this.IsGoodCondition = state == UpsPowerStates.OnLine;
            this.StatusText = state == UpsPowerStates.OnLine ? "On line" : state == UpsPowerStates.OnBattery_BatteryGood ? "On battery" : "On battery, battery low";
            this.InfoText = "Battery " + batteryCharge + "%";
        }

        /// <summary>
        /// A UPS that does not answer.
        /// </summary>
        protected void ShowError(string message)
        {
            this.IsAlive = false;
            this.IsGoodCondition = false;
            // InfoText is left alone, so the last battery text stays visible next to the error.
            this.StatusText = message;
        }
    }
}
