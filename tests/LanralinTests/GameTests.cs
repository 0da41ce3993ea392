using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Lanralin.Content;
using Lanralin.Engine;
using Lanralin.Game;
using ProjectMercury;
using ProjectMercury.Modifiers;
using Xunit;

namespace Lanralin.Tests
{
    /// <summary>
    /// The real Positron, played as a player would, from the copyright screen to Escape. The
    /// tests run in name order; each starts where the one before left the game.
    /// </summary>
    [Collection("Game")]
    [TestCaseOrderer("Lanralin.Tests.ByName", "LanralinTests")]
    public class GameTests
    {
        private readonly GameFixture game;

        public GameTests(GameFixture game)
        {
            this.game = game;
        }

        private bxScreen Screen(int drawOrder)
        {
            // This is called both from the test thread and from inside lambdas that WaitFor
            // already runs on the game thread. In the second case Run sees it is on that thread
            // and calls the lambda directly, so it does not queue work and then wait on itself. A
            // draw order that has no screen gives null rather than throwing.
            return game.Run(() => bxGame.screenManager.screens.ContainsKey(drawOrder) ? bxGame.screenManager.screens[drawOrder] : null);
        }

        private screenDriving Maze { get { return (screenDriving)Screen(15); } }

        /// <summary>
        /// Only the screen lookup goes through game.Run. The private bikes array and selectedBike
        /// are read on whichever thread calls this property.
        /// </summary>
        private bxBike Bike { get { return GameFixture.Field<bxBike[]>(Maze, "bikes")[Maze.selectedBike]; } }

        private bxLevel Level { get { return GameFixture.Field<bxLevel>(Maze, "level1"); } }

        /// <summary>
        /// Needs both conditions at once: the screen is active and its private state equals the
        /// given value. Each poll costs a frame plus 20 ms, and it gives false once the given
        /// seconds have passed.
        /// </summary>
        private bool InState(bxScreen screen, int state, double seconds)
        {
            return game.WaitFor(() => screen.IsActive && GameFixture.State(screen) == state, seconds);
        }

        [Fact]
        public void A1_CopyrightThenIntroThenTitle()
        {
            Assert.IsType<screenCopyright>(Screen(1));
            Assert.True(Screen(1).IsActive);

            Assert.True(game.WaitFor(() => Screen(2) != null, 10), "the intro never came");
            Assert.IsType<screenTelberelLogo>(Screen(2));

            bxScreen menu = Screen(20);
            Assert.IsType<screenMenu>(menu);
            Assert.True(InState(menu, (int)menuState.Start, 15), "the title never showed");
            // If the menu is still in Start ten frames later, the title has settled there and was
            // not just passing through that state.
            game.Frames(10);
            Assert.Equal((int)menuState.Start, GameFixture.State(menu));
            Assert.False(Screen(2).IsActive);
        }

        [Fact]
        public void A2_EveryMazeMapHasStartExitAndAPath()
        {
            // The menu map plus 12 maps in each of three sets, 37 in all.
            List<string> maps = new List<string> { "levels\\menu" };
            foreach (string set in new[] { "quick", "tough", "extreme" })
                for (int i = 1; i <= 12; i++)
                    maps.Add("levels\\maze\\" + set + "\\" + i);

            game.Run(() =>
            {
                bxLevel level = new bxLevel();
                foreach (string map in maps)
                {
                    // A single bxLevel is reused, so each load has to replace what the previous
                    // map set.
                    level.LoadLevel(map, 100, 15, 35, 100, 200, 70, 90);
                    Assert.True(level.startPositions[0] != null, map + " has no start");
                    Assert.True(level.exit != Vector3.Zero, map + " has no exit");
                    Assert.True(level.iPathStart > 0, map + " has no path from start to exit");
                    // Rotation 0 heads +Z, so the bike first rides into the cell one row below the start.
                    Vector3 start = level.startPositions[0].Position / level.gridSize;
                    // Position divided by gridSize gives the start's grid cell. With a gridSize of
                    // 20, a start at (70, 0, 30) gives cell (3, 1), so the test checks iPath[3,
                    // 2]. A value of 100000 there is what this test treats as a wall.
                    Assert.True(level.iPath[(int)start.X, (int)start.Z + 1] != 100000, map + " starts facing a wall");
                }
            });
        }

