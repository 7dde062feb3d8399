using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace MooXna.Tests
{
    /// <summary>
    /// One game for the whole test run (its state is static), started on its own thread, which
    /// also runs every step that touches the graphics device.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public Main Game;
        public readonly string StorageFolder = Path.Combine(Path.GetTempPath(), "mooxna-tests-" + Environment.ProcessId);
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        public GameFixture()
        {
            Environment.SetEnvironmentVariable("MOOXNA_GAMERTAG", "Tester");
            Environment.SetEnvironmentVariable("MOOXNA_STORAGE", StorageFolder);
            Environment.SetEnvironmentVariable("MOOXNA_NET_PORT", "34100");
            new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
            Run(() =>
            {
                Game = new Main();
                Game.RunOneFrame();
                foreach (string palette in new[] { "Grassy", "Mexico", "Sports", "Space" })
                {
                    Main.graphicsContentManager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Graphics/map_" + palette);
                }
            });
        }

        /// <summary>Runs the action on the game's thread and rethrows what it threw.</summary>
        public void Run(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() => { try { action(); } catch (Exception e) { error = e; } done.Set(); });
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Frames of the real game loop, each about a logic step apart.</summary>
        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Thread.Sleep(20);
                Run(() => Game.RunOneFrame());
            }
        }

        /// <summary>Signs the keyboard player in through storage selection, as Enter does.</summary>
        public void JoinKeyboardPlayer()
        {
            if (MooSettings.MooProfiles[0].MooControlIndex != MooSettings.ControllerOptions.None) return;
            Run(() => Main.MooConsoleSettings.popStorage());
            Frames(3);
            Run(() => Main.MooConsoleSettings.addControllerOption(MooSettings.ControllerOptions.FullKeyboard));
            for (int i = 0; i < 100 && Main.currentGameState == Main.MooGameState.pressStart; i++) Frames(1);
        }

        /// <summary>Leaves whatever match is running and returns to the menu.</summary>
        public void LeaveMatch()
        {
            Run(() =>
            {
                Main.currentGameState = Main.MooGameState.gameMenu;
                if (Main.theGame != null) Main.theGame.killThread("Intentional");
                Main.theGame = null;
            });
        }

        public void Dispose()
        {
            LeaveMatch();
            work.CompleteAdding();
            try { Directory.Delete(StorageFolder, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
