using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using Play;

namespace DragonPop.Tests
{
    /// <summary>
    /// One test a job, driving the game as the start program does.
    /// </summary>
    public class JobsTests : GameTest
    {
        class Target
        {
            public string color;
            public float x;
            public float y;
        }

        static List<Target> Bubbles(List<string> lines)
        {
            // A line such as "bubble Red at 120,340" gives colour "Red", x 120, y 340. Only whole,
            // unsigned coordinates match, so any other bubble line is skipped.
            return lines.Select(line => Regex.Match(line, @"^bubble (\w+) at (\d+),(\d+)$")).Where(match => match.Success)
                .Select(match => new Target { color = match.Groups[1].Value, x = float.Parse(match.Groups[2].Value), y = float.Parse(match.Groups[3].Value) }).ToList();
        }

        static string[] Previews(List<string> lines)
        {
            // Single fails unless exactly one preview line is shown. Skip(1) drops the word
            // itself, so "preview a b" gives { "a", "b" }.
            return lines.Single(line => line.StartsWith("preview")).Split(' ').Skip(1).ToArray();
        }

        static Game StartLevel(Game game)
        {
            // Each click is asserted, so a missing button fails here rather than in a later step.
            Assert.True(game.Click("playButton"));
            Assert.True(game.Click("level1"));
            Assert.True(game.Click("okButton"));
            return game;
        }

        /// <summary>
        /// Shoots the first preview at a bubble of its colour, or at the left wall when there is none.
        /// </summary>
        static void Shoot(Game game)
        {
            var lines = game.Show();
            // Colours are compared as shown text, against the preview that will be fired next.
            var target = Bubbles(lines).FirstOrDefault(bubble => bubble.color == Previews(lines)[0]);
            if (target == null)
            {
                // No bubble matches the colour: the shot goes to the left wall and pops nothing.
                game.Touch(0f, 300f);
            }
            else
            {
                game.Touch(target.x, target.y);
            }
        }

        static void ShootAtWall(Game game, int shots)
        {
            for (int i = 0; i < shots; i++)
            {
                game.Touch(0f, 300f);
            }
        }

        [Fact]
        public void StartSetsUpTheServicesAndShowsTheMainMenu()
        {
            var game = Start();

            Assert.Contains("[store] setup", Output);
            Assert.Contains("[localytics] event app_started {version=0.0.1}", Output);
            Assert.Contains("[flurry] event app_started {version=0.0.1}", Output);
            Assert.True(File.Exists(Path.Combine(DataPath, "userdata")));
            Assert.Equal(new[] { "button playButton", "button privacyPolicyButton", "button optionsButton" }, game.Show());
        }

        [Fact]
        public void MainMenuOpensTheMapOptionsAboutAndPrivacyPolicy()
        {
            var game = Start();
            Assert.True(game.Click("privacyPolicyButton"));
            Assert.Contains("[url] http://www.gamestudio.example/help/privacy-policy-3/", Output);

            Assert.True(game.Click("optionsButton"));
            Assert.Contains("label titleLabel: OPTIONS", game.Show());
            Assert.True(game.Slide("musicSlider", 0.25f));
            Assert.True(game.Slide("soundSlider", 0.5f));
            Assert.Equal(0.5f, MasterAudio.MasterVolumeLevel);
            Assert.True(game.Click("aboutButton"));
            Assert.Contains(game.Show(), line => line.StartsWith("label versionLabel: ") && line.EndsWith(" v. 0.0.1"));
            Assert.True(game.Click("okButton"));
            Assert.True(game.Click("closeButton"));

            // The volumes were saved and are applied at the next start.
            game = Start();
            Assert.Equal(0.25f, MasterAudio.PlaylistMasterVolume);
            Assert.True(game.Click("playButton"));
            Assert.Contains("label titleLabel: FOREST HABITAT", game.Show());
        }

        [Fact]
        public void MapShowsTheHabitatLivesGemsAndLevels()
        {
            var game = Start();
            Assert.True(game.Click("playButton"));
            var lines = game.Show();

            Assert.Contains("label titleLabel: FOREST HABITAT", lines);
            Assert.Equal(5, lines.Count(line => line.StartsWith("sprite livesButton/heart")));
            Assert.Contains("label gemsButton/gems: 50", lines);
            Assert.Contains("label level1/levelLabel: 01", lines);
            Assert.Contains("sprite level2/lockedSprite", lines);
            Assert.DoesNotContain("label level2/levelLabel: 02", lines);

            Assert.True(game.Click("backButton"));
            Assert.Contains("button playButton", game.Show());
        }

