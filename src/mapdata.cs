/*
 * Loads a tile map and its bounds grid from two comma-separated text files named from a palette
 * and a map name, into jagged Int16 arrays indexed [row][column].
 */
using System;

namespace MooXna
{
    public abstract class mapdata
    {
        public int map_MapWidth;
        public int map_MapHeight;
        public Int16[][] BoundMapData;
        public Int16[][] MapData;
        public String mapName;
        public String palleteName;

        protected mapdata(string whatPallete, string whatMap)
        {
            palleteName = whatPallete;
            mapName = whatMap;
            // Dimensions come from a fixed table keyed by the joined names: "Grassy" plus "Fort"
            // gives "GrassyFort", 168 wide by 53 high. An unlisted pair leaves both at 0, so the
            // arrays are empty and no row is read, though both files are still opened.
            switch (palleteName + mapName)
            {
                case "GrassyFort":
                    map_MapWidth = 168;
                    map_MapHeight = 53;
                    break;
                case "GrassyLevel_1":
                    map_MapWidth = 125;
                    map_MapHeight = 30;
                    break;
                case "MexicoBorder":
                    map_MapWidth = 103;
                    map_MapHeight = 47;
                    break;
                case "SportsHockey_Rink":
                    map_MapWidth = 128;
                    map_MapHeight = 52;
                    break;
                case "SpacePyramid":
                    map_MapWidth = 155;
                    map_MapHeight = 52;
                    break;
                case "SpaceVoid":
                    map_MapWidth = 153;
                    map_MapHeight = 76;
                    break;
            }

            MapData = new Int16[map_MapHeight][];
            BoundMapData = new Int16[map_MapHeight][];

            // File.OpenText throws if either file is missing; the using blocks close both readers.
            using (System.IO.TextReader mapReader = System.IO.File.OpenText(string.Format("mapdata_{0}{1}.map.txt", palleteName, mapName)))
            using (System.IO.TextReader boundsReader = System.IO.File.OpenText(string.Format("mapdata_{0}{1}.bounds.txt", palleteName, mapName)))
            for (int y = 0; y < map_MapHeight; y++)
            {
                MapData[y] = new Int16[map_MapWidth];
                BoundMapData[y] = new Int16[map_MapWidth];
                // Each line is one row: a missing line makes ReadLine return null and Split throw,
                // a short row makes the index throw, extra values are ignored, and Int16.Parse
                // rejects text that is not a number from -32768 to 32767.
                string[] mapValues = mapReader.ReadLine().Split(new char[] { ',' });
                string[] boundsValues = boundsReader.ReadLine().Split(new char[] { ',' });
                for (int x = 0; x < map_MapWidth; x++)
                {
                    Int16 n1;
                    Int16 n2;
                    n1 = Int16.Parse(mapValues[x]);
                    n2 = Int16.Parse(boundsValues[x]);
                    MapData[y][x] = n1;
                    BoundMapData[y][x] = n2;

                }
            }
        }
    }
}
