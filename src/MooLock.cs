using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Threading;

namespace MooXna
{
    /// <summary>
    /// Spin lock with a timeout; every read and write of its state goes through Program.lockLocker
    /// so two threads cannot both see it unlocked.
    /// </summary>
    public class MooLock
    {
        bool locked;
        string name;
        string lockedBy;

        public MooLock(string tname)
        {
            name = tname;
        }

        /// <summary>
        /// Busy-waits without sleeping until the lock is free or ms milliseconds pass; returns
        /// false on timeout and logs the holder's justification. A ms of zero or less still makes
        /// one attempt.
        /// </summary>
        public bool aquirelock(double ms, string justification)
        {
            int i = 0;

            DateTime start = DateTime.Now;
            bool trying = true;

            while(trying)
            {
                i++;

                lock (Program.lockLocker)
                {
                    // if we're not locked, lock and set stuff.
                    if (!locked)
                    {

                        locked = true;
                        

                        // Kept only so a timed-out caller can report who held the lock.
                        lockedBy = justification;
                        return true;
                    }
                    else
                    {
                        // otherwise we're locked, try a few more times.

                        // If our milliseconds of "retry calls" are up, leave.
                        if (DateTime.Now.Subtract(start).TotalMilliseconds >= ms)
                        {
                            // The failure is written through Program.debugMessage, so it also
                            // reaches the console or debug list and the error blaster.
                            Program.debugMessage = string.Format("Thread {0} failed after {1} MS from {2}. Locked by {3} after {4} tries {5} elapsed", name, ms, justification, lockedBy, i, DateTime.Now.Subtract(start).TotalMilliseconds);
                            trying = false;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Releases whether or not the caller holds the lock; nothing checks ownership.
        /// </summary>
        public void releaseLock()
        {
            lock (Program.lockLocker)
            {
                locked = false;
                lockedBy = "nobody";
            }
        }
    }
}
