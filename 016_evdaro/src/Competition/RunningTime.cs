/*
 * Keeps per-bib stopwatches by storing a start instant for each bib and computing elapsed time on
 * demand from DateTime.Now, so nothing ticks in the background. Start(bib) also records a backup
 * start that Finish leaves in place, letting StartContinue resume a finished bib from that
 * instant. Pause replaces the shown text with a fixed string until a deadline, and Runtime and
 * RuntimeWithoutTenths drop expired pauses lazily when they are next called. ApplyPenaltySeconds
 * moves the start earlier so the elapsed time grows.
 */
using System;
using System.Collections.Generic;

namespace evdaro.Competition
{
    /// <summary>
    /// Copes with simple elapsed time measure
    /// </summary>
    public class RunningTime
    {
        #region Fields (4) 

        /// <summary>
        /// Start instant per running bib; the presence of a key is what IsStarted and every runtime
        /// method treat as running.
        /// </summary>
        Dictionary<int, DateTime> lstStarted = new Dictionary<int, DateTime>(1);
        /// <summary>
        /// Start instant kept past Finish; only Start(bib) and ApplyPenaltySeconds update it, and
        /// the other Start overloads leave it as it is.
        /// </summary>
        Dictionary<int, DateTime> lstBackup = new Dictionary<int, DateTime>(1);
        /// <summary>
        /// Pause deadline, paired with the text shown until then in the next dictionary; the two
        /// are always added and removed together.
        /// </summary>
        Dictionary<int, DateTime> lstPausedUntil = new Dictionary<int, DateTime>(1);
        Dictionary<int, string> lstPausedDisplay = new Dictionary<int, string>(1);

        #endregion Fields 

        #region Methods (8) 

        /// <summary>
        /// Is timer started for this bib
        /// </summary>
        /// <param name="bib"></param>
        /// <returns></returns>
        public bool IsStarted(int bib)
        {
            return lstStarted.ContainsKey(bib);
        }

        /// <summary>
        /// Start timer
        /// </summary>
        /// <param name="bib"></param>
        public void Start(int bib)
        {
            if (lstStarted.ContainsKey(bib))
            {
                lstStarted[bib] = DateTime.Now;
                lstBackup[bib] = DateTime.Now;
            }
            else
            {
                lstStarted.Add(bib, DateTime.Now);
                if (!lstBackup.ContainsKey(bib)) { lstBackup.Add(bib, DateTime.Now); }
                else { lstBackup[bib] = DateTime.Now; }
            }

        }
	    /// <summary>
	    /// Apply penalty
	    /// </summary>
	    /// <param name="bib"></param>
	    /// <param name="seconds"></param>
	    public void ApplyPenaltySeconds(int bib, int seconds)
        {
            if (!lstStarted.ContainsKey(bib)) return;
            // Subtracting from the start makes the elapsed time larger by the given seconds, e.g.
            // 10 s elapsed plus a 5 s penalty reads 15 s; the backup is shifted too, so
            // StartContinue keeps the penalty.
            lstStarted[bib] = lstStarted[bib].Subtract(new TimeSpan(0, 0, seconds));
            if (lstBackup.ContainsKey(bib)) { lstBackup[bib] = lstBackup[bib].Subtract(new TimeSpan(0, 0, seconds)); }
        }
	    /// <summary>
	    /// Start timer
	    /// </summary>
	    /// <param name="bib"></param>
	    /// <param name="startedBeforeSeconds"></param>
	    public void Start(int bib, int startedBeforeSeconds)
        {
            // Backdates the start so the elapsed time reads startedBeforeSeconds at once, e.g. 30
            // shows 30 s immediately.
            DateTime startedAt = DateTime.Now.Subtract(new TimeSpan(0, 0, startedBeforeSeconds));
            if (lstStarted.ContainsKey(bib))
            {
                lstStarted[bib] = startedAt;
            }
            else
            {
                lstStarted.Add(bib, startedAt);
            }
        }
        /// <summary>
        /// Start timer
        /// </summary>
        /// <param name="bib"></param>
        /// <param name="startedAt"></param>
        public void Start(int bib, DateTime startedAt)
        {
            if (lstStarted.ContainsKey(bib))
            {
                lstStarted[bib] = startedAt;
            }
            else
            {
                lstStarted.Add(bib, startedAt);
            }
        }
        /// <summary>
        /// Start timer
        /// </summary>
        /// <param name="bib"></param>
        /// <param name="startedAt"></param>
        public void Start(int bib, Time startedAt)
        {
            // Backdates the start by the given Time's hours, minutes and seconds, with
            // Fractions/10 passed as the milliseconds argument of TimeSpan.
            var started = DateTime.Now.Subtract(new TimeSpan(0,startedAt.Hours,startedAt.Minutes,startedAt.Seconds, startedAt.Fractions/10));
            if (lstStarted.ContainsKey(bib))
            {
                lstStarted[bib] = started;
            }
            else
            {
                lstStarted.Add(bib, started);
            }
        }

