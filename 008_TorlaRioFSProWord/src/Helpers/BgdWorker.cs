/*
 * Runs a callback on a background thread and spaces out repeat runs by Delay milliseconds.
 * StartWork runs it at once, while Restart only schedules it; a 50 ms UI timer starts the
 * scheduled run once Delay has passed and the previous run has finished. Complete stops the clock,
 * which ends the busy period reported by NotReadyForMore and cancels a pending scheduled run.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;

namespace TorlaRio.FSPro.Word.Helpers
{
    public class BgdWorker
    {
        public int Delay { get; set; }
        private bool WaitingToCallback = false;
        private Stopwatch sw = new Stopwatch();
        private System.Windows.Forms.Timer tmr;
        private Action Work;
        private BackgroundWorker worker;
        
        public BgdWorker(int delay, Action callback)
        {
            Delay = delay;
            Work = callback;
            
            tmr = new System.Windows.Forms.Timer() { Interval = 50 };
            tmr.Tick += tmr_Tick;
            
            worker = new BackgroundWorker();
            worker.DoWork += worker_DoWork;
        }

        public bool NotReadyForMore
        {
            get
            {
                // With Delay 300 this stays true for 300 ms after a start or restart, unless
                // Complete is called first.
                return sw.IsRunning && sw.ElapsedMilliseconds < Delay;
            }
        }
        
        public void Complete()
        {
            sw.Stop();
        }
  
        
        public void StartWork()
        {
            sw.Restart();
            ResyncTimer();
            WaitingToCallback = false;
            worker.RunWorkerAsync();
            
        }
        
        public void Restart()
        {
            sw.Restart();
            ResyncTimer();
            WaitingToCallback = true;
        }
        
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Work();
        }
        
        void ResyncTimer()
        {
            // Toggling Enabled restarts the interval, so the next tick comes a full 50 ms after
            // this call.
            tmr.Enabled = false;
            tmr.Enabled = true;
        }
        
        void tmr_Tick(object sender, EventArgs e)
        {
            // With Delay 300 and Restart at 0 ms, the tick near 300 ms starts the run; while the
            // worker is busy, later ticks retry.
            if (WaitingToCallback && sw.IsRunning && sw.ElapsedMilliseconds >= Delay && !worker.IsBusy)
            {
                WaitingToCallback = false;
                sw.Stop();
                StartWork();
            }
        }
    } 
}
