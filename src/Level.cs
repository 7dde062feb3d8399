/*
 * Builds a tile-based level on top of mapdata, and draws its backdrop, its tiles and a minimap
 * overlay. The constructor clears the shared vehicle, pickup, effect and hazard collections and
 * picks a song for the level. It loads the palette's tile sheet and scans the high byte of
 * BoundMapData to place vehicles and pickups. Each frame, Draw tiles the sky through DrawBG and
 * then draws the camera-visible cells of MapData, which it maps to sheet rectangles with
 * getTileSource and to screen rectangles with getTileDest. DrawMiniMap and findRandSpawn read the
 * same grid to show terrain, vehicles, players and pickups, and to choose a spawn point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;




namespace MooXna
{
    public class Level : mapdata
    {
        /// <summary>
        /// Size in pixels of one tile, both in the tile sheet and in world space, so cell (col,row)
        /// starts at world pixel (col*64,row*64).
        /// </summary>
        public const short tileWidth = 64;
        public const short tileHeight = 64;
        public const int numberOfMaps = 5;

        /// <summary>
        /// Countdown, in the units of Draw's elapsed argument, until tranqColor and randomTileIndex
        /// are re-rolled.
        /// </summary>
        private double delayTile = 0;
        public static Color tranqColor = Color.White;
        /// <summary>
        /// A 1-based tile index from 1 to 100, drawn in every cell while the level is messed up.
        /// </summary>
        int randomTileIndex;
        public string pallete;
        private Texture2D levelTexture;

        /// <summary>
        /// Whole tiles per row of the sheet; a partial column is dropped, so a 640-pixel-wide sheet
        /// gives 10. Only valid after the constructor has loaded levelTexture.
        /// </summary>
        public short tileCols
        {
            get { return (short)(levelTexture.Width / tileWidth); }
        }

        // The number of tiles in a row of the level's spriteSheet




        public Level(string whatPallete, string whatMap):base(whatPallete,whatMap)
        {

            // Every access to MooGame.vehicles in this class happens under a lock on the list
            // itself, and DrawMiniMap reads it under the same lock.
            lock (MooGame.vehicles)
            {
                MooGame.vehicles.Clear();
            }
            Pickup.Clear();
            MooEffect.Clear();
            MooHazard.Clear();
            // Chooses a song by matching "palette:map" against the first five multiplayer level
            // keys; any other level makes no playSong call.
            if ((whatPallete+ ":"+whatMap) == Main.listMultiPlayerLevels[0])
            {
                Main.MooConsoleSettings.playSong(0,0.1f);
            }
            else  if ((whatPallete + ":" + whatMap) == Main.listMultiPlayerLevels[1])
            {
                Main.MooConsoleSettings.playSong(4, 0.05f);
            }
            else if ((whatPallete + ":" + whatMap) == Main.listMultiPlayerLevels[2])
            {
                Main.MooConsoleSettings.playSong(6, 0.05f);
            }
            else if ((whatPallete + ":" + whatMap) == Main.listMultiPlayerLevels[3])
            {
                Main.MooConsoleSettings.playSong(1, 0.1f);
            }
            else if ((whatPallete + ":" + whatMap) == Main.listMultiPlayerLevels[4])
            {
                Main.MooConsoleSettings.playSong(3, 0.1f);
            }
            // DrawBG compares this against "Space" to choose the night sky.
            pallete = whatPallete;
            //get the first Level.Texture
            levelTexture = Main.graphicsContentManager.Load<Texture2D>("Graphics/map_"+whatPallete);


            // i walks rows and j walks columns, so every spawned object sits at the top-left pixel
            // of its cell: (j*64, i*64).
            for (int i = 0; i < map_MapHeight; i++)
            {
                for (int j = 0; j < map_MapWidth; j++)
                {
                    // The terrain class is the cell value divided by 256, so a value of 2820 gives
                    // class 11, which spawns a vehiclePimplePig.
                    int iTerrClass = BoundMapData[i][j] / 256;

                    if (iTerrClass == 10)
                    {
                        lock (MooGame.vehicles)
                        { 
                            MooGame.vehicles.Add(new vehiclePinkCar(j * tileWidth, i * tileHeight));
                        }
                    }
                    else if (iTerrClass == 11)
                    {
                        lock (MooGame.vehicles)
                        {
                            MooGame.vehicles.Add(new vehiclePimplePig(j * tileWidth, i * tileHeight));
                        }
                    }
                    else if (iTerrClass == 12)
                    {
                        lock (MooGame.vehicles)
                        {
                            MooGame.vehicles.Add(new vehicleChopper(j * tileWidth, i * tileHeight));
                        }
                    }
                    else if (iTerrClass == 20)
                    {
                        // Class 20 cells register a pickup at the cell's pixel position, which
                        // DrawMiniMap later reads back as pointSpawn.
                        Pickup.add(new Vector2(j * tileWidth, i * tileHeight));
                    }
                   
                }
            }

        }
        /// <summary>
        /// Maps a 1-based sheet index to its source rectangle. Draw calls it only with MapData
        /// values above 0, or with randomTileIndex.
        /// </summary>
        public Rectangle getTileSource(int tileindex)
        {
            if (tileindex == int.MinValue)
            {
                // Rejects Int32.MinValue because the decrement below would overflow it.
                throw (new ArgumentOutOfRangeException("input", "input must be greater than Int32.MinValue"));
            }
            // Converts to 0-based. With tileCols 10, index 13 becomes 12, which is column 2 and
            // row 1, so the result is Rectangle(128, 64, 64, 64).
            tileindex--;
            //find the top left of the rectangle

            int tileRowX = tileindex % tileCols;
            int tileRowY = (tileindex - tileRowX) / tileCols;
            return new Rectangle((tileRowX * tileWidth), (tileRowY * tileHeight), tileWidth, tileHeight);
        }

        /// <summary>
        /// Turns a tile coordinate into its world pixel rectangle and returns what
        /// Main.CameraRender makes of it.
        /// </summary>
        public static Rectangle getTileDest(int x, int y)
        {
            if ((x == int.MaxValue) || (y == int.MaxValue))
            {
                throw (new ArgumentOutOfRangeException("input", "input must be less than Int32.MaxValue"));
            }
            return Main.CameraRender(new Rectangle((x * tileWidth), (y * tileHeight), tileWidth, tileHeight));


        }

        /// <summary>
        /// Tiles the sky so it covers the whole viewport, starting from the wrapped pointBG offset.
        /// </summary>
        public void DrawBG(SpriteBatch theSpriteBatch, Vector2 pointBG)
        {
            
            int backDimX=1024;
            int backDimY=1024;
            // Shifts the offset by whole texture widths and heights until it lies in (-size, 0].
            // For a width of 1024, an X of 2500 becomes -572.
            while (pointBG.X > 0)
            {
                pointBG.X -= Main.textureskyBasic.Width;
            }
            while (pointBG.Y > 0)
            {
                pointBG.Y -= Main.textureskyBasic.Height;
            }
            while (pointBG.X + Main.textureskyBasic.Width < 0)
            {
                pointBG.X += Main.textureskyBasic.Width;
            }
            while (pointBG.Y + Main.textureskyBasic.Height < 0)
            {
                pointBG.Y += Main.textureskyBasic.Height;
            }
           
            // i counts 1024-pixel rows and j counts columns until the viewport edge is passed.
            // With X at -572 and a viewport 1280 wide, columns start at -572 and 452.
            int i=0;
            while (pointBG.Y +  backDimY * i < theSpriteBatch.GraphicsDevice.Viewport.Height)
            {
                int j=0;
                while (pointBG.X + backDimX * j < theSpriteBatch.GraphicsDevice.Viewport.Width)
                {
                    
                    // This rectangle is the on-screen destination; the source is always the
                    // texture's top-left 1024 by 1024 square.
                    Rectangle sourceTile = new Rectangle((int)pointBG.X+backDimX*j, (int)pointBG.Y+backDimX*i, backDimX, backDimY);
                    if (pallete == "Space")
                    {
                        theSpriteBatch.Draw(Main.textureskyNight, sourceTile, new Rectangle(0, 0, backDimX, backDimY), Color.White);
                    }
                    else
                    {

                    theSpriteBatch.Draw(Main.textureskyBasic, sourceTile, new Rectangle(0, 0, backDimX, backDimY), Color.White);
                    }
                    j++;
                }
                i++;
            }
            
        }
        
        
        /// <summary>
        /// Expects a SpriteBatch that is already begun, and leaves one begun on return.
        /// </summary>
        public void Draw(SpriteBatch theSpriteBatch, double elapsed, bool boolMessedUp, Vector2 pointBG)
        {
            
            // When zoomed in, restarts the batch with point sampling so the scaled-up tiles stay
            // sharp; this also drops any transform that the previous Begin had.
            if (Main.cameraZoom > 1) {
              
                    theSpriteBatch.End();

                    theSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, null, null, null, Matrix.Identity);

                    
                    

                
            }
            DrawBG(theSpriteBatch,pointBG);
            //added elapsed as a parameter.  Is purely for animating the level.
            int tileColumnXMod;
            int tileRowYmod;

            // The first visible cell comes from the unscaled camera left/top edge. Its last cell
            // is the larger of the edge divided by 64 and by 64*zoom. For example, Left 130, Right
            // 1410 and zoom 2 give columns 2 to 22.
            int tileColumnXMap =(int)Math.Floor(Main.CameraPos.Left/ (tileWidth * 1.0));
            tileColumnXMod= (int)Math.Ceiling(Main.CameraPos.Right/ (tileWidth*Main.cameraZoom * 1.0));


            int tileRowYMap = (int)Math.Floor(Main.CameraPos.Top / (tileHeight * 1.0));

            tileRowYmod =(int)Math.Ceiling(Main.CameraPos.Bottom / (tileHeight *Main.cameraZoom * 1.0));

            int tileColumnXWid = (int)Math.Ceiling(Main.CameraPos.Right/ (tileWidth * 1.0));
            int tileRowYHt = (int)Math.Ceiling(Main.CameraPos.Bottom / (tileHeight * 1.0));
            // Re-rolls at most once every 0.05 units of elapsed. tranqColor is static, so any code
            // that reads it sees the same color, and Next(255) gives channels from 0 to 254.
            delayTile -= elapsed;
            if (delayTile <= 0)
            {
                delayTile = 0.05;
                tranqColor = new Color((byte)Main.randomizer.Next(255), (byte)Main.randomizer.Next(255), (byte)Main.randomizer.Next(255));
                // Next(100)+1 keeps the index between 1 and 100, inside getTileSource's 1-based
                // range.
                randomTileIndex = Main.randomizer.Next(100) + 1;
            }



            // Stops at the map's last row and column even if the camera reaches past them.
            for (int tileRowY = tileRowYMap; ((tileRowY < tileRowYmod) || (tileRowY < tileRowYHt)) && (tileRowY <= MapData.GetUpperBound(0)); tileRowY++)
            {
                for (int tileColumnX = tileColumnXMap; ((tileColumnX < tileColumnXMod) || (tileColumnX < tileColumnXWid)) && (tileColumnX <= MapData[tileRowY].GetUpperBound(0)); tileColumnX++)
                {



                    // In messed-up mode every visible cell is drawn with one random tile, even
                    // cells whose MapData is 0.
                    if (boolMessedUp)
                    {
                        theSpriteBatch.Draw(levelTexture, getTileDest(tileColumnX, tileRowY), getTileSource(randomTileIndex), Color.White);
                        // When debug boxes are on, the cell's terrain class number is printed at
                        // the top-left corner of the tile.
                        if (BoundMapData[tileRowY][tileColumnX] > 0 &&MooSettings.boolDebugBoxes)
                        {

                            theSpriteBatch.DrawString(Main.fontSmall, (BoundMapData[tileRowY][tileColumnX] / 256).ToString(), new Vector2(getTileDest(tileColumnX, tileRowY).X, getTileDest(tileColumnX, tileRowY).Y),Color.White);
                        }
                       
                    }
                    else
                    {
                        // MapData values of 0 or below are empty cells, so they leave the sky
                        // showing.
                        if (MapData[tileRowY][tileColumnX] > 0)
                        {
                            theSpriteBatch.Draw(levelTexture, getTileDest(tileColumnX, tileRowY), getTileSource(MapData[tileRowY][tileColumnX]), Color.White);
                            if (BoundMapData[tileRowY][tileColumnX] > 0 && MooSettings.boolDebugBoxes)
                            {
                                theSpriteBatch.DrawString(Main.fontSmall, (BoundMapData[tileRowY][tileColumnX] / 256).ToString(), new Vector2(getTileDest(tileColumnX, tileRowY).X, getTileDest(tileColumnX, tileRowY).Y),Color.White);
                            }
                        }
                    }

                }
            }
            // Restores a default-sampled batch for the drawing that follows the level.
            if (Main.cameraZoom > 1)
            {
                theSpriteBatch.End();
                theSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            }
           
        }

        /// <summary>
        /// Draws terrain as horizontal runs of semi-transparent color, then markers for vehicles,
        /// players and pickups, all sized in minimap cells.
        /// </summary>
        public void DrawMiniMap(SpriteBatch theSpriteBatch, Player localPlayer, bool boolMessedUp,float scale)
        {
            //map is 500 wide and 200, so the tiles are 500/col and 200/row
            double tileWidthMini = 500f*scale/ (MapData[0].Length);
            // The whole map is squeezed into 500*scale by 200*scale pixels, so 100 columns at
            // scale 1 gives 5 pixels per cell.
            double tileHeightMini = 200f *scale/ (MapData.Length);
            // Anchors the minimap to the bottom-right corner of the title-safe area.
            int miniX = (int)(Main.viewTitleSafeAreaLocal.Right - (MapData[0].Length) * tileWidthMini);
            int miniY = (int)(Main.viewTitleSafeAreaLocal.Bottom - (MapData.Length) * tileHeightMini);

            // Run-length state: miniPrevious is the class of the current run and tileRectangle is
            // its extent, so equal neighbours in a row become one draw.
            int miniPrevious = -1;
            int miniCurrent = -1;
            Rectangle tileRectangle= new Rectangle();
            if (!boolMessedUp)
            {
                for (int miniRow = 0; miniRow <= MapData.GetUpperBound(0); miniRow++)
                {
                    for (int miniCol = 0; miniCol <= MapData[miniRow].GetUpperBound(0); miniCol++)
                    {
                        miniCurrent = BoundMapData[miniRow][miniCol] / 256;

                        // Each row starts a fresh run with previous set to -1. No branch draws for
                        // -1, so nothing is flushed across rows.
                        if (miniCol == 0)
                        {
                            miniPrevious = -1;
                            // Width and height come from the difference of the truncated edges, so
                            // adjacent cells meet with no gaps or overlaps when the cell size is
                            // fractional.
                            tileRectangle = new Rectangle((int)(miniX + miniCol * tileWidthMini), (int)(miniY + miniRow * tileHeightMini), ((int)(miniX + (miniCol + 1) * tileWidthMini) - (int)(miniX + miniCol * tileWidthMini)), ((int)(miniY + (miniRow + 1) * tileHeightMini) - (int)(miniY + miniRow * tileHeightMini)));

                        }

                        // The same class as the run so far makes the rectangle one cell wider.
                        if (miniCurrent == miniPrevious)
                        {
                            tileRectangle.Width += (int)(miniX + (miniCol + 1) * tileWidthMini) - (int)(miniX + miniCol * tileWidthMini);
                        }
                        else
                        {
                            // On a class change the finished run is drawn (black for walls, dark
                            // grey for class 3, light grey for any other class including 0), and
                            // the rectangle restarts at the current cell.
                            if (miniPrevious==(int)Main.TerrainClassType.ClassWall)
                            {
                            theSpriteBatch.Draw(Main.texturePixel, tileRectangle, new Color(0, 0, 0, 160));
                            tileRectangle = new Rectangle((int)(miniX + miniCol * tileWidthMini), (int)(miniY + miniRow * tileHeightMini), ((int)(miniX + (miniCol + 1) * tileWidthMini) - (int)(miniX + miniCol * tileWidthMini)), ((int)(miniY + (miniRow + 1) * tileHeightMini) - (int)(miniY + miniRow * tileHeightMini)));
                            }
                            
                            else

                            if (miniPrevious == 3)
                            {
                                theSpriteBatch.Draw(Main.texturePixel, tileRectangle, new Color(70, 70, 70, 160));
                                tileRectangle = new Rectangle((int)(miniX + miniCol * tileWidthMini), (int)(miniY + miniRow * tileHeightMini), ((int)(miniX + (miniCol + 1) * tileWidthMini) - (int)(miniX + miniCol * tileWidthMini)), ((int)(miniY + (miniRow + 1) * tileHeightMini) - (int)(miniY + miniRow * tileHeightMini)));
                            }

                            else
                            if (miniPrevious >= 0)
                            {
                                theSpriteBatch.Draw(Main.texturePixel, tileRectangle, new Color(150, 150, 150, 160));
                                tileRectangle = new Rectangle((int)(miniX + miniCol * tileWidthMini), (int)(miniY + miniRow * tileHeightMini), ((int)(miniX + (miniCol + 1) * tileWidthMini) - (int)(miniX + miniCol * tileWidthMini)), ((int)(miniY + (miniRow + 1) * tileHeightMini) - (int)(miniY + miniRow * tileHeightMini)));
                            }
                        }
                        miniPrevious = miniCurrent;
                        // The last column flushes whatever run is still open, because no later
                        // class change in the row would draw it.
                        if (miniCol == MapData[miniRow].GetUpperBound(0))
                        {
                            if (miniPrevious == (int)Main.TerrainClassType.ClassWall)
                            {
                                theSpriteBatch.Draw(Main.texturePixel, tileRectangle, new Color(0, 0, 0, 160));
                            }
                            else

                            if (miniPrevious == 3)
                            {
                                theSpriteBatch.Draw(Main.texturePixel, tileRectangle, new Color(70, 70, 70, 160));
                            }

                            else
                            if (miniPrevious >= 0)
                            {
                                theSpriteBatch.Draw(Main.texturePixel, tileRectangle, new Color(150, 150, 150, 160));
                            }

                        }
                    }
                }
            }
            //red for enemy, green for team, etc.
            Color tempColor;
            int tempX;
            int tempY;
            //draw the teams and enemies
            lock (Program.lockShadowDict)
            {
                // Both locks are held for the vehicle pass, and the outer one is also held while
                // the player dictionary is read.
                lock (MooGame.vehicles)
                {
                    foreach (Vehicle tempV in MooGame.vehicles)
                    {

                        // Markers are drawn only for live vehicles; stillborn and dead ones are
                        // skipped.
                        if (tempV.currentLife != MooEntity.LifeState.Stillborn && tempV.currentLife != MooEntity.LifeState.Dead)
                        {
                            // Stays dark green when nobody occupies the vehicle or its occupier is
                            // not in playerShadowDictionary.
                            tempColor = new Color(0,100,0,200);

                            if (localPlayer.playerID == tempV.occupierPlayerID)
                            {
                                //Yellow for the player
                                tempColor = Color.Yellow;
                            }
                            else
                            {
                                // In the two team modes, teammates are shown in lime and known
                                // opponents in red; in other modes every known occupier is red.
                                if (Main.theGame.gameType == MooSettings.GameTypes.Hippietitis || Main.theGame.gameType == MooSettings.GameTypes.Team_Deathmatch)
                                {
                                    if ( MooGame.playerShadowDictionary.ContainsKey(tempV.occupierPlayerID) && (MooGame.playerShadowDictionary[tempV.occupierPlayerID].team == localPlayer.team))
                                    {
                                        tempColor = Color.Lime;
                                    }
                                    else
                                    {
                                        if (MooGame.playerShadowDictionary.ContainsKey(tempV.occupierPlayerID))
                                        {
                                            tempColor = Color.Red;
                                        }
                                        
                                    }
                                }
                                else
                                {
                                    if (MooGame.playerShadowDictionary.ContainsKey(tempV.occupierPlayerID))
                                    {
                                        tempColor = Color.Red;
                                    }
                                }
                            }

                            // X uses the sprite's left edge but Y uses its center, and the marker
                            // is four cells wide.
                            tempX = (int)tempV.sprite.Position.X / tileWidth;
                            tempY = (int)tempV.sprite.Center.Y / tileHeight;
                            theSpriteBatch.Draw(Main.texturePixel, new Rectangle((int)(miniX + tempX * (tileWidthMini)), (int)(miniY + tempY * (tileHeightMini)), (int)Math.Ceiling(tileWidthMini*4.0), (int)Math.Ceiling(tileHeightMini)), tempColor);
                        }
                    }
                }

                foreach (var entry in MooGame.playerShadowDictionary)
                {
                    // Players riding a vehicle are skipped because the vehicle's marker already
                    // shows them.
                    if (entry.Value.currentLife != MooEntity.LifeState.Stillborn && entry.Value.currentLife != MooEntity.LifeState.ridingVehicle && entry.Value.currentLife != MooEntity.LifeState.Dead)
                    {
                        
                        if (localPlayer.playerID == entry.Value.playerID)
                        {
                            //Yellow for the player
                            tempColor = Color.Yellow;

                        }
                        else
                        {
                            if (Main.theGame.gameType == MooSettings.GameTypes.Hippietitis || Main.theGame.gameType == MooSettings.GameTypes.Team_Deathmatch)
                            {
                                if (localPlayer.team == entry.Value.team)
                                {
                                    tempColor = Color.Lime;
                                }
                                else
                                {
                                    tempColor = Color.Red;
                                }


                            }
                            else
                            {
                                tempColor = Color.Red;
                            }
                        }
                        tempX = (int)entry.Value.sprite.Center.X/ tileWidth;
                        tempY = (int)entry.Value.sprite.Center.Y/ tileHeight;
                        theSpriteBatch.Draw(Main.texturePixel, new Rectangle((int)(miniX + tempX * (tileWidthMini)),(int)( miniY + tempY * (tileHeightMini)), (int)Math.Ceiling(tileWidthMini), (int)Math.Ceiling(tileHeightMini)), tempColor);
                    }
                }
            }

                //pickups
                lock (Pickup.pickups)
                        {
                          foreach (KeyValuePair<Vector2,Pickup> entryPU in Pickup.pickups)
                          {
                               // Pickups are placed by the cell of their spawn point, not by any
                               // current position, and only live ones are drawn in cyan.
                               tempX= (int)entryPU.Value.pointSpawn.X / tileWidth;
                              tempY = (int)entryPU.Value.pointSpawn.Y / tileHeight;
                              if (entryPU.Value.currentLife != MooEntity.LifeState.Stillborn && entryPU.Value.currentLife != MooEntity.LifeState.Dead)
                              {

                                 theSpriteBatch.Draw(Main.texturePixel, new Rectangle((int)(miniX + tempX * (tileWidthMini)), (int)(miniY + tempY * (tileHeightMini)), (int)Math.Ceiling((tileWidthMini)), (int)Math.Ceiling(tileHeightMini)), Color.Cyan);
                              }
                          }
                }
            
        }
        /// <summary>
        /// Collects the top-left pixel of every ClassSpawn cell and returns one of them at random.
        /// </summary>
        public Vector2 findRandSpawn()
        {
            ArrayList tempspawn = new ArrayList();
            for (int i = 0; i < map_MapHeight; i++)
            {
                for (int j = 0; j < map_MapWidth; j++)
                {
                    int iTerrClass = BoundMapData[i][j] / 256;

                    if (iTerrClass == (int)Main.TerrainClassType.ClassSpawn)
                    {
                        tempspawn.Add(new Vector2(j * tileWidth, i * tileHeight));

                    }

                }
            }
            // If no cell is a spawn, Next(0, 0) returns 0 and indexing the empty list throws
            // ArgumentOutOfRangeException.
            return (Vector2)tempspawn[Main.randomizer.Next(0, tempspawn.Count)];

        }


    };




};