        [Fact]
        public void UnlockedLevelOpensTheEntryModalAndOkLoadsIt()
        {
            var game = Start();
            Assert.True(game.Click("playButton"));
            Assert.True(game.Click("level2"));
            Assert.DoesNotContain("button okButton", game.Show());

            Assert.True(game.Click("level1"));
            var lines = game.Show();
            Assert.Contains("label levelLabel: LEVEL: 1", lines);
            Assert.Contains("label highScoreLabel: HIGH SCORE: 0", lines);
            Assert.True(game.Click("okButton"));
            lines = game.Show();
            Assert.Equal(9, Bubbles(lines).Count);
            Assert.Contains("label shotsRemainingLabel: 6", lines);

            // With no lives left, a level offers the refill instead.
            for (int i = 0; i < 5; i++)
            {
                Find<LivesController>().ConsumeLife();
            }
            game = Start();
            Assert.True(game.Click("playButton"));
            Assert.True(game.Click("level1"));
            lines = game.Show();
            Assert.Contains("label livesLabel: 5", lines);
            Assert.Contains("label costLabel: 10", lines);
        }

        [Fact]
        public void ShotsPopGroupsOfThreeAndMoveThePreviewsOn()
        {
            var game = StartLevel(Start());
            var lines = game.Show();
            var previews = Previews(lines);
            Assert.Equal(2, previews.Length);

            // A touch on the next preview swaps the two.
            game.Touch(230f, 90f);
            // Reverse comes from LINQ and returns a new sequence; previews keeps the order from
            // before the swap.
            Assert.Equal(previews.Reverse(), Previews(game.Show()));

            Shoot(game);
            lines = game.Show();
            // One group of three popped: 9 − 3 = 6 left on the board.
            Assert.Equal(6, Bubbles(lines).Count);
            Assert.Contains("label shotsRemainingLabel: 5", lines);
            // The swap put previews[1] in front and that one was fired, so the original first is
            // in front again.
            Assert.Equal(previews[0], Previews(lines)[0]);
            // Four pops, the three on the board and the shot bubble, at 10 each: 40.
            Assert.Equal(40, Find<ScoreController>().Score);
            Assert.Contains("[sound] shoot", Output);
            Assert.Equal(4, Regex.Matches(Output, @"\[sound\] pop at").Count);
        }

        [Fact]
        public void WinningSavesTheBestAndUnlocksTheNextLevel()
        {
            // With this seed the three groups come up first: three shots clear the board, and the
            // three left are fired as bonus shots, 100 points each.
            var game = StartLevel(Start(null, 2));
            for (int i = 0; i < 3; i++)
            {
                Shoot(game);
            }
            // The rate button only shows on the win screen, which appears after the bonus shots
            // have run.
            RunUntil(game, () => game.Show().Contains("button rateButton"));

            var lines = game.Show();
            // 3 groups × 4 pops × 10 = 120, plus 3 bonus shots × 100 = 420.
            Assert.Contains("label scoreLabel: SCORE: 420", lines);
            Assert.Contains("sprite starsWidget/star2", lines);
            Assert.Equal(3, Regex.Matches(Output, @"\[sound\] bonus_pop").Count);
            Assert.Contains("[sound] kill_walls", Output);
            Assert.Contains("[sound] egg_hatch", Output);
            Assert.Contains("[sound] happy_dragons", Output);
            Assert.Contains("[sound] win", Output);

            Assert.True(game.Click("okButton"));
            lines = game.Show();
            Assert.Contains("sprite level1/star2", lines);
            Assert.Contains("label level2/levelLabel: 02", lines);

            // A new Game reads back what was saved, so these values come from the file.
            Start();
            var level = Find<LevelController>().GetHabitat("FOREST").levels[0];
            Assert.Equal(2, level.stars);
            Assert.Equal(420, level.score);
        }

