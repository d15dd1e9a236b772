/*
 * Checks the shop and views through the Game helper: the lottery's charge and rising price,
 * choosing packs and skins, the camera in watch and game views, analytics lines sent to the log,
 * and illustrations drawn in the watch view and saved to StreamingAssets. Settings such as gold or
 * owned packs are written between building a Game and calling Start.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using meldario;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ShopViewTests
    {
        [Fact]
        public void LotteryChargesWinsAnUnownedPackAndSelectsIt()
        {
            var game = new Game(2);
            // A draw with 1000 gold costs 100, leaving 900. The shown price rises to 200 at once,
            // and the mask stays up until the draw ends.
            PlayerPrefs.SetInt("gold", 1000);
            game.Start().Run("click GameManager ChoujiangGuanzi");
            Assert.Equal(900, PlayerPrefs.GetInt("gold"));
            Assert.Equal("200", game.Scene.priceText.text);
            Assert.True(game.Scene.mask.activeSelf);
            game.Run("wait 10");
            // Range(1, 11) covers keys guanzi1 to guanzi11. Exactly one is owned after the draw,
            // and the guanzi key holds its number.
            var won = Enumerable.Range(1, 11).Where(i => PlayerPrefs.GetInt("guanzi" + i) == 1).ToList();
            Assert.Single(won);
            Assert.Equal(won[0], PlayerPrefs.GetInt("guanzi"));
            Assert.Contains($" {won[0]}:current", game.Line("packs"));
            Assert.False(game.Scene.mask.activeSelf);
            Assert.Equal("200", game.Scene.priceText.text);
        }

        [Fact]
        public void LotteryIsRefusedUnlessTheBalanceIsAboveThePriceAndAPackIsLeft()
        {
            var game = new Game(2);
            PlayerPrefs.SetInt("gold", 100);
            // Gold equal to the price (100 and 100) is refused: nothing is charged, the price
            // stays 100 and no pack is chosen.
            game.Start().Run("click GameManager ChoujiangGuanzi", "wait 10");
            Assert.Equal(100, PlayerPrefs.GetInt("gold"));
            Assert.Equal("100", game.Scene.priceText.text);
            Assert.Equal(0, PlayerPrefs.GetInt("guanzi"));
            game = new Game(2);
            PlayerPrefs.SetInt("gold", 5000);
            // With all eleven packs owned nothing is left to win, so even 5000 gold is not
            // charged.
            for (int i = 1; i < 12; i++) PlayerPrefs.SetInt("guanzi" + i, 1);
            game.Start().Run("click GameManager ChoujiangGuanzi", "wait 10");
            Assert.Equal(5000, PlayerPrefs.GetInt("gold"));
        }

        [Fact]
        public void ChosenPackAndSkinBecomeCurrentAndTheBoardReloads()
        {
            var game = new Game(2);
            PlayerPrefs.SetInt("guanzi7", 1);
            PlayerPrefs.SetInt("huan1", 1);
            // Owning pack 7 and skin 1 lets both be chosen. The two bar rings then use skin 1's
            // sprite, while choosing locked skin 2 gives an error line.
            game.Start().Run("click RodeButtonController#7 SelectGuanZi", "click HuanButtonController#1 SelectGuanZi", "wait 2");
            Assert.True(game.Scene.game.backGroundMask[2].activeSelf);
            Assert.Contains("7:current", game.Line("packs"));
            Assert.Equal("skins: 0:owned 1:current 2:locked", game.Line("skins"));
            var rings = game.Scene.bar.GetComponentsInChildren<UiDragController>();
            Assert.Equal(2, rings.Length);
            Assert.All(rings, r => Assert.Same(game.Scene.game.touRenders[1], r.dian.sprite));
            Assert.StartsWith("error:", game.Run("click HuanButtonController#2 SelectGuanZi"));
        }

        [Fact]
        public void WatchViewTurnsTheCameraAndTheGameViewLooksDownOnTheBoard()
        {
            var game = new Game();
            var before = game.Scene.camera.transform.rotation * Vector3.forward;
            var gamePanel = game.Scene.gameManager.GameUi.localPosition;
            var illustrationsPanel = game.Scene.gameManager.tujianUI.localPosition;
            // In the watch view "look" turns the camera. The game view points it straight down,
            // sets the board's scale to one and swaps the two panels' positions, after which
            // "look" is refused.
            game.Run("look 50 0");
            Assert.NotEqual(before, game.Scene.camera.transform.rotation * Vector3.forward);
            game.Run("click GameManager MoveToGame", "wait 1.1");
            Assert.StartsWith("view: game, camera looking (0, -1, 0)", game.Line("view"));
            Assert.Equal(Vector3.one, game.Scene.game.transform.localScale);
            Assert.Equal(illustrationsPanel, game.Scene.gameManager.GameUi.localPosition);
            Assert.Equal(gamePanel, game.Scene.gameManager.tujianUI.localPosition);
            Assert.StartsWith("the watch view is not showing", game.Run("look 50 0"));
            game.Run("click GameManager MoveToWatch", "wait 1.1");
            Assert.StartsWith("view: watch", game.Line("view"));
            Assert.True(game.Scene.shop.activeSelf);
        }

        [Fact]
        public void AnalyticsLogLevelsAndCoins()
        {
            var log = new List<string>();
            Application.LogCallback record = (message, stack, type) => log.Add(message);
            // Removed in finally because logMessageReceived is static and would keep filling this
            // list in later tests.
            Application.logMessageReceived += record;
            try
            {
                var game = new Game(2);
                PlayerPrefs.SetInt("gold", 1000);
                game.Start().Run("drag 1 001", "drag 0 003", "tap 003", "click GameManager ChoujiangGuanzi");
            }
            finally
            {
                Application.logMessageReceived -= record;
            }
            Assert.Contains("analytics: level 2 start", log);
            Assert.Contains("analytics: level 2 end", log);
            Assert.Contains("analytics: complete, next level 0", log);
            Assert.Contains("analytics: coins -100 type 0", log);
        }

        [Fact]
        public void WatchViewShowsEachIllustrationFacingTheCamera()
        {
            var game = new Game();
            // After looking around, two illustration parents exist and each faces the way the
            // camera does.
            game.Run("look 50 20", "wait 0.1");
            var parents = game.Scene.illustrate.transform.children();
            Assert.Equal(2, parents.Length);
            Assert.All(parents, p => Assert.Equal((game.Scene.camera.transform.rotation * Vector3.forward).ToString(), (p.rotation * Vector3.forward).ToString()));
            var triangle = parents[0].children();
            Assert.Equal(new[] { "lightPoint(Clone)", "lightPoint(Clone)", "lightPoint(Clone)", "IllustratedLine(Clone)", "IllustratedLine(Clone)", "IllustratedLine(Clone)" }, triangle.Select(t => t.name));
            // The line from (0,4) to (-3,-2): at the midpoint, as long as the segment, turned -(180-63.4) degrees.
            Assert.Equal(new Vector3(-1.5f, 1, 0), triangle[3].localPosition);
            // The segment (-3,-6,0) has length √45 ≈ 6.71, which becomes the x scale, and the
            // line's x axis points along (-0.447,-0.894).
            Assert.Equal(new Vector3(new Vector3(-3, -6, 0).magnitude, 1, 1), triangle[3].localScale);
            Assert.Equal(new Vector3(-3, -6, 0).normalized.ToString(), (triangle[3].localRotation * Vector3.right).ToString());
        }

        [Fact]
        public void SavedIllustrationIsShownOnTheNextLoad()
        {
            // saveData rewrites this file, so its text is kept and written back in finally.
            var file = Path.Combine(Application.streamingAssetsPath, "IllustratedData.json");
            var original = File.ReadAllText(file);
            try
            {
                // Saved and read on a device that writes decimals with a comma.
                var game = new Game();
                Game.InCommaCulture(game.Scene.illustrate.saveData);
                var saved = new IllustratedData().ReadJson();
                // Reading back gives three illustrations, the third with six points, though saved
                // under a comma culture.
                Assert.Equal(3, saved.Count);
                Assert.Equal(6, saved[2].pointDatas.Count);
                // The children past the first two give the positions to compare, with z flattened
                // to 0.
                var made = game.Scene.illustrate.transform.children().Skip(2).Select(t => new Vector3(t.localPosition.x, t.localPosition.y, 0)).ToList();
                // Reloading under the comma culture gives three parents with LookAtCamera. The
                // second has scale 1.5, and the third's children sit at the compared positions.
                Game.InCommaCulture(() => game = new Game());
                var parents = game.Scene.illustrate.transform.children().Where(t => t.GetComponent<LookAtCamera>() != null).ToArray();
                Assert.Equal(3, parents.Length);
                Assert.Equal(new Vector3(1.5f, 1.5f, 1), parents[1].localScale);
                Assert.Equal(made, parents[2].children().Select(t => t.localPosition));
            }
            finally
            {
                File.WriteAllText(file, original);
            }
        }
    }
}