        [Fact]
        public void A3_UnloadTakesTheNameWithTheContentRoot()
        {
            game.Run(() =>
            {
                bxObjModelContents loaded = bxGame.content.Load<bxObjModelContents>("models\\bikes\\wheel_5_high");
                // A second load of the same asset name gives the cached instance.
                Assert.Same(loaded, bxGame.content.Load<bxObjModelContents>("models\\bikes\\wheel_5_high"));

                // The key given to Unload carries the "Content\" root that Load does not. After
                // the unload, loading again has to give a fresh instance, which shows that this
                // key matched the cached one.
                bxGame.content.Unload(@"Content\models\bikes\wheel_5_high");
                Assert.NotSame(loaded, bxGame.content.Load<bxObjModelContents>("models\\bikes\\wheel_5_high"));
            });
        }

        [Fact]
        public void B1_MazeQuickLevelAndBikeStartTheCountdown()
        {
            bxScreen menu = Screen(20);
            Assert.True(InState(menu, (int)menuState.Start, 15));

            // Enter goes to mode select; Right and Enter to level select; Left and Enter to the
            // quick set; Enter to bike select; and a last Enter starts the maze.
            game.Press(Keys.Enter);
            Assert.True(InState(menu, (int)menuState.ModeSelect, 2));
            game.Press(Keys.Right);
            game.Press(Keys.Enter);
            Assert.True(InState(menu, (int)menuState.SelectLevelArena, 2));
            game.Press(Keys.Left);
            game.Press(Keys.Enter);
            Assert.True(InState(menu, (int)menuState.QuickSelect, 2));
            game.Press(Keys.Enter);
            Assert.True(InState(menu, (int)menuState.BikeSelect, 2));
            game.Press(Keys.Enter);

            // The maze screen's state 1 is the countdown, and 2, which later tests wait for, is
            // riding.
            Assert.True(InState(Maze, 1, 2), "the countdown did not start");
            Assert.False(menu.IsActive);
            Assert.Equal("levels\\maze\\quick\\1", Level.txMap.Name);

            // The bike's colour reaches its trail sparks as 0 to 1, as particle colours are.
            Vector3 sparks = game.Run(() => ((ColourInterpolator2)GameFixture.Field<ParticleEffect>(Bike, "peTrail").Emitters[0].Modifiers[0]).InitialColour);
            // A colour passed on as 0 to 255 would have components above 1. A zero length would
            // mean no colour got through at all.
            Assert.True(sparks.X <= 1 && sparks.Y <= 1 && sparks.Z <= 1 && sparks.Length() > 0, "spark colour " + sparks);
        }

        [Fact]
        public void C1_TurningIntoAWallRestartsAtTheStart()
        {
            Assert.True(InState(Maze, 2, 20), "the countdown did not end");
            Vector3 start = game.Run(() => Level.startPositions[0].Position);

            // Right turns the bike toward the border wall beside the start.
            game.Press(Keys.Right);
            // A collision is reported first and then cleared, and the second wait sees it clear.
            Assert.True(game.WaitFor(() => Bike.collided, 5), "the bike never hit the wall");
            Assert.True(game.WaitFor(() => !Bike.collided, 5), "the maze did not restart");
            // After the restart the bike is within half a grid cell of the start, and state 2
            // shows there was no new countdown.
            Assert.True(game.Run(() => Vector3.Distance(Bike.Position, start)) < Level.gridSize / 2);
            Assert.Equal(2, GameFixture.State(Maze));
        }

        [Fact]
        public void C2_CChangesTheCamera()
        {
            positronCameras before = game.Run(() => Bike.selectedCamera);
            game.Press(Keys.C);
            Assert.NotEqual(before, game.Run(() => Bike.selectedCamera));
        }

        [Fact]
        public void C3_ConsoleSetsBloomAndSaysWhatIsMissing()
        {
            bxConsole console = (bxConsole)Screen(Levels.Above + 1);
            // State 2 is the closed console, and the next wait takes 4 to be the open one.
            Assert.True(game.WaitFor(() => GameFixture.State(console) == 2, 2));

            game.Press(Keys.Tab);
            Assert.True(game.WaitFor(() => GameFixture.State(console) == 4, 2), "the console did not open");
            game.Type("bloom 3");
            game.Press(Keys.Enter);
            // Assert.Same checks that the bloom settings are the preset instance itself, not a
            // copy with the same values.
            Assert.Same(bxPostProcessBloomSettings.PresetSettings[3], game.Run(() => ((bxPostProcessBloom)bxGame.renderManager.postProcessing[0]).Settings));
            // Each output line echoes the typed command, then " : " and the console's reply.
            Assert.Equal("bloom 3 : Setting bloom to 3", game.Run(() => Last(console)));

            game.Type("bloom");
            game.Press(Keys.Enter);
            Assert.Equal("bloom : Error, no value specified", game.Run(() => Last(console)));

            // A typo is answered in the console, and a second space is no typo.
            game.Type("bloom x");
            game.Press(Keys.Enter);
            Assert.Equal("bloom x : Error, value not recognised", game.Run(() => Last(console)));
            game.Type("bloom 9");
            game.Press(Keys.Enter);
            Assert.Equal("bloom 9 : Error, value not recognised", game.Run(() => Last(console)));
            game.Type("bloom  4");
            game.Press(Keys.Enter);
            Assert.Equal("bloom  4 : Setting bloom to 4", game.Run(() => Last(console)));

            game.Press(Keys.Tab);
            // "<= 2" also accepts any state the console passes through while it closes.
            Assert.True(game.WaitFor(() => GameFixture.State(console) <= 2, 2), "the console did not close");
        }

