/*
 * Plays levels through the example host's text commands and checks lines of its "show" dump. Game
 * clears the static engine scene and the saved settings, stores the starting level and only then
 * builds a Host. Start opens the game view and starts the level, and Line takes one line from a
 * fresh dump. Engine and PlayerPrefs are static, so the assembly attribute runs tests one at a
 * time to keep scenes and saves from mixing. InCommaCulture runs a step under a comma-decimal
 * culture to test number parsing.
 */
using System.Globalization;
using System.Linq;
using Example;
using meldario;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A fresh scene and saved state, started by the example's host as a player would.</summary>
    public class Game
    {
        public readonly Host host;
        public Scene Scene => host.scene;

        /// <summary>
        /// Wiping comes first and the level is stored before the Host exists, so nothing an earlier
        /// test saved or built is seen. DeleteAll also removes the settings file. NetworkTests pass
        /// the address of a server they start.
        /// </summary>
        public Game(int level = 0, string serverUrl = "http://127.0.0.1:9/casualgame")
        {
            Engine.Clear();
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetInt("levelIndex", level);
            host = new Host(serverUrl);
        }

        /// <summary>
        /// Sends each line to the host in order and joins what each returns with no separator.
        /// </summary>
        public string Run(params string[] lines) => string.Concat(lines.Select(host.Run));

        public Game Start()
        {
            Run("click GameManager MoveToGame", "click GameController StartGame", "wait 2");
            return this;
        }

        public string Show() => host.Run("show");

        /// <summary>
        /// First throws when no line starts with the prefix, so a line missing from the dump fails
        /// the test.
        /// </summary>
        public string Line(string start) => Show().Split('\n').First(l => l.StartsWith(start));

        /// <summary>Runs a step as on a device whose culture writes 1.5 as "1,5".</summary>
        public static void InCommaCulture(System.Action step)
        {
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = ",";
            // The invariant culture is read-only, hence the clone. Its group separator is already
            // a comma, so it becomes a point to keep the two apart. The finally restores the
            // culture even when the step throws.
            culture.NumberFormat.NumberGroupSeparator = ".";
            var before = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = culture;
            try { step(); } finally { CultureInfo.CurrentCulture = before; }
        }
    }

    public class BoardTests
    {
        [Fact]
        public void StartingALevelBuildsBoardBarAndTutorial()
        {
            var game = new Game().Start();
            Assert.StartsWith("point 002 type 0 at (540, 960): [-,-]", game.Line("point 002"));
            Assert.EndsWith("[001]", game.Line("point 001"));
            Assert.Equal("link 001,002: 001 to -, dark", game.Line("link 001,002"));
            Assert.Equal("bar: 0:[002,001] 1:[003]", game.Line("bar"));
            Assert.StartsWith("finger shows", game.Line("finger"));
            Assert.Same(game.Scene.game.nextLevelAudio, game.Scene.audio.audioSource.lastPlayed);
            // The level's scale "1.5" reads the same on a device that writes decimals with a comma.
            Game.InCommaCulture(() => game = new Game().Start());
            // With "," as decimal and "." as group separator, a culture-sensitive float.Parse
            // reads "1.5" as 15, so a scale of exactly 1.5 shows the level was not parsed with the
            // current culture.
            Assert.All(game.Scene.game.GetComponentsInChildren<PointController>(), p => Assert.Equal(Vector3.one * 1.5f, p.transform.localScale));
        }

        [Fact]
        public void PlacedRingGivesItsColorsToTheLinkEnds()
        {
            var game = new Game(2).Start();
            // Level 2's bar starts as 0:[003,004] 1:[999,004]. Dragging slot 1 onto 001 places
            // [999,004] there and leaves only slot 0.
            game.Run("drag 1 001", "wait 1.1");
            Assert.StartsWith("point 001 type 0", game.Line("point 001"));
            Assert.EndsWith("[999,004]", game.Line("point 001"));
            Assert.Equal("link 001,002,003: 004 to -, dark", game.Line("link 001,002,003"));
            Assert.Equal("link 001,004: 999 to 002, lit", game.Line("link 001,004"));
            Assert.Equal("bar: 0:[003,004]", game.Line("bar"));
        }

        [Fact]
        public void RingThatDoesNotFitStaysInTheBar()
        {
            var game = new Game().Start();
            var board = game.Show();
            // Level 0's bar is 0:[002,001] 1:[003]. None of these drags is accepted, so the dump
            // is unchanged and no light circle turns on.
            game.Run("drag 1 002", "drag 0 001", "drag 0 -");
            Assert.Equal(board, game.Show());
            Assert.All(game.Scene.game.GetComponentsInChildren<PointController>(), p => Assert.False(p.lightCircule.gameObject.activeSelf));
        }

        [Fact]
        public void ClickOnAPointTurnsItsRing()
        {
            var game = new Game(1).Start();
            game.Run("drag 0 005");
            Assert.EndsWith("[001,002,003]", game.Line("point 005"));
            Assert.Contains("click marker shows", game.Line("finger"));
            // A tap moves the ring's first color to the end: [001,002,003] becomes [002,003,001].
            game.Run("tap 005");
            Assert.EndsWith("[002,003,001]", game.Line("point 005"));
        }

        [Fact]
        public void PlacedRingsMoveSwapAndGoBack()
        {
            var game = new Game(2).Start();
            // Slot 0 [003,004] goes to 001, then the bar's remaining [999,004] goes to 003, and
            // dragging 001 onto 003 swaps them. Dragging 003 to "-" then empties it and returns
            // [003,004] to the bar.
            game.Run("drag 0 001", "drag 0 003", "drag 001 003");
            Assert.EndsWith("[999,004]", game.Line("point 001"));
            Assert.EndsWith("[003,004]", game.Line("point 003"));
            game.Run("drag 003 -");
            Assert.EndsWith("[-,-]", game.Line("point 003"));
            Assert.Equal("link 003,004: - to 003, dark", game.Line("link 003,004"));
            Assert.Equal("bar: 0:[003,004]", game.Line("bar"));
        }

        [Fact]
        public void WinningCountsGoldMovesOnAndNextLoadsTheNextBoard()
        {
            var game = new Game().Start();
            // Half a second after the win, the stored level is already 1 and the gold text is
            // still counting between 1 and 99. A second later it reads 100.
            game.Run("drag 0 002", "wait 0.5");
            Assert.Equal(1, PlayerPrefs.GetInt("levelIndex"));
            Assert.StartsWith("complete panel shows", game.Line("complete"));
            Assert.StartsWith("finger hidden", game.Line("finger"));
            Assert.InRange(int.Parse(game.Scene.goldText.text), 1, 99);
            game.Run("wait 1");
            Assert.Equal("100", game.Scene.goldText.text);
            game.Run("click CompleteController Next", "wait 2");
            Assert.StartsWith("complete panel hidden", game.Line("complete"));
            Assert.DoesNotContain("point 001", game.Show());
            Assert.Contains("point 005", game.Show());
            Assert.Single(game.Scene.game.transform.children());
        }

        [Fact]
        public void OnePlacementWinsOnceAndTheLastLevelWraps()
        {
            var game = new Game(1).Start();
            game.Run("drag 0 005", "tap 005", "wait 1.1");
            // One placement and a tap win level 1 once: the level becomes 2 and the gold reads
            // 100, not 200. Winning level 2 stores 0, so play wraps.
            Assert.Equal(2, PlayerPrefs.GetInt("levelIndex"));
            Assert.Equal("100", game.Scene.goldText.text);

            game = new Game(2).Start();
            game.Run("drag 1 001", "drag 0 003", "tap 003");
            Assert.Equal(0, PlayerPrefs.GetInt("levelIndex"));
        }

        [Fact]
        public void HintShowsThePointThatNeedsMostWorkAndClosesOnceSolved()
        {
            var game = new Game(2).Start();
            game.Run("click GameController GetTip");
            Assert.StartsWith("tip shows point 001: [999,004] (Open)", game.Line("tip"));
            game.Run("drag 0 001");
            Assert.EndsWith("(baidong)", game.Line("tip"));
            // 001 holds the wrong ring (score 2), 003 is empty (score 3).
            game.Run("click GameController GetTip");
            Assert.StartsWith("tip shows point 003: [004,003]", game.Line("tip"));
            // The swap gives 001 [999,004] and 003 [003,004], and the tap turns 003 to [004,003],
            // solving both. After 3.4 seconds the tip has closed.
            game.Run("drag 001 003", "tap 003", "wait 3.4");
            Assert.DoesNotContain("tip shows", game.Show());
        }

        [Fact]
        public void LitLinksSparkAndFade()
        {
            var game = new Game().Start();
            game.Run("drag 0 002", "wait 1.1");
            bool sparked = false;
            // Steps one frame at a time until a sprite appears under a "spark(Clone)" parent. The
            // 3000-step bound ends the loop if none does.
            for (int i = 0; i < 3000 && !sparked; i++)
            {
                Engine.Step();
                sparked = Object.FindObjectsOfType(typeof(SpriteRenderer)).Any(r => r.transform.parent?.name == "spark(Clone)");
            }
            Assert.True(sparked);
            var line = game.Scene.game.GetComponentsInChildren<LineController>().First(l => l.lineId == "001,002");
            // The lit link is fully opaque to two decimals. Once its ring is removed and 1.1
            // seconds pass, alpha falls below 0.05.
            Assert.Equal(1, line.lightImage.color.a, 2);
            game.Run("drag 002 -", "wait 1.1");
            Assert.True(line.lightImage.color.a < 0.05f);
            Assert.Equal("link 001,002: 001 to -, dark", game.Line("link 001,002"));
        }

        [Fact]
        public void BarIsRebuiltAndTheLevelRestarted()
        {
            var game = new Game(2).Start();
            // ResetUIButtons refills the bar with both rings though one sits on 001. ResetData
            // then empties the board and leaves a single board object.
            game.Run("drag 0 001", "click GameController ResetUIButtons");
            Assert.Equal("bar: 0:[003,004] 1:[999,004]", game.Line("bar"));
            game.Run("click GameController ResetData", "wait 2");
            Assert.EndsWith("[-,-]", game.Line("point 001"));
            Assert.Equal("bar: 0:[003,004] 1:[999,004]", game.Line("bar"));
            Assert.Single(game.Scene.game.transform.children());
        }
    }

    static class TransformExtensions
    {
        public static Transform[] children(this Transform t) => Enumerable.Range(0, t.childCount).Select(t.GetChild).ToArray();
    }
}