        /// <summary>
        /// Pause display for a while (delays in seconds)
        /// </summary>
        /// <param name="bib"></param>
        /// <param name="delaySeconds"></param>
        /// <param name="value"></param>
        public void Pause(int bib, int delaySeconds, string value)
        {
            // Dictionary.Add throws ArgumentException if the bib is already paused. A pause must
            // therefore be removed, expire and be read by a runtime method, or be ended by Finish
            // before another one is set.
            lstPausedDisplay.Add(bib, value);
            lstPausedUntil.Add(bib, DateTime.Now.AddSeconds(delaySeconds));
        }
        /// <summary>
        /// Remove pause
        /// </summary>
        /// <param name="bib"></param>
        public void RemovePause(int bib)
        {
            if (!lstPausedDisplay.ContainsKey(bib)) return;
            lstPausedDisplay.Remove(bib);
            lstPausedUntil.Remove(bib);
        }
	    /// <summary>
	    /// Stop
	    /// </summary>
	    /// <param name="bib"></param>
	    public void Finish(int bib)
        {
            if (!lstStarted.ContainsKey(bib)) return;
            lstStarted.Remove(bib);
            lstPausedDisplay.Remove(bib);
            lstPausedUntil.Remove(bib);
        }
        /// <summary>
        /// Starts the previous running
        /// </summary>
        /// <param name="bib"></param>
        public void StartContinue(int bib)
        {
			// Restores the backup start, so a bib that Finish removed resumes as if it had never
			// stopped.
			if (!lstBackup.ContainsKey(bib)) return;
            if (lstStarted.ContainsKey(bib))
            {
                lstStarted[bib] = lstBackup[bib];
            }
            else
            {
                lstStarted.Add(bib, lstBackup[bib]);
            }
        }
        /// <summary>
        /// Return runtime
        /// </summary>
        public string Runtime(int bib)
        {
			if (!lstStarted.ContainsKey(bib)) return "";
            if (lstPausedUntil.ContainsKey(bib))
            {
                if (lstPausedUntil[bib] < DateTime.Now)
                {
                    lstPausedUntil.Remove(bib);
                    lstPausedDisplay.Remove(bib);
                }
                else
                {
                    return lstPausedDisplay[bib];
                }
            }
            // Ticks are 100 ns, so dividing by 1000 gives ten-thousandths of a second, e.g. 12.5 s
            // elapsed is 125,000,000 ticks and passes 125000; the int cast holds up to about
            // 214,748 s, some 59.6 hours.
            return Time.ToString((int)((DateTime.Now.Ticks - lstStarted[bib].Ticks) / 1000L), Precision.p1_10, false, RoundingMode.Trim);
        }

        /// <summary>
        /// Same as Runtime, including the lazy pause expiry, but formats with whole-second
        /// precision.
        /// </summary>
        public string RuntimeWithoutTenths(int bib)
        {
            if (!lstStarted.ContainsKey(bib)) return "";
            if (lstPausedUntil.ContainsKey(bib))
            {
                if (lstPausedUntil[bib] < DateTime.Now)
                {
                    lstPausedUntil.Remove(bib);
                    lstPausedDisplay.Remove(bib);
                }
                else
                {
                    return lstPausedDisplay[bib];
                }
            }
            return Time.ToString((int)((DateTime.Now.Ticks - lstStarted[bib].Ticks) / 1000L), Precision.p1_1, false, RoundingMode.Trim);
        }
        /// <summary>
		/// Return running time im seconds
		/// </summary>
		/// <param name="bib"></param>
		/// <returns></returns>
		public  double RuntimeSeconds(int bib)
        {
            if(!lstStarted.ContainsKey(bib))   return 0;
            // Divides the ticks by 10,000,000 per second, e.g. 25,000,000 ticks gives 2.5; a bib
            // that is not started reads 0, and pauses are ignored.
            return (DateTime.Now.Ticks - lstStarted[bib].Ticks) / 10000000.0f;
        }
        #endregion Methods 
    }
}