        /// <summary>
        /// Reads the console's private output list. An empty list would throw, and game.Run would
        /// then wrap that exception.
        /// </summary>
        private static string Last(bxConsole console)
        {
            List<string> output = GameFixture.Field<List<string>>(console, "output");
            return output[output.Count - 1];
        }

        [Fact]
        public void C4_ReachingTheExitCongratulatesAndEnterStartsARandomMaze()
        {
            // Puts the bike on the exit at once rather than riding there. State 5 is the
            // congratulations.
            game.Run(() => Bike.Position = Level.exitPosition);
            Assert.True(InState(Maze, 5, 2), "no congratulations");
            // A few frames pass so that the time strings are filled in before they are read from
            // the test thread.
            game.Frames(5);
            string time = GameFixture.Field<string>(Maze, "time");
            string lap = GameFixture.Field<string>(Maze, "time2");
            Assert.Matches(new Regex(@"^\d\d:\d\d:\d\d\d$"), time);
            Assert.Matches(new Regex(@"^\d\d:\d\d:\d\d\d$"), lap);
            // Both strings have fixed-width digits, so comparing them ordinally orders them by
            // time, for example "00:03:120" < "00:12:500". The lap is counted from C1's restart,
            // so it is shorter than the whole run.
            Assert.True(string.CompareOrdinal(lap, time) < 0, "the lap since the restart is as long as the whole run");

            game.Press(Keys.Enter);
            // Enter on the congratulations starts a new maze, which begins again with the
            // countdown in state 1.
            Assert.True(InState(Maze, 1, 2), "no new maze");
        }

        [Fact]
        public void C5_AClickOnTheCongratulationsKeepsTheMazeScreenOn()
        {
            // What a click on the congratulations does.
            game.Run(() =>
            {
                // The test makes the same two calls a click makes, on the game thread, without
                // going through mouse input.
                Maze.IsActive = false;
                Maze.Randomize();
            });
            // If fTimer increases over the next ten frames, the maze screen is being updated
            // again.
            float before = game.Run(() => GameFixture.Field<float>(Maze, "fTimer"));
            game.Frames(10);
            Assert.True(Maze.IsActive);
            Assert.True(game.Run(() => GameFixture.Field<float>(Maze, "fTimer")) > before, "the maze screen is not updated");
            // Had the screens below run meanwhile, the copyright screen would have started the intro again.
            Assert.False(Screen(2).IsActive);
        }

        [Fact]
        public void C6_TwoStartsAToughMaze()
        {
            // This waits for the countdown of the maze that Randomize started in C5 to end.
            Assert.True(InState(Maze, 2, 20), "the countdown did not end");
            // Key 2 picks the tough set, which the new map's path then shows.
            game.Press(Keys.D2);
            Assert.True(InState(Maze, 1, 2));
            Assert.StartsWith("levels\\maze\\tough\\", game.Run(() => Level.txMap.Name));
        }

        [Fact]
        public void C7_APlaylistEmptiedAndRefilledPlaysItsFirstTrack()
        {
            bxSoundManager sound = bxGame.soundManager;
            game.Run(() =>
            {
                // If any of these calls throws on the empty list, game.Run rethrows it and the
                // test fails.
                sound.Clear();
                // What the sound manager's updates do while nothing plays and the list is empty.
                for (int i = 0; i < 3; i++)
                {
                    sound.Advance();
                    sound.PlaySong();
                }
                // The track that is added is the first entry, so playback has to begin at index 0.
                sound.Add("1");
                sound.Advance();
                sound.PlaySong();
            });
            Assert.Equal(0, game.Run(() => sound.index));
            Assert.True(game.Run(() => sound.songPlaying));
        }

        [Fact]
        public void Z1_EscapeQuits()
        {
            Assert.True(InState(Maze, 2, 20), "the countdown did not end");
            game.Press(Keys.Escape);
            // Frames stops early once the game has exited, so waiting up to 30 frames never queues
            // work on a game that has stopped.
            game.Frames(30);
            Assert.True(game.Exited, "the game did not quit");
        }
    }
}