        [Fact]
        public void OutOfShotsOffersBubblesThenALossCostsALife()
        {
            var game = StartLevel(Start());
            ShootAtWall(game, 6);
            // The out-of-shots offer only appears once the last shot has settled.
            game.Run(3f);
            var lines = game.Show();
            Assert.Contains("label bubblesLabel: 5", lines);
            Assert.Contains("label costLabel: 12", lines);
            Assert.Equal(9, Bubbles(lines).Count);

            Assert.True(game.Click("okButton"));
            lines = game.Show();
            Assert.Contains("label shotsRemainingLabel: 5", lines);
            // The five bubbles cost 12 gems: 50 − 12 = 38.
            Assert.Contains("label gemsButton/gems: 38", lines);

            ShootAtWall(game, 5);
            game.Run(3f);
            Assert.True(game.Click("cancelButton"));
            Assert.Contains("label levelLabel: LEVEL: 1", game.Show());
            Assert.Contains("[sound] lose", Output);
            Assert.Equal(4, Find<LivesController>().Lives);
            Assert.True(game.Click("okButton"));
            Assert.Equal(4, game.Show().Count(line => line.StartsWith("sprite livesButton/heart")));
        }

        [Fact]
        public void PausingAndQuittingCostALifeOnceAShotWasFired()
        {
            var game = StartLevel(Start());
            Assert.True(game.Click("pauseButton"));
            Assert.Contains("label titleLabel: PAUSED", game.Show());
            Assert.True(Find<PauseController>().Paused);
            Assert.True(game.Click("quitButton"));
            // Quitting before any shot is fired costs no life.
            Assert.Equal(5, Find<LivesController>().Lives);

            Assert.True(game.Click("level1"));
            Assert.True(game.Click("okButton"));
            game.Touch(0f, 300f);
            // The pause button and Pause both lead to the same PAUSED screen.
            game.Pause();
            Assert.Contains("label titleLabel: PAUSED", game.Show());
            Assert.True(game.Click("quitButton"));
            Assert.Contains("label levelLabel: LEVEL: 1", game.Show());
            Assert.Equal(4, Find<LivesController>().Lives);
            Assert.True(game.Click("okButton"));

            // Quitting the app mid-level after a shot costs a life too, and it is saved.
            Assert.True(game.Click("level1"));
            Assert.True(game.Click("okButton"));
            game.Touch(0f, 300f);
            game.Quit();
            // The new Game reads the file, so 3 lives shows that the quit was saved.
            Start();
            Assert.Equal(3, Find<LivesController>().Lives);

            // A group that starts popping as the game pauses waits for the close.
            game = StartLevel(Start());
            var lines = game.Show();
            var target = Bubbles(lines).First(bubble => bubble.color == Previews(lines)[0]);
            // Pressed and released by hand over one frame, so that the frames after the shot are
            // run here.
            UnityEngine.Host.SetMouse(new UnityEngine.Vector3(target.x, target.y, 0f), true);
            UnityEngine.Host.Frame(Game.FrameTime);
            UnityEngine.Host.SetMouse(new UnityEngine.Vector3(target.x, target.y, 0f), false);
            // First wait until the shot bubble is flying, then until it has landed and its group
            // has started to pop.
            RunUntil(game, () => UnityEngine.Object.FindObjectsOfType<Bubble>().Any(bubble => bubble.IsShot));
            RunUntil(game, () => !UnityEngine.Object.FindObjectsOfType<Bubble>().Any(bubble => bubble.IsShot));
            Assert.True(game.Click("pauseButton"));
            // 9 on the board plus the shot bubble: nothing is removed while the game is paused.
            Assert.Equal(10, Bubbles(game.Show()).Count);
            Assert.True(game.Click("closeButton"));
            // Closing the pause lets the group finish: 10 − 4 = 6.
            Assert.Equal(6, Bubbles(game.Show()).Count);
        }

        [Fact]
        public void LivesShowTheirCooldownAndRefillForTenGems()
        {
            var game = Start();
            Find<LivesController>().ConsumeLife();
            Assert.True(game.Click("playButton"));
            var lines = game.Show();
            Assert.Equal(4, lines.Count(line => line.StartsWith("sprite livesButton/heart")));
            // The half-hour cooldown may already have ticked a few seconds, so 29:5x is accepted
            // as well as 30:00.
            Assert.Contains(lines, line => Regex.IsMatch(line, @"^label livesButton/cooldownLabel: (29:5\d|30:00)$"));

            Assert.True(game.Click("livesButton"));
            Assert.True(game.Click("okButton"));
            lines = game.Show();
            Assert.Equal(5, lines.Count(line => line.StartsWith("sprite livesButton/heart")));
            // The refill costs 10 gems: 50 − 10 = 40.
            Assert.Contains("label gemsButton/gems: 40", lines);
            Assert.Contains("[localytics] event lives_refilled {version=0.0.1, refilled=1}", Output);
        }

