using System;
using System.Collections;

namespace MooXna
{
    static class Program
    {
        static ArrayList debugList = new ArrayList();

        /// <summary>
        /// Reading joins the last ten stored messages, each prefixed by a newline; an empty list
        /// gives an empty string.
        /// </summary>
        public static string debugMessage
        {
            get
            {
                string temp = "";

                lock (debugList)
                {
                    foreach (string line in debugList)
                    {
                        temp += "\n" + line;
                    }
                }
                return temp;
            }
            // Setting either stores the message (keeping only the newest ten) or writes it to the
            // console, then always forwards it to the error blaster.
            set
            {
                // We're not going to print these all depending on setting
                if (MooSettings.boolConsoleOut)
                {
                    lock (debugList)
                    {
                        debugList.Add(value);
                        while (debugList.Count > 10) debugList.RemoveAt(0);
                    }
                }
                else
                    Console.WriteLine(value);

                try
                {
                    MooXna.MooNet.MooError.blastLine(value);
                }
                catch (Exception e)
                {
                    // If blasting fails, the failure only goes to the console, so it is not
                    // blasted again.
                    Console.WriteLine("Error on blasting debug message:\n" + e.ToString());
                }
            }
        }

        public static string ConsoleLine
        {
            set
            {
                Console.WriteLine(value);
            }
        }

        public static bool boolChangingPlayers = false;
        public static bool boolLockNetworkObject = true;

        public static object lockPlayers = new object(); // Locking a player or looping the list and changing stuff.
        /// <summary>
        /// Guards every MooLock's state; shared by all locks, so holding it long stalls every lock
        /// attempt.
        /// </summary>
        public static object lockLocker = new object(); // Locking a lock object, which is important to prevent multi-lock trying.
        public static object lockReadPackets = new object(); // Reading Packets
        public static object lockDisplay = new object(); // Held around Draw, MooUpdateLogic and checkResolutions so they never run at the same time.
        public static object lockShadowDict = new object(); // Locking the shadow player dictionary (MooGame.playerShadowDictionary)
        public static object lockWritePackets = new object(); // Locking a packet to be written and sent out
        public static object lockNetworkObject = new object(); // Locking the Network Object (Disable in normal usage)
        public static object lockCachePacket = new object(); // Locking the cache packets


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            debugMessage = "Initialized Application";

            // Hooked before the game is created so crashes during construction or Run are reported
            // too.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);


            using (Main game = new Main())
            {
                game.Run();
            }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            MooXna.MooNet.MooError.blastError(sender, e);
        }
    }
}
