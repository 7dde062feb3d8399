/*
 * Holds one discovered session per entry in the static elementList, which
 * ServerList.loadServerList clears and refills in discovery order; MooSession.MooClient joins the
 * entry at a chosen index through its availableSession.
 */
using System.Collections;

using Microsoft.Xna.Framework.Net;

namespace MooXna.MooNet
{
    public class ServerElement
    {
        /// <summary>
        /// An untyped ArrayList, so readers cast each entry back to ServerElement.
        /// </summary>
        public static ArrayList elementList = new ArrayList();
        
        public string serverName;
        public string buildVersion;
        /// <summary>
        /// The found session object that Join takes.
        /// </summary>
        public AvailableNetworkSession availableSession;
        /// <summary>
        /// Gamer count at discovery time; it is not refreshed afterward.
        /// </summary>
        public int numPlayers;
        
        public static void clear()
        {
            ServerElement.elementList.Clear();
        }

        public static void add(AvailableNetworkSession TempSess, string thename, int thecount, string thebuild)
        {
            ServerElement.elementList.Add(new ServerElement(TempSess,thename,thecount,thebuild));
        }
        
        public ServerElement(AvailableNetworkSession TempSess, string nameStr, int playercount, string buildStr)
        {
            this.serverName = nameStr;
            this.buildVersion = buildStr;
            this.numPlayers = playercount;
            this.availableSession = TempSess;
        }

    }
}