        [Fact]
        public void GemsShopSellsSixPacksAndOnlyAPaidPurchaseAddsGems()
        {
            var game = Start();
            Assert.True(game.Click("playButton"));
            Assert.True(game.Click("gemsButton"));
            var lines = game.Show();
            // The pattern takes one digit only, so only pack0 to pack9 are counted.
            Assert.Equal(6, lines.Count(line => Regex.IsMatch(line, @"^button pack\d$")));
            Assert.Contains("label pack4/gems: 120", lines);
            Assert.Contains("label pack4/price: $9.99", lines);
            Assert.Equal(new[] { "sprite pack4/popular" }, lines.Where(line => line.EndsWith("/popular")));

            Assert.True(game.Click("pack4"));
            Assert.Contains("gems_t4: unpaid", Output);
            Assert.Contains("label gemsLabel: 50", game.Show());

            StoreBilling.PayNextPurchase();
            Assert.True(game.Click("pack4"));
            // 50 + 120 from pack4 = 170.
            Assert.Contains("label gemsLabel: 170", game.Show());
            Assert.Contains("[sound] buy_gems_tier4", Output);

            Start();
            Assert.Equal(170, Find<Purchases.PurchasesController>().Gems);
        }

        [Fact]
        public void SavedDataIsEncryptedAndUnreadableDataFallsBackToDefaults()
        {
            Start();
            Find<Purchases.PurchasesController>().BuyBubbles();
            var path = Path.Combine(DataPath, "userdata");
            var saved = File.ReadAllBytes(path);
            // The encrypted file must not hold the field name as plain text.
            Assert.DoesNotContain("gems", System.Text.Encoding.UTF8.GetString(saved));

            Start();
            // BuyBubbles costs 12: 50 − 12 = 38.
            Assert.Equal(38, Find<Purchases.PurchasesController>().Gems);

            // Flipping a single bit of the last byte is enough to make the file unreadable.
            saved[saved.Length - 1] ^= 1;
            File.WriteAllBytes(path, saved);
            Start();
            Assert.Contains("[log] Unable to decrypt userdata!", Output);
            Assert.Equal(50, Find<Purchases.PurchasesController>().Gems);
            // The unreadable bytes are kept unchanged beside the save, under ".unreadable".
            Assert.Equal(saved, File.ReadAllBytes(path + ".unreadable"));
        }

        [Fact]
        public void LevelPlayedIsSentWithItsAttributesAtGameOver()
        {
            var game = StartLevel(Start());
            game.Touch(0f, 300f);
            Assert.True(game.Click("pauseButton"));
            Assert.True(game.Click("quitButton"));

            // With no match Groups[1] is empty, and the comparison below fails.
            var line = Regex.Match(Output, @"\[flurry\] event level_played \{(.*)\}").Groups[1].Value;
            var guid = Find<LevelController>().GetHabitat("FOREST").levels[0].metascene.Guid;
            // One shot went to the wall: 6 in total, 5 remaining.
            Assert.Equal("version=0.0.1, total_shots=6, shots_remaining=5, bubble_purchases=0, level_guid=" + guid +
                         ", level_name=level1, level_index=1, best_score=0, best_stars=0, score=0, stars=0, level_status=quit", line);
            // Both analytics services get the same attributes in the same order.
            Assert.Contains("[localytics] event level_played {" + line + "}", Output);
        }

        [Fact]
        public void LevelSceneRunsAloneWithoutTheRootContext()
        {
            var game = Start("level1");
            // A level scene started on its own has no RootContext.
            Assert.Null(Find<RootContext>());

            var lines = game.Show();
            Assert.Equal(9, Bubbles(lines).Count);
            Shoot(game);
            Assert.Equal(6, Bubbles(game.Show()).Count);
            // Exactly one shot has been used.
            Assert.Equal(1, Find<GameController>().TotalShots - Find<GameController>().ShotsRemaining);
        }
    }
}
