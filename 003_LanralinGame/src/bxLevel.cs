/*
 * Turns a map image into a playable level and draws it. ProcessMap reads each pixel as a wall
 * height, start position, exit or tunnel cell. It then emits wall, cap and tunnel quads, each with
 * a mirror image below the floor, into one vertex buffer, records 2D wall segments for
 * CheckCollision and floods a distance-to-exit grid. LoadLevel must run before Update,
 * UpdatePosition or either render method, since they all read what ProcessMap builds.
 * UpdatePosition maps the player's distance from the exit onto colour and spiral size, and Update
 * grows the level in and drives three particle spirals.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Lanralin.Engine;
using bx = Lanralin.Engine;


namespace Lanralin.Game
{
	///////////////////////////////////////////////////////////
	/// Level Class
	///
	/// Houses level related stuff
	///////////////////////////////////////////////////////////
	public class bxLevel : bx.bxRenderable
	{
		///////////////////////////////////////////////////////
		/// Constants
		///////////////////////////////////////////////////////
        public const float startScaleRate = 0.0002f; 

        /////////////////////////////////////////////////////////
        /// Public Variables
        /////////////////////////////////////////////////////////

        /////////////////////////////////////////////////////////
        /// The Hue and brightness of the walls and ground
        /////////////////////////////////////////////////////////
        public bx.bxHSB hsbColor;
        /// <summary>
        /// Ground colour. It takes the wall hue at load, SetGroundHue can move its hue on its own,
        /// and UpdatePosition gives it the same saturation and brightness as the walls each time it
        /// runs.
        /// </summary>
        public bx.bxHSB hsbGrid;

        /// <summary>
        /// Saturation at the far end of the path, reached when UpdatePosition is given a cell whose
        /// path value equals iPathMax. It has no initializer, so it is 0 unless set from outside,
        /// which drains far cells of colour.
        /// </summary>
        public float fMinS;
        /// <summary>
        /// Path value of the cell holding the first player start: its step count to the exit plus
        /// one. It is set at the end of ProcessMap.
        /// </summary>
        public int iPathStart;
        public float m_fPulsate;
        /// <summary>
        /// Hue last given to SetHue, kept here as well as in hsbColor.
        /// </summary>
        public float m_fHue;

        /// <summary>
        /// Four player start slots, filled in pixel scan order (row by row, each row left to
        /// right). Slot 0 is the first green pixel in that order, and both ProcessMap and Update
        /// read slot 0.
        /// </summary>
        public bxStartPosition[] startPositions;
        /// <summary>
        /// Six bot start slots, filled in the same scan order from the two bot colours, each colour
        /// with its own facing angle.
        /// </summary>
        public bxStartPosition[] aiPositions;
        
        /// <summary>
        /// CPU-side staging array for every wall, cap and tunnel vertex. ProcessMap fills it from
        /// index 0, six vertices per quad, and copies only the used part into vertexBuffer. Its
        /// fixed size of 50000 vertices holds at most 8333 quads per level.
        /// </summary>
        private VertexPositionTexture[] walls;
        /// <summary>
        /// Triangle count passed to DrawPrimitives. It rises by 2 each time 6 vertices are written,
        /// so it always equals the vertex count divided by 3.
        /// </summary>
        private int iWallTriangles;
        /// <summary>
        /// Wall texture; RenderGeometry binds its diffuse and material maps to the shared effect.
        /// </summary>
        private bx.bxTexture txWalls;

        /// <summary>
        /// Collision segments on the floor plane (X, Z), stored as endpoint pairs: for even k,
        /// entries k and k + 1 form one segment. It holds 4096 endpoints, which is 2048 segments.
        /// </summary>
        public Vector2 [] v2Walls;
        /// <summary>
        /// Number of endpoints used in v2Walls. It only ever grows by 2, so it stays even, and
        /// CheckCollision walks it two at a time.
        /// </summary>
        public int iWallLines;

        /// <summary>
        /// Four-vertex strip for the single floor quad that covers the whole map. ProcessMap builds
        /// it last and RenderGround draws it.
        /// </summary>
        private VertexPositionTexture[] grid;
        /// <summary>
        /// Floor texture, tiled once per map cell because RenderGround samples it with wrapping and
        /// grid's UVs run up to the map size.
        /// </summary>
        private bx.bxTexture txGrid;

        /// <summary>
        /// GPU copy of the used part of walls. ProcessMap disposes the previous buffer before
        /// creating a new one, so reloading a level does not leave the old buffer alive.
        /// </summary>
        private VertexBuffer vertexBuffer;

        /// <summary>
        /// Map image. Each pixel is one grid cell: its colour picks the cell's role and its alpha
        /// marks tunnels.
        /// </summary>
        public Texture2D txMap;
        /// <summary>
        /// Distance-to-exit grid indexed [x, z], the reverse of the row-major z * width + x index
        /// used by the height maps. Values are 1 at the exit, n + 1 for an open cell n steps away,
        /// 100000 for walls, and 0 for open cells the flood never reached.
        /// </summary>
        public int[,] iPath;
        /// <summary>
        /// One more than the largest path value the flood wrote. UpdatePosition divides by it to
        /// turn a path value into a blend factor.
        /// </summary>
        public int iPathMax;

        /// <summary>
        /// Grow-in factor, 0 until Update raises it. While it is below 1 the render methods flatten
        /// the walls vertically and darken both tints by it.
        /// </summary>
        public float startScale;

        /// <summary>
        /// Map width in cells, equal to the image width in pixels.
        /// </summary>
        private int width;
        /// <summary>
        /// Map height in cells (the Z extent), equal to the image height in pixels.
        /// </summary>
        private int height;

        /// <summary>
        /// Exit cell in grid coordinates, with the pixel column in X and the pixel row in Z.
        /// Vector3.Zero stands for no exit, so Update treats an exit pixel at (0, 0) the same as no
        /// exit.
        /// </summary>
        public Vector3 exit;
        /// <summary>
        /// World position of the exit cell's centre, around which the exit spirals circle.
        /// </summary>
        public Vector3 exitPosition;

		/// <summary>
		/// Spiral above the exit, triggered from Update.
		/// </summary>
		public ProjectMercury.ParticleEffect peSpiralExit;
		/// <summary>
		/// Mirror of the exit spiral below the floor, triggered at the same point with the height
		/// negated and with dimmer colours.
		/// </summary>
		public ProjectMercury.ParticleEffect peSpiralExitR;
		/// <summary>
		/// Spiral circling the first player start.
		/// </summary>
		public ProjectMercury.ParticleEffect peSpiral2;

        /////////////////////////////////////////////////////
        /// Public fog controls
        /////////////////////////////////////////////////////
        public float fMaxB = 1.2f;
        /// <summary>
        /// Brightness at the far end of the path. UpdatePosition blends from this toward fMaxB as
        /// the player's cell gets closer to the exit.
        /// </summary>
        public float fMinB = 0.4f;
        /// <summary>
        /// Saturation at the exit end of the blend; fMinS is the far end.
        /// </summary>
        public float fMaxS = 1.0f;

        /// <summary>
        /// World units per map cell. Every vertex position, start position and exit position is a
        /// cell index times this value.
        /// </summary>
        public float gridSize = 66;
        /// <summary>
        /// Low-wall height range: each low-wall pixel gets its own random height between gridMin
        /// and gridMax.
        /// </summary>
        private float gridMin = 15;
        /// <summary>
        /// Upper end of the low-wall range; with defaults the range is 15 to 35, below
        /// gridWallsMin, so every low wall gets a cap.
        /// </summary>
        private float gridMax = 35;
        /// <summary>
        /// Tall-wall height range, also used for each tunnel cell's mapWallsProportional height.
        /// gridWallsMin is also the threshold ProcessMap uses to tell capped low walls from
        /// uncapped tall walls.
        /// </summary>
        private float gridWallsMin = 100;
        /// <summary>
        /// Upper end of the tall-wall range. LoadLevel also uses it as the spiral height far from
        /// the exit.
        /// </summary>
        private float gridWallsMax = 200;
        /// <summary>
        /// Roof height range for tunnel cells, which are pixels with alpha below 50.
        /// </summary>
        private float gridTunnelsMin = 70;
        /// <summary>
        /// Upper end of the tunnel roof range; with defaults roofs fall between 70 and 90.
        /// </summary>
        private float gridTunnelsMax = 90;

        /////////////////////////////////////////////////////
        /// Public Spiral controls
        /////////////////////////////////////////////////////
        private float fSpiralDirection = 1;
        /// <summary>
        /// Vertical phase of the spirals, which Update bounces between 0 and 1.
        /// </summary>
        private float fSpirals;
        /// <summary>
        /// Angle in radians around each spiral's centre. It grows without bound, which the Sin and
        /// Cos calls in Update handle.
        /// </summary>
        private float fSpiralAngle;

        /// <summary>
        /// Radius of the exit spirals around the exit centre, set in UpdatePosition.
        /// </summary>
        private float fSpiralWidth = 1;
        /// <summary>
        /// Peak height of the exit spiral; Update multiplies it by fSpirals.
        /// </summary>
        private float fSpiralHeight = 1;

        /// <summary>
        /// Update adds deltaTime / 1000 times this value to fSpiralAngle on each call; with
        /// deltaTime 16 that is 0.288 radians.
        /// </summary>
        private float fSpiralIncrement = 18.0f;

        /// <summary>
        /// Spiral size limits for UpdatePosition's blend: the Max pair applies at the exit end and
        /// the Min pair at the far end. LoadLevel sets all four from the grid sizes.
        /// </summary>
        private float fMaxSH;
        private float fMinSH;
        private float fMaxSW = 5;
        private float fMinSW = 5;

        /// <summary>
        /// Creates the three spiral particle effects by name from the game's particle manager. It
        /// then sets the start and end colours of the first modifier on each effect's first
        /// emitter. The reflected spiral's colours are the normal ones times 0.2, so a final (1,
        /// 0.4, 0) becomes (0.2, 0.08, 0), a dimmer copy for the image below the floor.
        /// </summary>
        public void AddSpirals()
        {
			///////////////////////////////////////////////
			/// Normal spiral
			///////////////////////////////////////////////
            peSpiralExit = bxGame.particleManager.Add("spiral_exit");

            (((ProjectMercury.Emitters.AbstractEmitter)peSpiralExit.Emitters[0]).Modifiers[0] as ProjectMercury.Modifiers.ColourInterpolator2).InitialColour = new Vector3(1, 1, 1);
            (((ProjectMercury.Emitters.AbstractEmitter)peSpiralExit.Emitters[0]).Modifiers[0] as ProjectMercury.Modifiers.ColourInterpolator2).FinalColour = new Vector3(1, 0.4f, 0);

			///////////////////////////////////////////////
			/// Reflected spiral
			///////////////////////////////////////////////
			peSpiralExitR = bxGame.particleManager.Add("spiral_exit_r");

			(((ProjectMercury.Emitters.AbstractEmitter)peSpiralExitR.Emitters[0]).Modifiers[0] as ProjectMercury.Modifiers.ColourInterpolator2).InitialColour = new Vector3(0.2f, 0.2f, 0.2f);
			(((ProjectMercury.Emitters.AbstractEmitter)peSpiralExitR.Emitters[0]).Modifiers[0] as ProjectMercury.Modifiers.ColourInterpolator2).FinalColour = new Vector3(0.2f, 0.08f, 0);
			
			///////////////////////////////////////////////
			/// Player spiral
			///////////////////////////////////////////////
			peSpiral2 = bxGame.particleManager.Add("spiral2");

            (((ProjectMercury.Emitters.AbstractEmitter)peSpiral2.Emitters[0]).Modifiers[0] as ProjectMercury.Modifiers.ColourInterpolator2).InitialColour = new Vector3(1, 1, 1);
            (((ProjectMercury.Emitters.AbstractEmitter)peSpiral2.Emitters[0]).Modifiers[0] as ProjectMercury.Modifiers.ColourInterpolator2).FinalColour = new Vector3(1, 0.4f, 0);
        }


        ///////////////////////////////////////////////////////
        /// Load Textures
        ///////////////////////////////////////////////////////
        public void LoadTextures()
        {
            // Both textures must exist before either render method runs, which is why both
            // constructors call this first.
            txWalls = new bx.bxTexture("textures\\levels\\walls_hires", null, "textures\\levels\\walls");
            txGrid  =  new bx.bxTexture("textures\\levels\\grid_hires", null, "textures\\levels\\grid");
        }

        ///////////////////////////////////////////////////////
        /// Constructor
        ///////////////////////////////////////////////////////
        public bxLevel()
        {
            // Sets up only textures and spirals. LoadLevel must still be called before Update,
            // UpdatePosition or the render methods, because the start positions, buffers and path
            // grid they read are created only by ProcessMap.
            LoadTextures();
            AddSpirals();
        }

        ///////////////////////////////////////////////////////
        /// Constructor with level loading
        ///////////////////////////////////////////////////////
        public bxLevel(string level)
        {
            LoadTextures();
            AddSpirals();
            // Loads with the field defaults, which are set before the constructor body runs:
            // gridSize 66, low walls 15 to 35, tall walls 100 to 200 and tunnel roofs 70 to 90.
            LoadLevel(level, gridSize, gridMin, gridMax, gridWallsMin, gridWallsMax, gridTunnelsMin, gridTunnelsMax);
        }

        ///////////////////////////////////////////////////////
        /// Load Level
        ///////////////////////////////////////////////////////
        public void LoadLevel(string inMapName, float inGridSize, float inGridMin, float inGridMax, float inGridWallsMin, float inGridWallsMax, float inGridTunnelsMin, float inGridTunnelsMax)
        {
            // Stores the sizes in fields first, because ProcessMap reads the fields and never sees
            // these parameters.
            gridSize = inGridSize;
            gridMin = inGridMin;
            gridMax = inGridMax;
            gridWallsMin = inGridWallsMin;
            gridWallsMax = inGridWallsMax;
            gridTunnelsMin = inGridTunnelsMin;
            gridTunnelsMax = inGridTunnelsMax;

            // The spiral height blends from gridWallsMax far from the exit down to 0.01 at it. The
            // width blends from gridSize / 2.5 to gridSize / 10, which with gridSize 66 is 26.4
            // down to 6.6.
            fMinSH = inGridWallsMax;
            fMinSW = inGridSize / 2.5f; 

            fMaxSH = 0.01f;
            fMaxSW = inGridSize / 10;

            // Loaded through the content manager; ProcessMap reads its pixels back with GetData.
            txMap = bxGame.content.Load<Texture2D>(inMapName);

            // Starts the spiral bounce at the bottom.
            fSpirals = 0;

            // Random wall hue, truncated to whole degrees by the int cast; a NextFloat of 0.5
            // gives 180. Saturation 0.25 and brightness 1 hold until UpdatePosition first runs.
            hsbColor = new bx.bxHSB((int)(bxGame.random.NextFloat() * 360), 0.25f, 1);
            // The ground takes the wall hue. Saturation and brightness of 0 keep the ground black
            // until UpdatePosition runs.
            hsbGrid = new bx.bxHSB(hsbColor.H, 0, 0); // black ground

            // Builds the geometry, collision segments and path grid from txMap. It must come after
            // the sizes above are stored.
            ProcessMap();	
        }

        ///////////////////////////////////////////////
        /// \brief set the level colour from a bike colour
        ///////////////////////////////////////////////
        public void Reset(int colour)
        {
            // restore color
            SetHue(Lanralin.Game.positronBike.Colors[colour]);
        }

        ///////////////////////////////////////////////////////
        /// Set Hue
        ///////////////////////////////////////////////////////
        public void SetHue(float hue)
        {
            // Only the wall colour changes here; the ground keeps its hue until SetGroundHue is
            // called.
            m_fHue = hue;
            hsbColor.H = hue;
        }

        ///////////////////////////////////////////////////////
        /// Set the Hue of the ground
        ///////////////////////////////////////////////////////
        public void SetGroundHue(float hue)
        {
           // Changes only the ground hue; its brightness and saturation still come from
           // UpdatePosition.
           hsbGrid.H = hue;
        }

        ///////////////////////////////////////////////////////
        /// Process Map
        ///////////////////////////////////////////////////////
        private enum eFaceType {
            eSmallWall = 0,
            eTallWall,
            eCap,
            eReflectedTallWall,
            eReflectedSmallWall,
            eReflectedCap
        };
        
        private enum eFaceDirection {
            eFaceDirection_North = 0,
            eFaceDirection_East,
            eFaceDirection_South,
            eFaceDirection_West,
            eFaceDirection_Up,
            eFaceDirection_Down
        };
        
        private void AddFace(int x, int y, eFaceDirection direction, float top, float bottom) 
        {
        }
        
        private void ProcessMap()
        {
            // Three row-major maps indexed z * width + x. map holds wall heights, with 0 for open
            // floor; mapTunnels holds tunnel roof heights; mapWallsProportional holds a random
            // tall-wall height for each tunnel cell.
            float[] map;
            float[] mapTunnels;
            float[] mapWallsProportional;

            // Every array below is sized from the image, one cell per pixel.
            height = txMap.Height;
            width = txMap.Width;

            // Fresh start arrays and a zero exit on every load, so nothing from a previous level
            // carries over. exit stays Vector3.Zero if no pixel matches the exit colour.
            startPositions = new bxStartPosition[4];
            aiPositions = new bxStartPosition[6];
            exit = Vector3.Zero;
            exitPosition= Vector3.Zero;

            fSpirals = 0;

            // set up the maps
            map = new float[width*height];
            mapTunnels = new float[width*height];
            mapWallsProportional = new float[width*height];

            // GetData returns pixels row by row, which is why colors, map and the tunnel maps can
            // all share one index.
            Color[] colors = new Color[width * height];
            txMap.GetData<Color>(colors);

            // The vertex and triangle counters restart at zero, so a reload rebuilds the geometry
            // from empty.
            walls = new VertexPositionTexture[50000];
            iWallTriangles = 0;

            // The segment store restarts the same way; see v2Walls for its capacity.
            v2Walls = new Vector2[(int)(128.0f * 32.0f)];
            iWallLines = 0;

            // vertex is the next free slot in walls. At the end of the passes it is also the
            // number of vertices uploaded.
            int idx = 0;
            int vertex = 0;

            float tall;
            float short_height;
            float proportion;

            // Widths of the three random ranges, which are 20, 100 and 20 with the defaults.
            float gridRange = gridMax-gridMin;
            float gridWallsRange = gridWallsMax - gridWallsMin;
            float gridTunnelsRange = gridTunnelsMax - gridTunnelsMin;

            // read the map into a height map
            int playerIndex = 0;
            // aiIndex is the next free bot slot, and playerIndex the next free player slot.
            int aiIndex = 0;

    		// UV corners for each face kind. In the wall quads, entries 0 and 1 go on the upper
    		// edge and entries 2 and 3 on the lower edge. The tunnel faces pick entries in their
    		// own order to match their winding.
    		Vector2[] tallTexture = new Vector2[] {
    			new Vector2(0.0f, 0.0f), new Vector2(0.25f, 0.0f), 
    			new Vector2(0.0f, 1.0f),new Vector2(0.25f, 1.0f)
    		};

    		Vector2[] capTexture = new Vector2[] {
    			new Vector2(0.2578125f, 0.0f), new Vector2(0.7578125f, 0.0f), 
    			new Vector2(0.2578125f, 0.5f), new Vector2(0.7578125f, 0.5f)
    		};
            
    		Vector2[] capWallsGradient1 = new Vector2[] {
    			new Vector2(0.2578125f, 0.5078125f), new Vector2(0.5078125f, 0.5078125f),
                new Vector2(0.2578125f, 0.7578125f), new Vector2(0.5078125f, 0.7578125f)
    		};

    		Vector2[] capWallsGradient2 = new Vector2[] {
    			new Vector2(0.515625f, 0.5078125f), new Vector2(0.765625f, 0.5078125f), 
    			new Vector2(0.515625f, 0.7578125f), new Vector2(0.765625f, 0.7578125f)
    		};
    		
    		// The Reflected sets are used only by the tunnel pass, for the step faces between
    		// tunnel heights and for their mirrored halves.
    		Vector2[] tallTextureReflected = new Vector2[] {
    			new Vector2(0.0f, 0.0f), new Vector2(0.25f, 0.0f), 
    			new Vector2(0.0f, 0.499511719f), 
                new Vector2(0.25f, 0.499511719f)
            };
    		
    		Vector2[] capTextureReflected = new Vector2[] {
    			new Vector2(0.2578125f, 0.0f), new Vector2(0.7578125f, 0.0f), 
                new Vector2(0.2578125f, 0.249511719f), 
                new Vector2(0.7578125f, 0.249511719f)
            };
            
    		Vector2[] capWallsGradient1Reflected = new Vector2[] {
    			new Vector2(0.0f, 0.50048828f), new Vector2(0.25f, 0.50048828f), 
                new Vector2(0.0f, 1.0f), new Vector2(0.25f, 1.0f)
    		};

    		Vector2[] capWallsGradient2Reflected = new Vector2[] {
    			new Vector2(0.2578125f, 0.250488281f), 
                new Vector2(0.7578125f, 0.250488281f), 
    			new Vector2(0.2578125f, 0.5f), new Vector2(0.7578125f, 0.5f)
    		};

    		// First pass: classify each pixel. The order of the tests matters because the colour
    		// ranges overlap. A white pixel is taken as a bot before the R > 250 low-wall test is
    		// reached, and a yellow one before the R > 64 tall-wall test. Any pixel no test
    		// catches becomes open floor.
    		for( var z = 0; z < height; z++){
    			for( var x = 0; x < width; x++){
    				// Row-major index, with z the image row and x the column.
    				idx = (z* width) + x;
    				if ( colors[idx].G > 200 && colors[idx].R < 50 && colors[idx].B < 50) // Player start position
    				{ 
                        // Cell centre: pixel column 3 with gridSize 66 gives X = 3.5 * 66 = 231.
                        // Every player start has facing angle 0.
                        startPositions[playerIndex] = new bxStartPosition(new Vector3((x + 0.5f) * gridSize, 0, (z + 0.5f) * gridSize), 0);
    					playerIndex++;
                        // Start cells are open floor for both the geometry passes and the path
                        // flood.
                        map[idx] = 0;
    				} else if ( colors[idx].R > 200 && colors[idx].G > 200 && colors[idx].B < 50) // Bot start position (facing north)
    				{ 
                        // Bot facing angle 1.5π radians (270 degrees).
                        aiPositions[aiIndex] = new bxStartPosition(new Vector3((x + 0.5f) * gridSize, 0, (z + 0.5f) * gridSize), (float)(Math.PI * 1.5));
    					aiIndex++;
                        map[idx] = 0;
    				} else if ( colors[idx].R > 200 && colors[idx].G > 200 && colors[idx].B > 200) // Bot start position (facing south)
    				{ 
                        // Bot facing angle π/2 radians (90 degrees).
                        aiPositions[aiIndex] = new bxStartPosition(new Vector3((x + 0.5f) * gridSize, 0, (z + 0.5f) * gridSize), (float)(Math.PI / 2));
    					aiIndex++;
                        map[idx] = 0;
    				} else if ( colors[idx].B > 250 && colors[idx].R < 50 && colors[idx].G < 50)
    				{
    					// The exit leaves map at the 0 it was allocated with, so the exit cell is
    					// open floor. A later exit pixel in scan order replaces an earlier one.
    					exit = new Vector3(x, 0, z);
                        exitPosition = new Vector3((x + 0.5f) * gridSize, 0, (z + 0.5f) * gridSize);
    				} else if( colors[idx].R > 250 ){ // Low wall
    					// The height is drawn once per cell, so neighbouring wall cells differ.
    					// With the defaults, a NextFloat of 0.5 gives 15 + 0.5 * 20 = 25.
    					map[idx] = gridMin + (bxGame.random.NextFloat() * gridRange);
    				} else if( colors[idx].R > 64 ){ // Tall wall
    					// Red above 64 but not above 250 makes a tall wall; with a NextFloat of
    					// 0.5 its height is 100 + 0.5 * 100 = 150.
    					map[idx] = gridWallsMin + (bxGame.random.NextFloat()*(gridWallsRange));
    				} else { // Open floor
    					map[idx] = 0;
    				}

                    // Alpha is tested for every pixel whatever its colour, so a tunnel can sit
                    // over floor, walls or start cells. Pixels with alpha of 50 or more leave both
                    // tunnel maps at 0.
                    if( colors[idx].A < 50) {
                        // set tunnels to have random sizes
                        mapTunnels[idx] = gridTunnelsMin + (bxGame.random.NextFloat() * gridTunnelsRange);
                        // This second random value sets the height of the face the tunnel pass
                        // draws where this tunnel cell meets a cell with no tunnel that is floor
                        // or a low wall.
                        mapWallsProportional[idx] = gridWallsMin + (bxGame.random.NextFloat()*(gridWallsRange));
                    }
    			}
    		}


            // squares
    		for(int j = 1; j < height-1; j++){
    			for(int i = 1; i < width-1; i++){
    				idx = (j* width) + i;
    				if ( map[idx] == 0 ){ // only process empty cells
    					// Neighbour in the previous row (z - 1): the face sits on this cell's z =
    					// j edge.
    					if ( map[idx-width] > 0 ) {
    						
    						// Each face is two triangles, (v0, v1, v2) and (v3, v4, v5), where v3
    						// repeats v2 and v4 repeats v1. The vertex order fixes the winding
    						// that the counter-clockwise culling in RenderGeometry relies on, so
    						// reordering the vertices would hide the face from the side it is
    						// meant to be seen from.
    						tall = map[idx-width];						
                            walls[vertex] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, j * gridSize), capTexture[0]);
                            walls[vertex + 1] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, tall, j * gridSize), capTexture[1]);
                            walls[vertex + 2] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, j * gridSize), capTexture[2]);
                            walls[vertex + 3] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, j * gridSize), capTexture[2]);
                            walls[vertex + 4] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, tall, j * gridSize), capTexture[1]);
                            walls[vertex + 5] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -tall, j * gridSize), capTexture[3]);

    						// The face's top edge, from v0 to v1, becomes one collision segment on
    						// the X-Z plane. Height is dropped, so a low wall blocks as much as a
    						// tall one.
    						v2Walls[iWallLines] = new Vector2(walls[vertex].Position.X, walls[vertex].Position.Z);
    						v2Walls[iWallLines + 1] = new Vector2(walls[vertex + 1].Position.X, walls[vertex + 1].Position.Z);
    						iWallLines += 2;

                            vertex += 6;
    						iWallTriangles += 2;
    					}	
    					// Neighbour in the next row: the face sits on the z = j + 1 edge, with X
    					// running from i + 1 back to i to keep the winding consistent.
    					if ( map[idx+width] > 0 ){
    						
    						tall = map[idx+width];
                            walls[vertex] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, tall, (j + 1) * gridSize), capTexture[0]);
                            walls[vertex + 1] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, (j + 1) * gridSize), capTexture[1]);
                            walls[vertex + 2] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -tall, (j + 1) * gridSize), capTexture[2]);
                            walls[vertex + 3] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -tall, (j + 1) * gridSize), capTexture[2]);
                            walls[vertex + 4] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, (j + 1) * gridSize), capTexture[1]);
                            walls[vertex + 5] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, (j + 1) * gridSize), capTexture[3]);

    						v2Walls[iWallLines] = new Vector2(walls[vertex].Position.X, walls[vertex].Position.Z);
    						v2Walls[iWallLines + 1] = new Vector2(walls[vertex + 1].Position.X, walls[vertex + 1].Position.Z);
    						iWallLines += 2;

                            vertex += 6;
    						iWallTriangles += 2; 
    					}
    					// Neighbour to the left: the face sits on the x = i edge.
    					if ( map[idx-1] > 0 ){
    						
    						tall = map[idx-1];						
                            walls[vertex] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, (j + 1) * gridSize), capTexture[0]);
                            walls[vertex + 1] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, (j) * gridSize), capTexture[1]);
                            walls[vertex + 2] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, (j + 1) * gridSize), capTexture[2]);
                            walls[vertex + 3] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, (j + 1) * gridSize), capTexture[2]);
                            walls[vertex + 4] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, (j) * gridSize), capTexture[1]);
                            walls[vertex + 5] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, (j) * gridSize), capTexture[3]);

    						v2Walls[iWallLines] = new Vector2(walls[vertex].Position.X, walls[vertex].Position.Z);
    						v2Walls[iWallLines + 1] = new Vector2(walls[vertex + 1].Position.X, walls[vertex + 1].Position.Z);
    						iWallLines += 2;

                            vertex += 6;
    						iWallTriangles += 2;
    					}
    					// Neighbour to the right: the face sits on the x = i + 1 edge. One open
    					// cell can add up to four faces, 24 vertices and eight segment endpoints.
    					if ( map[idx+1] > 0 ){
    						
    						tall = map[idx+1];						
                            walls[vertex] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, tall, j * gridSize), capTexture[0]);
                            walls[vertex + 1] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, tall, (j + 1) * gridSize), capTexture[1]);
                            walls[vertex + 2] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -tall, j * gridSize), capTexture[2]);
                            walls[vertex + 3] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -tall, j * gridSize), capTexture[2]);
                            walls[vertex + 4] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, tall, (j + 1) * gridSize), capTexture[1]);
                            walls[vertex + 5] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -tall, (j + 1) * gridSize), capTexture[3]);

    						v2Walls[iWallLines] = new Vector2(walls[vertex].Position.X, walls[vertex].Position.Z);
    						v2Walls[iWallLines + 1] = new Vector2(walls[vertex + 1].Position.X, walls[vertex + 1].Position.Z);
    						iWallLines += 2; 	

                            vertex += 6;
    						iWallTriangles += 2;
    					}
    				}		
    			}
    		}

    		// walls 
    		for(int j = 0; j < height; j++){
    			for(int i = 0; i < width; i++){
    				idx = (j* width) + i;
    				if ( map[idx] > 0){ 
    					tall = map[idx];
    					// top cap of low walls
    					if( tall < gridWallsMin ){
                            walls[vertex] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, j * gridSize), capWallsGradient1[0]);
                            walls[vertex + 1] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, tall, j * gridSize), capWallsGradient1[1]);
                            walls[vertex + 2] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, (j + 1) * gridSize), capWallsGradient1[2]);
                            walls[vertex + 3] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, (j + 1) * gridSize), capWallsGradient1[2]);
                            walls[vertex + 4] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, tall, j * gridSize), capWallsGradient1[1]);
                            walls[vertex + 5] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, tall, (j + 1) * gridSize), capWallsGradient1[3]);

                            vertex += 6;
    						iWallTriangles += 2;
    					}

    					// shift to next tall
    					if ( j > 0 ) {
    						if( tall < map[idx-width] ) {
    							// short_height holds the neighbour's height here, the larger of
    							// the two.
    							short_height = map[(idx-width)];
                                walls[vertex] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, j * gridSize), tallTexture[0]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, short_height, j * gridSize), tallTexture[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i) * gridSize, -short_height, j * gridSize), tallTexture[2]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i) * gridSize, -short_height, j * gridSize), tallTexture[2]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, short_height, j * gridSize), tallTexture[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -short_height, j * gridSize), tallTexture[3]);

                                vertex += 6;
    							iWallTriangles += 2;
    						}
    					}
    					// The same check toward the next row, on the z = j + 1 edge.
    					if ( j < height-1 ) {

    						if( tall < map[idx+width] ) {        
    							short_height = map[(idx+width)];
                                walls[vertex] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, short_height, (j + 1) * gridSize), tallTexture[0]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, (j + 1) * gridSize), tallTexture[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -short_height, (j + 1) * gridSize), tallTexture[2]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -short_height, (j + 1) * gridSize), tallTexture[2]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, (j + 1) * gridSize), tallTexture[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i) * gridSize, -short_height, (j + 1) * gridSize), tallTexture[3]);
                                vertex += 6;
    							iWallTriangles += 2;
							}
						}
    					// The same check toward the left neighbour, on the x = i edge.
    					if ( i > 0 ) {
    						if( tall < map[idx-1] ) {      
    							short_height = map[(idx-1)];
                                walls[vertex] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, (j + 1) * gridSize), tallTexture[0]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, j * gridSize), tallTexture[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i) * gridSize, -short_height, (j + 1) * gridSize), tallTexture[2]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i) * gridSize, -short_height, (j + 1) * gridSize), tallTexture[2]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, j * gridSize), tallTexture[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i) * gridSize, -short_height, j * gridSize), tallTexture[3]);

                                vertex += 6;
    							iWallTriangles += 2;
    						}
    					}
    					// The same check toward the right neighbour, on the x = i + 1 edge.
    					if ( i < width-1 ) {

    						if( tall < map[idx+1] ) {       
    							short_height = map[(idx+1)];
                                walls[vertex] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, short_height, j * gridSize), tallTexture[0]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, short_height, (j + 1) * gridSize), tallTexture[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -short_height, j * gridSize), tallTexture[2]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -short_height, j * gridSize), tallTexture[2]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, short_height, (j + 1) * gridSize), tallTexture[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -short_height, (j + 1) * gridSize), tallTexture[3]);

                                vertex += 6;
    							iWallTriangles += 2;
    						}
    					}
    				}			
    			}
    		}

    		// tunnels
    		for(int j = 0; j < height; j++){
    			for(int i = 0; i < width; i++){
    				idx = (j* width) + i;
    				tall = mapTunnels[idx];
    				if( tall > 1 ){
    					// top
                        walls[vertex] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, (j + 1) * gridSize), capWallsGradient1[2]);
                        walls[vertex + 1] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, tall, j * gridSize), capWallsGradient1[1]);
                        walls[vertex + 2] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, j * gridSize), capWallsGradient1[0]);
                        walls[vertex + 3] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, tall, (j + 1) * gridSize), capWallsGradient1[3]);
                        walls[vertex + 4] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, tall, j * gridSize), capWallsGradient1[1]);
                        walls[vertex + 5] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, (j + 1) * gridSize), capWallsGradient1[2]);

                        vertex += 6;
						iWallTriangles += 2;
						
                        // underside
                        walls[vertex] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, j * gridSize), capWallsGradient2[0]);
                        walls[vertex + 1] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -tall, j * gridSize), capWallsGradient2[1]);
                        walls[vertex + 2] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, (j + 1) * gridSize), capWallsGradient2[2]);
                        walls[vertex + 3] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, (j + 1) * gridSize), capWallsGradient2[2]);
                        walls[vertex + 4] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -tall, j * gridSize), capWallsGradient2[1]);
                        walls[vertex + 5] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -tall, (j + 1) * gridSize), capWallsGradient2[3]);

                        vertex += 6;
						iWallTriangles += 2;

						// shift to next tall
						if ( j > 0 ) {
							if( tall < mapTunnels[idx-width] ) {
								short_height = mapTunnels[idx-width];
                                walls[vertex] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, j * gridSize), capTextureReflected[2]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, short_height, j * gridSize), capTextureReflected[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, j * gridSize), capTextureReflected[0]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, tall, j * gridSize), capTextureReflected[3]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, short_height, j * gridSize), capTextureReflected[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, j * gridSize), capTextureReflected[2]);
                                vertex += 6;
								iWallTriangles += 2;
                                walls[vertex] = new VertexPositionTexture(new Vector3((i) * gridSize, -short_height, j * gridSize), capWallsGradient2Reflected[0]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -short_height, j * gridSize), capWallsGradient2Reflected[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, j * gridSize), capWallsGradient2Reflected[2]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, j * gridSize), capWallsGradient2Reflected[2]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -short_height, j * gridSize), capWallsGradient2Reflected[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -tall, j * gridSize), capWallsGradient2Reflected[3]);
                                vertex += 6;
								iWallTriangles += 2;
							} else if((mapTunnels[idx-width] < 1 )&&(map[idx-width] < gridWallsMin)) {
								// short_height now holds this cell's own proportional height, not
								// the neighbour's.
								short_height = mapWallsProportional[idx];
                                walls[vertex] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, j * gridSize), tallTextureReflected[2]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, short_height, j * gridSize), tallTextureReflected[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, j * gridSize), tallTextureReflected[0]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, tall, j * gridSize), tallTextureReflected[3]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, short_height, j * gridSize), tallTextureReflected[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, j * gridSize), tallTextureReflected[2]);
                                vertex += 6;
								iWallTriangles += 2;
                                walls[vertex] = new VertexPositionTexture(new Vector3((i) * gridSize, -short_height, j * gridSize), capWallsGradient1Reflected[0]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -short_height, j * gridSize), capWallsGradient1Reflected[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, j * gridSize), capWallsGradient1Reflected[2]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, j * gridSize), capWallsGradient1Reflected[2]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -short_height, j * gridSize), capWallsGradient1Reflected[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, -tall, j * gridSize), capWallsGradient1Reflected[3]);
                                vertex += 6;
								iWallTriangles += 2;

								// Side gap: where the cell to the left is also a tunnel with a
								// lower proportional height, a face on the x = i edge fills the
								// strip between the two heights. Only the higher cell of the pair
								// draws it, and equal heights draw nothing.
								if(( i > 0 )&&(mapTunnels[idx-1] > 1) && (mapWallsProportional[idx] > mapWallsProportional[idx-1]))
								{
									proportion = mapWallsProportional[idx-1];
                                    walls[vertex] = new VertexPositionTexture(new Vector3((i) * gridSize, proportion, (j + 1) * gridSize), tallTextureReflected[2]);
                                    walls[vertex + 1] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, j * gridSize), tallTextureReflected[1]);
                                    walls[vertex + 2] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, (j + 1) * gridSize), tallTextureReflected[0]);
                                    walls[vertex + 3] = new VertexPositionTexture(new Vector3((i) * gridSize, proportion, j * gridSize), tallTextureReflected[3]);
                                    walls[vertex + 4] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, j * gridSize), tallTextureReflected[1]);
                                    walls[vertex + 5] = new VertexPositionTexture(new Vector3((i) * gridSize, proportion, (j + 1) * gridSize), tallTextureReflected[2]);
                                    vertex += 6;
									iWallTriangles += 2;
								}
								// The same gap fill toward the right neighbour, on the x = i + 1
								// edge.
								if(( i < width-1 )&&(mapTunnels[idx+1] > 1 ) && (mapWallsProportional[idx] > mapWallsProportional[idx+1]))
								{
									proportion = mapWallsProportional[idx+1];
                                    walls[vertex] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, proportion, j * gridSize), tallTextureReflected[2]);
                                    walls[vertex + 1] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, short_height, (j + 1) * gridSize), tallTextureReflected[1]);
                                    walls[vertex + 2] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, short_height, j * gridSize), tallTextureReflected[0]);
                                    walls[vertex + 3] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, proportion, (j + 1) * gridSize), tallTextureReflected[3]);
                                    walls[vertex + 4] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, short_height, (j + 1) * gridSize), tallTextureReflected[1]);
                                    walls[vertex + 5] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, proportion, j * gridSize), tallTextureReflected[2]);
                                    vertex += 6;
									iWallTriangles += 2;
								}
							}
						}
						// Toward the next row: the same two cases on the z = j + 1 edge, with X
						// reversed to keep the winding.
						if ( j < height-1 ) {

							if( tall < mapTunnels[idx+width] ) {        
								short_height = mapTunnels[idx+width];
                                walls[vertex] = new VertexPositionTexture(new Vector3((i+1) * gridSize, tall, (j+1) * gridSize), capTextureReflected[2]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, (j+1) * gridSize), capTextureReflected[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i+1) * gridSize, short_height, (j+1) * gridSize), capTextureReflected[0]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, (j+1) * gridSize), capTextureReflected[3]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, (j+1) * gridSize), capTextureReflected[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i+1) * gridSize, tall, (j+1) * gridSize), capTextureReflected[2]);
                                vertex += 6;
								iWallTriangles += 2;
                                walls[vertex] = new VertexPositionTexture(new Vector3((i+1) * gridSize, -short_height, (j+1) * gridSize), capWallsGradient2Reflected[0]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i) * gridSize, -short_height, (j+1) * gridSize), capWallsGradient2Reflected[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i+1) * gridSize, -tall, (j+1) * gridSize), capWallsGradient2Reflected[2]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i+1) * gridSize, -tall, (j+1) * gridSize), capWallsGradient2Reflected[2]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i) * gridSize, -short_height, (j+1) * gridSize), capWallsGradient2Reflected[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, (j+1) * gridSize), capWallsGradient2Reflected[3]);
                                vertex += 6;
								iWallTriangles += 2;
							} else if((mapTunnels[idx+width] < 1 )&&(map[idx+width] < gridWallsMin))
							{
								short_height = mapWallsProportional[idx];
                                walls[vertex] = new VertexPositionTexture(new Vector3((i+1) * gridSize, tall, (j+1) * gridSize), tallTextureReflected[2]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, (j+1) * gridSize), tallTextureReflected[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i+1) * gridSize, short_height, (j+1) * gridSize), tallTextureReflected[0]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, (j+1) * gridSize), tallTextureReflected[3]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, (j+1) * gridSize), tallTextureReflected[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i+1) * gridSize, tall, (j+1) * gridSize), tallTextureReflected[2]);
                                vertex += 6;
								iWallTriangles += 2;
                                walls[vertex] = new VertexPositionTexture(new Vector3((i+1) * gridSize, -short_height, (j+1) * gridSize), capWallsGradient1Reflected[0]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i) * gridSize, -short_height, (j+1) * gridSize), capWallsGradient1Reflected[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i+1) * gridSize, -tall, (j+1) * gridSize), capWallsGradient1Reflected[2]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i+1) * gridSize, -tall, (j+1) * gridSize), capWallsGradient1Reflected[2]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i) * gridSize, -short_height, (j+1) * gridSize), capWallsGradient1Reflected[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, (j+1) * gridSize), capWallsGradient1Reflected[3]);
                                vertex += 6;
								iWallTriangles += 2;
								// Side gaps for this face, on the x = i and x = i + 1 edges, as in
								// the previous-row case.
								if(( i > 0 )&&(mapTunnels[idx-1] > 1 ) && (mapWallsProportional[idx] > mapWallsProportional[idx-1]))
								{
									proportion = mapWallsProportional[idx-1];
                                    walls[vertex] = new VertexPositionTexture(new Vector3((i) * gridSize, proportion, (j+1) * gridSize), tallTextureReflected[2]);
                                    walls[vertex + 1] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, j * gridSize), tallTextureReflected[1]);
                                    walls[vertex + 2] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, (j+1) * gridSize), tallTextureReflected[0]);
                                    walls[vertex + 3] = new VertexPositionTexture(new Vector3((i) * gridSize, proportion, j * gridSize), tallTextureReflected[3]);
                                    walls[vertex + 4] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, j * gridSize), tallTextureReflected[1]);
                                    walls[vertex + 5] = new VertexPositionTexture(new Vector3((i) * gridSize, proportion, (j+1) * gridSize), tallTextureReflected[2]);
                                    vertex += 6;
									iWallTriangles += 2;
								}
								if(( i < width-1 )&&(mapTunnels[idx+1] > 1 ) && (mapWallsProportional[idx] > mapWallsProportional[idx+1]))
								{
									proportion = mapWallsProportional[idx+1];
                                    walls[vertex] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, proportion, j * gridSize), tallTextureReflected[2]);
                                    walls[vertex + 1] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, short_height, (j+1) * gridSize), tallTextureReflected[1]);
                                    walls[vertex + 2] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, short_height, j * gridSize), tallTextureReflected[0]);
                                    walls[vertex + 3] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, proportion, (j+1) * gridSize), tallTextureReflected[3]);
                                    walls[vertex + 4] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, short_height, (j+1) * gridSize), tallTextureReflected[1]);
                                    walls[vertex + 5] = new VertexPositionTexture(new Vector3((i + 1) * gridSize, proportion, j * gridSize), tallTextureReflected[2]);
                                    vertex += 6;
									iWallTriangles += 2;
								}
							}
						}
						// Toward the left neighbour, on the x = i edge. Its side-gap checks look
						// at the rows above and below instead of left and right.
						if ( i > 0 ) {
							if( tall < mapTunnels[idx-1] ) {      
								short_height = mapTunnels[idx-1];
                                walls[vertex] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, (j+1) * gridSize), capTextureReflected[2]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, j * gridSize), capTextureReflected[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, (j+1) * gridSize), capTextureReflected[0]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, j * gridSize), capTextureReflected[3]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, j * gridSize), capTextureReflected[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, (j+1) * gridSize), capTextureReflected[2]);
                                vertex += 6;
								iWallTriangles += 2;
                                walls[vertex] = new VertexPositionTexture(new Vector3((i) * gridSize, -short_height, (j+1) * gridSize), capWallsGradient2Reflected[0]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i) * gridSize, -short_height, j * gridSize), capWallsGradient2Reflected[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, (j+1) * gridSize), capWallsGradient2Reflected[2]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, (j+1) * gridSize), capWallsGradient2Reflected[2]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i) * gridSize, -short_height, j * gridSize), capWallsGradient2Reflected[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, j * gridSize), capWallsGradient2Reflected[3]);
                                vertex += 6;
								iWallTriangles += 2;
							} else if((mapTunnels[idx-1] < 1 )&&(map[idx-1] < gridWallsMin))
							{
								short_height = mapWallsProportional[idx];
                                walls[vertex] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, (j+1) * gridSize), tallTextureReflected[2]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, j * gridSize), tallTextureReflected[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, (j+1) * gridSize), tallTextureReflected[0]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, j * gridSize), tallTextureReflected[3]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, j * gridSize), tallTextureReflected[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i) * gridSize, tall, (j+1) * gridSize), tallTextureReflected[2]);
                                vertex += 6;
								iWallTriangles += 2;
                                walls[vertex] = new VertexPositionTexture(new Vector3((i) * gridSize, -short_height, (j+1) * gridSize), capWallsGradient1Reflected[0]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i) * gridSize, -short_height, j * gridSize), capWallsGradient1Reflected[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, (j+1) * gridSize), capWallsGradient1Reflected[2]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, (j+1) * gridSize), capWallsGradient1Reflected[2]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i) * gridSize, -short_height, j * gridSize), capWallsGradient1Reflected[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i) * gridSize, -tall, j * gridSize), capWallsGradient1Reflected[3]);
                                vertex += 6;
								iWallTriangles += 2;

								// Side gap toward the previous row, on the z = j edge.
								if(( j > 0 )&&(mapTunnels[idx-width] > 1 ) && (mapWallsProportional[idx] > mapWallsProportional[idx-width]))
								{
									proportion = mapWallsProportional[idx-width];
                                    walls[vertex] = new VertexPositionTexture(new Vector3((i) * gridSize, proportion, j * gridSize), tallTextureReflected[2]);
                                    walls[vertex + 1] = new VertexPositionTexture(new Vector3((i+1) * gridSize, short_height, j * gridSize), tallTextureReflected[1]);
                                    walls[vertex + 2] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, j * gridSize), tallTextureReflected[0]);
                                    walls[vertex + 3] = new VertexPositionTexture(new Vector3((i+1) * gridSize, proportion, j * gridSize), tallTextureReflected[3]);
                                    walls[vertex + 4] = new VertexPositionTexture(new Vector3((i+1) * gridSize, short_height, j * gridSize), tallTextureReflected[1]);
                                    walls[vertex + 5] = new VertexPositionTexture(new Vector3((i) * gridSize, proportion, j * gridSize), tallTextureReflected[2]);
                                    vertex += 6;
									iWallTriangles += 2;
								}
								if(( j < height-1 )&&(mapTunnels[idx+width] > 1 ) && (mapWallsProportional[idx] > mapWallsProportional[idx+width]))
								{
									proportion = mapWallsProportional[idx+width];
                                    walls[vertex] = new VertexPositionTexture(new Vector3((i+1) * gridSize, proportion, (j+1) * gridSize), tallTextureReflected[2]);
                                    walls[vertex + 1] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, (j+1) * gridSize), tallTextureReflected[1]);
                                    walls[vertex + 2] = new VertexPositionTexture(new Vector3((i+1) * gridSize, short_height, (j+1) * gridSize), tallTextureReflected[0]);
                                    walls[vertex + 3] = new VertexPositionTexture(new Vector3((i) * gridSize, proportion, (j+1) * gridSize), tallTextureReflected[3]);
                                    walls[vertex + 4] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, (j+1) * gridSize), tallTextureReflected[1]);
                                    walls[vertex + 5] = new VertexPositionTexture(new Vector3((i+1) * gridSize, proportion, (j+1) * gridSize), tallTextureReflected[2]);
                                    vertex += 6;
									iWallTriangles += 2;
								}
							}
						}
						// Toward the right neighbour, on the x = i + 1 edge, with the same cases
						// and row-wise side gaps.
						if ( i < width-1 ) {
							if( tall < mapTunnels[idx+1] ) {       
								short_height = mapTunnels[idx+1];
                                walls[vertex] = new VertexPositionTexture(new Vector3((i+1) * gridSize, tall, j * gridSize), capTextureReflected[2]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i+1) * gridSize, short_height, (j+1) * gridSize), capTextureReflected[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i+1) * gridSize, short_height, j * gridSize), capTextureReflected[0]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i+1) * gridSize, tall, (j+1) * gridSize), capTextureReflected[3]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i+1) * gridSize, short_height, (j+1) * gridSize), capTextureReflected[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i+1) * gridSize, tall, j * gridSize), capTextureReflected[2]);
                                vertex += 6;
								iWallTriangles += 2;
                                walls[vertex] = new VertexPositionTexture(new Vector3((i+1) * gridSize, -short_height, j * gridSize), capWallsGradient2Reflected[0]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i+1) * gridSize, -short_height, (j+1) * gridSize), capWallsGradient2Reflected[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i+1) * gridSize, -tall, j * gridSize), capWallsGradient2Reflected[2]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i+1) * gridSize, -tall, j * gridSize), capWallsGradient2Reflected[2]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i+1) * gridSize, -short_height, (j+1) * gridSize), capWallsGradient2Reflected[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i+1) * gridSize, -tall, (j+1) * gridSize), capWallsGradient2Reflected[3]);
                                vertex += 6;
								iWallTriangles += 2;
							} else if((mapTunnels[idx+1] < 1 )&&(map[idx+1] < gridWallsMin))
							{
								short_height = mapWallsProportional[idx];
                                walls[vertex] = new VertexPositionTexture(new Vector3((i+1) * gridSize, tall, j * gridSize), tallTextureReflected[2]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i+1) * gridSize, short_height, (j+1) * gridSize), tallTextureReflected[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i+1) * gridSize, short_height, j * gridSize), tallTextureReflected[0]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i+1) * gridSize, tall, (j+1) * gridSize), tallTextureReflected[3]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i+1) * gridSize, short_height, (j+1) * gridSize), tallTextureReflected[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i+1) * gridSize, tall, j * gridSize), tallTextureReflected[2]);
                                vertex += 6;
								iWallTriangles += 2;
                                walls[vertex] = new VertexPositionTexture(new Vector3((i+1) * gridSize, -short_height, j * gridSize), capWallsGradient1Reflected[0]);
                                walls[vertex + 1] = new VertexPositionTexture(new Vector3((i+1) * gridSize, -short_height, (j+1) * gridSize), capWallsGradient1Reflected[1]);
                                walls[vertex + 2] = new VertexPositionTexture(new Vector3((i+1) * gridSize, -tall, j * gridSize), capWallsGradient1Reflected[2]);
                                walls[vertex + 3] = new VertexPositionTexture(new Vector3((i+1) * gridSize, -tall, j * gridSize), capWallsGradient1Reflected[2]);
                                walls[vertex + 4] = new VertexPositionTexture(new Vector3((i+1) * gridSize, -short_height, (j+1) * gridSize), capWallsGradient1Reflected[1]);
                                walls[vertex + 5] = new VertexPositionTexture(new Vector3((i+1) * gridSize, -tall, (j+1) * gridSize), capWallsGradient1Reflected[3]);
                                vertex += 6;
								iWallTriangles += 2;
								// Side gaps toward the previous and next rows, on the z = j and z
								// = j + 1 edges.
								if(( j > 0 )&&(mapTunnels[idx-width] > 1 ) && (mapWallsProportional[idx] > mapWallsProportional[idx-width]))
								{
									proportion = mapWallsProportional[idx-width];
                                    walls[vertex] = new VertexPositionTexture(new Vector3((i) * gridSize, proportion, j * gridSize), tallTextureReflected[2]);
                                    walls[vertex + 1] = new VertexPositionTexture(new Vector3((i+1) * gridSize, short_height, j * gridSize), tallTextureReflected[1]);
                                    walls[vertex + 2] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, j * gridSize), tallTextureReflected[0]);
                                    walls[vertex + 3] = new VertexPositionTexture(new Vector3((i+1) * gridSize, proportion, j * gridSize), tallTextureReflected[3]);
                                    walls[vertex + 4] = new VertexPositionTexture(new Vector3((i+1) * gridSize, short_height, j * gridSize), tallTextureReflected[1]);
                                    walls[vertex + 5] = new VertexPositionTexture(new Vector3((i) * gridSize, proportion, j * gridSize), tallTextureReflected[2]);
                                    vertex += 6;
									iWallTriangles += 2;
								}
								if(( j < height-1 )&&(mapTunnels[idx+width] > 1 ) && (mapWallsProportional[idx] > mapWallsProportional[idx+width]))
								{
									proportion = mapWallsProportional[idx+width];
                                    walls[vertex] = new VertexPositionTexture(new Vector3((i+1) * gridSize, proportion, (j+1) * gridSize), tallTextureReflected[2]);
                                    walls[vertex + 1] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, (j+1) * gridSize), tallTextureReflected[1]);
                                    walls[vertex + 2] = new VertexPositionTexture(new Vector3((i+1) * gridSize, short_height, (j+1) * gridSize), tallTextureReflected[0]);
                                    walls[vertex + 3] = new VertexPositionTexture(new Vector3((i) * gridSize, proportion, (j+1) * gridSize), tallTextureReflected[3]);
                                    walls[vertex + 4] = new VertexPositionTexture(new Vector3((i) * gridSize, short_height, (j+1) * gridSize), tallTextureReflected[1]);
                                    walls[vertex + 5] = new VertexPositionTexture(new Vector3((i+1) * gridSize, proportion, (j+1) * gridSize), tallTextureReflected[2]);
                                    vertex += 6;
									iWallTriangles += 2;
								}
							}
						}
					}
				}
			}
			
    		// Releases the previous level's buffer before replacing it.
    		if (vertexBuffer != null) vertexBuffer.Dispose();
    		// Sized to exactly the vertices written, not the 50000-slot staging array. WriteOnly
    		// suits a buffer that is only drawn from and never read back.
    		vertexBuffer = new VertexBuffer(bxGame.device, typeof(VertexPositionTexture), vertex, BufferUsage.WriteOnly);
    		vertexBuffer.SetData<VertexPositionTexture>(walls, 0, vertex);

    		// Floor quad at height 0 spanning the whole map. UVs run from 0 to width and 0 to
    		// height, so with the wrap sampler in RenderGround the grid texture repeats once per
    		// cell. Strip order 0, 1, 2, 3 yields the two triangles.
    		grid = new VertexPositionTexture[4];
            grid[0] = new VertexPositionTexture(
                new Vector3(0, 0, 0 ),
                new Vector2(0.0f,0.0f));

    		grid[1] = new VertexPositionTexture(
                new Vector3(width * gridSize, 0, 0 ),
                new Vector2((float)width, 0.0f));

    		grid[2] = new VertexPositionTexture(
                new Vector3(0, 0, height * gridSize),
                new Vector2(0.0f, (float)height ));

    		grid[3] = new VertexPositionTexture(
                new Vector3( width * gridSize, 0, height * gridSize ),
                new Vector2((float)width, (float)height ));

            // Path grid seeding: open cells start at 0, meaning unvisited, and walls at 100000.
            // The flood writes only into cells holding 0, so wall cells are never overwritten.
            iPath = new int[width, height];
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    idx = (i * width) + j;
                    if (map[idx] == 0)
                    {
                        iPath[j, i] = 0;
                    }
                    else
                    {
                        iPath[j, i] = 100000;
                    }
                }
            }

            // The exit seeds the flood with value 1. Without an exit pixel, exit is zero and this
            // seeds cell (0, 0).
            iPath[(int)exit.X, (int)exit.Z] = 1;
            // Breadth-first flood done in sweeps. Sweep k gives every still-0 neighbour of a cell
            // holding k the value k + 1 and counts these marks in first; the loop stops after a
            // sweep that marks nothing. Cells marked k + 1 during sweep k are not expanded until
            // the next sweep, so each value is exactly the step count plus one.
            int first = 1;
            int idx2 = 0;
            while (first > 0)
            {
                idx2++;
                first = 0;
                // Only interior cells expand, which keeps the four neighbour reads inside the
                // array, though they can still mark border cells.
                for (int i = 1; i < (width - 1); i++)
                {
                    for (int j = 1; j < (height - 1); j++)
                    {
                        if (iPath[i, j] == idx2)
                        {
                            if (iPath[i, j - 1] == 0)
                            {
                                iPath[i, j - 1] = idx2 + 1;
                                first++;
                            }
                            if (iPath[i, j + 1] == 0)
                            {
                                iPath[i, j + 1] = idx2 + 1;
                                first++;
                            }
                            if (iPath[i - 1, j] == 0)
                            {
                                iPath[i - 1, j] = idx2 + 1;
                                first++;
                            }
                            if (iPath[i + 1, j] == 0)
                            {
                                iPath[i + 1, j] = idx2 + 1;
                                first++;
                            }
                        }
                    }
                }
            }
            // World position divided by gridSize gives the cell back: X 231 / 66 = 3.5, truncated
            // to column 3. A start three steps from the exit gets value 4.
            iPathStart = iPath[(int)(startPositions[0].Position.X / gridSize), (int)(startPositions[0].Position.Z / gridSize)];
            // After the loop, idx2 equals the largest value written. For example, an exit with a
            // single open neighbour gives values 1 and 2; the loop ends with idx2 = 2, and
            // iPathMax is 3.
            iPathMax = idx2 + 1;
        }


        /// \brief Check for collisions between a line segment and the walls
        /// 
        /// Returns true if there is a collsion between the 
        /// given vertices and the vertices that make up the 
        /// walls.
        public bool CheckCollision(Vector2 p1, Vector2 p2)
        {
    		// Tests the segment p1-p2 against each stored wall segment and returns at the first
    		// hit, so no stored segments means no collision. Only walls bordering open interior
    		// cells have segments; heights and tunnels play no part.
    		bool check = false;
            if( iWallLines > 0 ){
    			for( int i = 0; i < iWallLines; i+=2 ){
    				// v2Walls[i] and v2Walls[i + 1] always form one segment, because the
    				// empty-cell pass writes endpoints in pairs.
    				check = Positron.Intersects(ref p1, ref p2, ref v2Walls[i], ref v2Walls[i+1]);
                    if (check == true)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        ////////////////////////////////////////////////////
        /// \brief Update the postion of the player, change color base on distance from goal.
        public void UpdatePosition(Vector3 pos)
        {
            // Finds the cell holding the world position the same way ProcessMap looks up the start
            // cell. For a floor cell the flood reached, the value is the step count plus one.
            int idx = iPath[(int)(pos.X / gridSize), (int)(pos.Z / gridSize)];
            // Linear blend on the path value: near the exit the result approaches fMaxB, and at
            // idx = iPathMax it is fMinB. With the defaults, iPathMax 21 and idx 11: 0.8 / 21 * 10
            // + 0.4 ≈ 0.78.
            float fColor = (fMaxB - fMinB) / iPathMax * (float)(iPathMax - idx) + fMinB;
            // Saturation uses the same blend between fMinS and fMaxS. With fMinS 0 and the numbers
            // above it is 1.0 / 21 * 10 ≈ 0.48.
            float sColor = (fMaxS - fMinS) / iPathMax * (float)(iPathMax - idx) + fMinS;
            // The spiral height shrinks toward the exit: gridWallsMax applies far away and 0.01
            // right at it.
            fSpiralHeight = (fMaxSH - fMinSH) / iPathMax * (float)(iPathMax - idx) + fMinSH;
            fSpiralWidth = (fMaxSW - fMinSW) / iPathMax * (float)(iPathMax - idx) + fMinSW;

            // This assignment sets the radius Update uses to a fixed 0.4 cells, 26.4 with gridSize
            // 66, whatever the distance.
            fSpiralWidth = gridSize * 0.4f;

            // Walls and ground get the same brightness and saturation; only their hues can differ.
            hsbColor.B = fColor;
            hsbColor.S = sColor;
            hsbGrid.B = fColor;
            hsbGrid.S = sColor;
        }


        /// \brief This function is not implemented.
        public void UpdateColor(Vector3 start, Vector3 current, Vector3 end)
        {
        }


		///////////////////////////////////////////////////////////////////////
		/// \brief Update function
        ///////////////////////////////////////////////////////////////////////
        public override void Update()
        {
		    ///////////////////////////////////////////
		    /// Update the scale, will stop when it 
		    /// reaches a scale of 1
		    ///////////////////////////////////////////
		    if ( startScale < 1.0f) {
                // Each call adds startScaleRate * deltaTime, which is 0.0032 with deltaTime 16, so
                // growing in from 0 takes about 313 calls. The value can end slightly above 1,
                // which the render methods treat as fully grown.
                startScale += startScaleRate * bxGame.deltaTime;
            }

		    // fSpirals moves up or down by deltaTime / 1000 on each call. The checks below clamp
		    // it to the range 0 to 1 and reverse direction, so it bounces back and forth.
		    fSpirals += fSpiralDirection * bxGame.deltaTime / 1000;
		    fSpiralAngle += bxGame.deltaTime / 1000 * fSpiralIncrement;

		    if(fSpirals > 1){
			    fSpiralDirection = -1;
			    fSpirals = 1.0f;
		    } else if (fSpirals < 0) {
			    fSpiralDirection = 1.0f;
			    fSpirals = 0.0f;
		    }
    		
		    Vector3 pos;
    
            // Exit spirals are emitted only when an exit was found; see exit.
            if (exit != Vector3.Zero)
            {
                // A point on a circle of radius fSpiralWidth around the exit centre, raised by
                // fSpirals * fSpiralHeight. The reflected effect then gets the same point mirrored
                // below the floor.
                pos = exitPosition;
                pos.Y = fSpirals * fSpiralHeight;
                pos.X = pos.X + (float)Math.Sin(fSpiralAngle) * fSpiralWidth;
                pos.Z = pos.Z + (float)Math.Cos(fSpiralAngle) * fSpiralWidth;

                peSpiralExit.Trigger(ref pos);
			    pos.Y = -pos.Y;
			    peSpiralExitR.Trigger(ref pos);
            }

            // Player spiral: a fixed radius of 15 around the first player start, at heights from 0
            // to 5. It reads startPositions[0], so Update relies on the map having a player start
            // pixel.
            pos = Vector3.Zero;
		    pos.Y = fSpirals * 5.0f;
            pos.X = startPositions[0].Position.X + (float)Math.Sin(fSpiralAngle) * 15.0f;
            pos.Z = startPositions[0].Position.Z + (float)Math.Cos(fSpiralAngle) * 15.0f;
            peSpiral2.Trigger(ref pos);

        }

        /// Render Geometry Function //////////////////////////
        public override void RenderGeometry(ref bx.bxFPSCamera inCamera)
        {

            // cull counter-clockwise faces
            bxGame.device.RasterizerState = RasterizerState.CullCounterClockwise;

            // normal blending for the walls
            bxGame.device.BlendState = BlendState.Opaque;
            // Opaque blending with default depth makes the walls write depth, which RenderGround's
            // depth test then reads.
            bxGame.device.DepthStencilState = DepthStencilState.Default; // depth write+test is fine
            
            // While the level grows in, the Y scale flattens the walls and their mirror images
            // toward the floor plane, and the tint darkens by the same factor. For example, a
            // startScale of 0.5 halves both height and colour.
            Matrix world = Matrix.Identity;
            // hsbColor's Vector3 is divided by 255 before it becomes the shader tint.
            Vector3 tint = hsbColor.Vector3 / 255.0f;

            if( startScale < 1.0f) {
                world *= Matrix.CreateScale(new Vector3(1.0f,startScale,1.0f));
                tint *= startScale;
            }

            // All parameters are set before Apply, so the pass picks them up.
            bx.bxForwardRenderer.fxRender.Parameters["p_mtx_WorldViewProjection"].SetValue(world * inCamera.viewMatrix * inCamera.projectionMatrix);
            bx.bxForwardRenderer.fxRender.Parameters["p_f3_Tint"].SetValue(tint);
            bx.bxForwardRenderer.fxRender.Parameters["p_tx_Diffuse"].SetValue(txWalls.diffuse);
            bx.bxForwardRenderer.fxRender.Parameters["p_tx_Material"].SetValue(txWalls.material);
            bx.bxForwardRenderer.fxRender.Techniques[0].Passes[0].Apply();

            // Clamp rather than wrap, because every wall UV lies between 0 and 1 and nothing needs
            // to repeat.
            bxGame.device.SamplerStates[0] = SamplerState.LinearClamp;
            bxGame.device.SamplerStates[1] = SamplerState.LinearClamp;

            // Draws iWallTriangles triangles from the start of the buffer, matching the vertex
            // count ProcessMap uploaded.
            bxGame.device.SetVertexBuffer(vertexBuffer);
            bxGame.device.DrawPrimitives(PrimitiveType.TriangleList, 0, iWallTriangles);
        }

        /// Render Ground Function ////////////////////////////
            public void RenderGround(ref bx.bxFPSCamera inCamera)
            {
                // The ground tint comes from hsbGrid and darkens with startScale like the walls.
                // The floor needs no geometric scaling because it lies at height 0.
                Vector3 tint = hsbGrid.Vector3 / 255.0f;

                if( startScale < 1.0f) {
                    tint *= startScale;
                }

                // Additive blending adds the ground colour onto what is already in the target.
                // DepthRead tests against depth written earlier, such as by the walls, without
                // writing any. The rasterizer state is not set here, so whatever was set last
                // stays in effect.
                bxGame.device.BlendState = BlendState.Additive;
                bxGame.device.DepthStencilState = DepthStencilState.DepthRead; // don't write into the depth buffer

                // Identity world: the floor is never scaled.
                bx.bxForwardRenderer.fxRender.Parameters["p_mtx_WorldViewProjection"].SetValue(Matrix.Identity * inCamera.viewMatrix * inCamera.projectionMatrix);
                bx.bxForwardRenderer.fxRender.Parameters["p_f3_Tint"].SetValue(tint);
                bx.bxForwardRenderer.fxRender.Parameters["p_tx_Diffuse"].SetValue(txGrid.diffuse);
                bx.bxForwardRenderer.fxRender.Parameters["p_tx_Material"].SetValue(txGrid.material);
                bx.bxForwardRenderer.fxRender.Techniques[0].Passes[0].Apply();

                // Wrap, so grid's UVs, which run up to width and height, tile the texture once per
                // cell.
                bxGame.device.SamplerStates[0] = SamplerState.LinearWrap;
                bxGame.device.SamplerStates[1] = SamplerState.LinearWrap;

                // Draws two triangles from the four-vertex strip, sent from the CPU-side array on
                // every call.
                bxGame.device.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleStrip, grid, 0, 2);
            }
        }
    } 
