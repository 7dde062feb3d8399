/*
 * Loads each listed level on the game's thread and checks its map width and height, then checks
 * that a random spawn point falls on a spawn tile.
 */
using Xunit;

namespace MooXna.Tests
{
    [Collection("game")]
    public class LevelTests
    {
        private readonly GameFixture fixture;

        public LevelTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Theory]
        [InlineData("Grassy:Fort", 168, 53)]
        [InlineData("Mexico:Border", 103, 47)]
        [InlineData("Sports:Hockey_Rink", 128, 52)]
        [InlineData("Space:Void", 153, 76)]
        [InlineData("Space:Pyramid", 155, 52)]
        [InlineData("Grassy:Level_1", 125, 30)]
        public void LevelLoadsWithItsSizeAndASpawnPoint(string level, int width, int height)
        {
            Level loaded = null;
            // The level string splits at ':' into the two constructor arguments, so
            // "Sports:Hockey_Rink" gives "Sports" and "Hockey_Rink".
            fixture.Run(() => loaded = new Level(level.Split(':')[0], level.Split(':')[1]));

            Assert.Equal(width, loaded.map_MapWidth);
            Assert.Equal(height, loaded.map_MapHeight);
            Microsoft.Xna.Framework.Vector2 spawn = loaded.findRandSpawn();
            // The spawn is in pixels: dividing by 64 gives the tile, so (130, 70) is row 1, column
            // 2. Dividing the tile value by 256 gives its terrain class.
            Assert.Equal((int)Main.TerrainClassType.ClassSpawn, loaded.BoundMapData[(int)spawn.Y / 64][(int)spawn.X / 64] / 256);
        }
    }
}
