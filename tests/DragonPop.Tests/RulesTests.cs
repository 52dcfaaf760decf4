/*
 * Checks the game's rules either on a full game started by the base class or on a hand-built root
 * from Services, which binds a message bus, settings and chosen components into a context and
 * starts them. Save and ReadSave write and read the encrypted save file in the test's own data
 * folder, so loading, migration and fallback can be checked by writing a file before Start. Bubble
 * tests pin bubbles with Place, advance time with Frames or RunUntil, and watch the level's bus
 * through Receivers added before the actions they observe. Assertions on console output check what
 * the analytics services were sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Larva;
using Messages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DragonPop.Purchases;
using Play;
using Xunit;

namespace DragonPop.Tests
{
    /// <summary>
    /// The rules the jobs rest on: levels, lives, saved data, bubbles, previews, purchases, score
    /// and analytics.
    /// </summary>
    public class RulesTests : GameTest
    {
        /// <summary>
        /// RootContext's encryptor.
        /// </summary>
        static readonly HashedXorEncryptor encryptor = new HashedXorEncryptor(Encoding.UTF8.GetBytes("YOUR_USERDATA_SALT"), Encoding.UTF8.GetBytes("YOUR_USERDATA_KEY"));

        /// <summary>
        /// The save file in this test's fresh data folder, so every test starts with no saved data
        /// unless it writes one first.
        /// </summary>
        string SavePath
        {
            get { return Path.Combine(DataPath, "userdata"); }
        }

        /// <summary>
        /// Returns UTC ticks, the form lastTimestamp is compared in; MinutesAgo(70) is a timestamp
        /// seventy minutes before now.
        /// </summary>
        static long MinutesAgo(double minutes)
        {
            return DateTime.UtcNow.AddMinutes(-minutes).Ticks;
        }

        /// <summary>
        /// Advances the host by fixed frames without a Game, so it also drives roots built by
        /// Services.
        /// </summary>
        static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Host.Frame(Game.FrameTime);
            }
        }

        /// <summary>
        /// A root object wired as RootContext wires its services: a context holding a message bus,
        /// the settings and the components, each bound under its own type; then started.
        /// </summary>
        static GameObject Services(object[] settings, params Type[] components)
        {
            var go = new GameObject("root");
            var context = go.AddComponent<Context>();
            // The bus, the settings and every component are bound before StartPrefab, so all
            // bindings exist when the components start.
            context.Bind(new MessageBus());
            foreach (var value in settings)
            {
                context.Bind(value);
            }
            foreach (var type in components)
            {
                // Each component is bound under the type passed in, the same one it was added as.
                context.Bind(type, go.AddComponent(type));
            }
            // Started only once all bindings are in place.
            Loader.StartPrefab(go);
            return go;
        }

        /// <summary>
        /// Writes the saved file as UserdataController.Save does, under the given client version.
        /// </summary>
        void Save(Version version, Userdata userdata, HashedXorEncryptor with = null)
        {
            // The userdata goes in as raw JSON, so it nests as an object rather than a quoted
            // string, and the version beside it is what the loader migrates from.
            var stored = new StoredUserdata { ClientVersion = version, Userdata = new JRaw(JsonConvert.SerializeObject(userdata)) };
            // The whole envelope is encrypted; passing another encryptor produces a file the game
            // cannot decrypt.
            File.WriteAllBytes(SavePath, (with ?? encryptor).Encrypt(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(stored))));
        }

        StoredUserdata ReadSave()
        {
            byte[] json;
            // Decrypt reports failure rather than throwing, so this assert is where a bad save
            // fails the test.
            Assert.True(encryptor.Decrypt(File.ReadAllBytes(SavePath), out json));
            return JsonConvert.DeserializeObject<StoredUserdata>(Encoding.UTF8.GetString(json));
        }

        /// <summary>
        /// Everything except the gem count keeps its default value.
        /// </summary>
        static Userdata WithGems(int gems)
        {
            var userdata = new Userdata();
            userdata.purchases.gems = gems;
            return userdata;
        }

        /// <summary>
        /// Builds the habitat in memory; order decides where its levels are numbered, not its place
        /// in the data set.
        /// </summary>
        static HabitatData Habitat(string name, int order, params string[] levels)
        {
            var habitat = ScriptableObject.CreateInstance<HabitatData>();
            habitat.name = name;
            habitat.habitatName = name;
            habitat.order = order;
            foreach (var level in levels)
            {
                var metaScene = ScriptableObject.CreateInstance<MetaSceneData>();
                metaScene.name = level;
                // Each level gets a fresh guid, because saved progress is keyed by it.
                metaScene.guid = Guid.NewGuid().ToString();
                habitat.levels.Add(metaScene);
            }
            return habitat;
        }

        static void Complete(LevelController levels, LevelController.LevelState level, int stars, int score)
        {
            // CompleteLevel returns whether it accepted the completion.
            Assert.True(levels.CompleteLevel(new LevelController.CompletionState { metascene = level.metascene, stars = stars, score = score }));
        }

        static List<Bubble> Board(Level level)
        {
            List<Bubble> bubbles;
            level.BubbleSystem.GetBubbles(out bubbles);
            return bubbles;
        }

        /// <summary>
        /// A bubble made by the level's BubbleController, pinned at (x, y).
        /// </summary>
        static Bubble Place(Level level, BubbleColor color, float x, float y)
        {
            // The bubble is made kinematic so it stays where it was put; tests clear the flag to
            // let it hang or fall.
            var go = level.BubbleController.InstantiateBubble(level.gameObject, color);
            go.transform.position = new Vector3(x, y, 0f);
            go.GetComponent<Rigidbody2D>().isKinematic = true;
            return go.GetComponent<Bubble>();
        }

        /// <summary>
        /// Tells the level that shots were fired until the previews run out; returns the colours
        /// that were loaded.
        /// </summary>
        static List<BubbleColor> FireAll(Level level)
        {
            // Needs a non-empty board, since the first bubble is sent as the shot each time.
            var fired = new List<BubbleColor>();
            var bubble = Board(level)[0];
            // Ends only because each shot message removes the front preview.
            while (level.PreviewController.Previews.Count > 0)
            {
                // The front preview is read before the shot, so the list is in firing order.
                fired.Add(level.PreviewController.Previews[0]);
                level.MessageBus.SendMessage(new BubbleShotMessage(bubble));
            }
            return fired;
        }

        [Fact]
        public void LevelsUnlockInChainAndKeepTheBestStarsAndScore()
        {
            Start();
            var levels = Find<LevelController>();
            var forest = levels.GetHabitat("FOREST");

            // Levels in the first habitat are numbered from 1.
            Assert.Equal(new[] { 1, 2, 3 }, forest.levels.Take(3).Select(level => level.level));
            // Only the first level starts open.
            Assert.Equal(new[] { false, true, true, true }, forest.levels.Take(4).Select(level => level.locked));

            // Completing level 2 first unlocks nothing: level 2 itself is still locked.
            Complete(levels, forest.levels[1], 1, 10);
            // Level 3 stays locked because level 2 has not been unlocked.
            Assert.True(levels.GetHabitat("FOREST").levels[2].locked);

            // Stars and score are kept separately: the first run sets 3 stars, the second 300
            // points, and the third beats neither, leaving 3 and 300.
            Complete(levels, forest.levels[0], 3, 100);
            Complete(levels, forest.levels[0], 1, 300);
            Complete(levels, forest.levels[0], 2, 200);
            forest = levels.GetHabitat("FOREST");
            // Completing level 1 opens level 2, and level 3 too, since level 2 was already
            // completed; level 4 stays locked.
            Assert.Equal(new[] { false, false, false, true }, forest.levels.Take(4).Select(level => level.locked));
            Assert.True(forest.levels[0].completed);
            Assert.Equal(3, forest.levels[0].stars);
            Assert.Equal(300, forest.levels[0].score);
            // A completion without a metascene is refused.
            Assert.False(levels.CompleteLevel(new LevelController.CompletionState()));

            // Reads the file back to show the best results were written to disk under the level's
            // guid.
            var saved = JsonConvert.DeserializeObject<Userdata>(ReadSave().Userdata.ToString()).levels.levels[forest.levels[0].metascene.Guid];
            Assert.Equal(3, saved.stars);
            Assert.Equal(300, saved.score);
        }

        [Fact]
        public void LevelsAreNumberedByHabitatOrder()
        {
            var data = ScriptableObject.CreateInstance<DataSet>();
            data.items.Add(Habitat("SKY", 1, "sky1", "sky2"));
            // Given order 0, FOREST comes first, although it was added second.
            data.items.Add(Habitat("FOREST", 0, "forest1"));
            var levels = Services(new object[] { new DataController.Settings { dataset = data } }, typeof(DataController), typeof(LevelController)).GetComponent<LevelController>();

            Assert.Equal(new[] { "FOREST", "SKY" }, levels.GetHabitatNames());
            Assert.Equal(1, levels.GetHabitat("FOREST").levels[0].level);
            // Numbers go by habitat order in blocks: FOREST has one level, yet SKY starts at 37.
            Assert.Equal(new[] { 37, 38 }, levels.GetHabitat("SKY").levels.Take(2).Select(level => level.level));
            // An unknown habitat name does not throw, and any levels it returns are locked.
            Assert.All(levels.GetHabitat("nowhere").levels, level => Assert.True(level.locked));
        }

        [Fact]
        public void LivesComeBackOnePerFullHalfHourUpToFive()
        {
            var root = Services(new object[0], typeof(UserdataController), typeof(LivesController));
            var lives = root.GetComponent<LivesController>();
            var saved = root.GetComponent<UserdataController>().TheUserdata.lives;

            // Two lives and seventy minutes gone: two full half hours, so two lives come back,
            // making four.
            saved.lives = 2;
            saved.lastTimestamp = MinutesAgo(70);
            // Several frames give the controller's update time to run.
            Frames(3);
            Assert.Equal(4, lives.Lives);

            // Twenty-nine minutes is no full half hour, so nothing is added.
            saved.lastTimestamp = MinutesAgo(29);
            Frames(3);
            Assert.Equal(4, lives.Lives);
            var state = new GetLivesStateMessage();
            lives.Messages.SendMessage(state);
            Assert.Equal(5, state.state.maxLives);
            // About one minute of the half hour remains; the range allows for time passing during
            // the test.
            Assert.InRange(state.state.cooldown.Value.TotalMinutes, 0.9, 1.0);

            // Six hundred minutes would give twenty lives, but the count stops at five and the
            // timer is cleared once full.
            saved.lives = 1;
            saved.lastTimestamp = MinutesAgo(600);
            Frames(1);
            Assert.Equal(5, lives.Lives);
            Assert.Equal(0, saved.lastTimestamp);
        }

        [Fact]
        public void ConsumeLifeStartsTheTimerFromFullAndRefillRestoresTheMissingLives()
        {
            var root = Services(new object[0], typeof(UserdataController), typeof(LivesController));
            var lives = root.GetComponent<LivesController>();
            var saved = root.GetComponent<UserdataController>().TheUserdata.lives;
            var refills = new Receiver<LivesRefilledMessage>();
            lives.Messages.Add(refills);

            // A refill at full lives is refused.
            Assert.False(lives.RefillLives());
            Assert.True(lives.ConsumeLife());
            // Losing a life from full stamps the timer with the current time.
            Assert.InRange(saved.lastTimestamp, MinutesAgo(1), DateTime.UtcNow.Ticks);

            // Later losses keep the running timer.
            long running = MinutesAgo(10);
            saved.lastTimestamp = running;
            // Four more losses take the count from four to zero, and a sixth loss is refused.
            for (int i = 0; i < 4; i++)
            {
                Assert.True(lives.ConsumeLife());
            }
            Assert.False(lives.ConsumeLife());
            Assert.Equal(0, lives.Lives);
            Assert.Equal(running, saved.lastTimestamp);

            // The refill clears the timer and reports the five lives it restored.
            Assert.True(lives.RefillLives());
            Assert.Equal(5, lives.Lives);
            Assert.Equal(0, saved.lastTimestamp);
            Assert.Equal(5, refills.Received.Single().refilled);
        }

        [Fact]
        public void EncryptorRoundTripsAndRefusesAlteredOrShortData()
        {
            var data = Encoding.UTF8.GetBytes("{\"gems\":50}");
            var encrypted = encryptor.Encrypt(data);
            byte[] decrypted;

            // The encrypted bytes do not show the plain text.
            Assert.DoesNotContain("gems", Encoding.UTF8.GetString(encrypted));
            Assert.True(encryptor.Decrypt(encrypted, out decrypted));
            Assert.Equal(data, decrypted);

            var otherSalt = new HashedXorEncryptor(Encoding.UTF8.GetBytes("salt"), Encoding.UTF8.GetBytes("YOUR_USERDATA_KEY"));
            // The same key with another salt fails to decrypt.
            Assert.False(otherSalt.Decrypt(encrypted, out decrypted));

            // Flipping one bit in the last byte is detected, and nothing is returned.
            encrypted[encrypted.Length - 1] ^= 1;
            Assert.False(encryptor.Decrypt(encrypted, out decrypted));
            Assert.Null(decrypted);
            // Five bytes are refused as too short.
            Assert.False(encryptor.Decrypt(new byte[5], out decrypted));
        }

        [Fact]
        public void MigratorTakesKnownVersionsAndThrowsOnUnknownOldOnes()
        {
            var migrator = new UserdataMigrator();
            var userdata = JObject.Parse("{\"purchases\":{\"gems\":7}}");

            // Both the oldest known version and the current one are accepted, and the data is left
            // as it was.
            migrator.Migrate(userdata, new Version(0, 0, 0));
            migrator.Migrate(userdata, Version.ClientVersion);

            Assert.Equal(7, (int)userdata["purchases"]["gems"]);
            // A version before any the migrator knows throws.
            Assert.Throws<UserdataMigrationException>(() => migrator.Migrate(userdata, new Version(0, 0, -1)));
        }

        [Fact]
        public void SavedDataIsLoadedMigratedAndSavedBackEncrypted()
        {
            var old = WithGems(77);
            old.lives.lives = 3;
            // A timestamp of now keeps lives from coming back while loading, so three stays three.
            old.lives.lastTimestamp = DateTime.UtcNow.Ticks;
            // Written before Start, so the game finds it when it loads.
            Save(new Version(0, 0, 0), old);

            Start();
            Assert.Equal(77, Find<PurchasesController>().Gems);
            Assert.Equal(3, Find<LivesController>().Lives);

            // Saved back under the client version, still encrypted.
            Assert.DoesNotContain("gems", File.ReadAllText(SavePath));
            Assert.Equal(Version.ClientVersion, ReadSave().ClientVersion);

            Find<LivesController>().ConsumeLife();
            // A second start reloads from disk, so the lost life persists: three becomes two.
            Start();
            Assert.Equal(2, Find<LivesController>().Lives);
        }

        [Fact]
        public void UnreadableSavedDataFallsBackToDefaults()
        {
            // Plain text, the wrong key and salt, and a version the migrator rejects; each
            // replaces the last file.
            var unreadable = new List<Action>
            {
                () => File.WriteAllText(SavePath, "not userdata"),
                () => Save(Version.ClientVersion, WithGems(77), new HashedXorEncryptor(Encoding.UTF8.GetBytes("salt"), Encoding.UTF8.GetBytes("key"))),
                () => Save(new Version(0, 0, -1), WithGems(77)),
            };
            foreach (var write in unreadable)
            {
                write();
                Start();
                // Every unreadable file yields the defaults, 50 gems and five lives.
                Assert.Equal(50, Find<PurchasesController>().Gems);
                Assert.Equal(5, Find<LivesController>().Lives);
            }
        }

        [Fact]
        public void ContactOfThreeOfAColourPopsAndTwoDoNot()
        {
            Start("level1");
            var level = Find<Level>();
            var reds = Board(level).Where(bubble => bubble.Color == BubbleColor.Red).ToList();

            // A green against the three reds, then two reds together: no pop.
            var green = Place(level, BubbleColor.Green, -4f, 5f);
            // The two reds sit one unit apart, away from the board, so they touch only each other.
            var a = Place(level, BubbleColor.Red, -3f, -2f);
            var b = Place(level, BubbleColor.Red, -2f, -2f);
            Frames(60);
            Assert.Contains(reds[0], green.Neighbors);
            Assert.Contains(b, a.Neighbors);
            Assert.DoesNotContain(reds.Concat(new[] { green, a, b }), bubble => bubble.IsPopping);

            // A third red joins the two: the three pop, and nothing else.
            var c = Place(level, BubbleColor.Red, -4f, -2f);
            Frames(60);
            Assert.All(new[] { a, b, c }, bubble => Assert.True(bubble.IsPopping));
            Assert.DoesNotContain(reds.Concat(new[] { green }), bubble => bubble.IsPopping);
            // Nine board bubbles, plus the green and three reds, make 13; the three popping reds
            // leave 10.
            Assert.Equal(10, level.BubbleSystem.GetBubbleCount());
        }

        [Fact]
        public void PhysicsResultsReportMergesSplitsAndFloatingGroups()
        {
            Start("level1");
            var level = Find<Level>();
            var merges = new List<int>();
            var splits = new List<int>();
            Bubble green = null;
            List<Bubble> greenGroup = null;
            bool greenPinned = false;
            var results = new Receiver<PhysicsResultsMessage>();
            // Collects the size of every merge and split, and the green's group, from each physics
            // result.
            results.Handler = message =>
            {
                merges.AddRange(message.changes.Merges.Select(change => change.Count));
                splits.AddRange(message.changes.Splits.Select(change => change.Count));
                // The groups are reused after the message: read them now.
                var group = message.newGroups.Regular.First(each => each.Bubbles.Contains(green));
                greenGroup = group.Bubbles.ToList();
                greenPinned = group.Pinned;
            };
            level.MessageBus.Add(results);

            // A green hangs under the reds: two groups merge into one pinned group.
            green = Place(level, BubbleColor.Green, -4f, 5f);
            green.GetComponent<Rigidbody2D>().isKinematic = false;
            Frames(30);
            // One merge of two groups: the green's own group and the reds'.
            Assert.Equal(new[] { 2 }, merges);
            Assert.Empty(splits);
            Assert.True(greenPinned);

            // A red joins between the middle red and the green; the middle red pops first and
            // cuts its group in three; then the other reds pop and the green is left floating.
            Place(level, BubbleColor.Red, -3f, 5f);
            Frames(60);
            Assert.Equal(new[] { 2, 2 }, merges);
            // The first split cuts a group into three.
            Assert.Equal(3, splits[0]);
            Assert.False(greenPinned);
            // The green is alone in its group and no longer pinned.
            Assert.Equal(new[] { green }, greenGroup);

            // Out of shots, the floating group is popped; the pinned ones stay.
            FireAll(level);
            Frames(300);
            Assert.True(green.IsPopping);
            // Nine board bubbles, plus the green and the red, make 11; the four reds and the green
            // are gone, leaving 6.
            Assert.Equal(6, level.BubbleSystem.GetBubbleCount());
        }

        [Fact]
        public void ABubbleThatLosesItsHoldFallsOntoTheFloorAndPopsThere()
        {
            var game = Start("level1");
            var level = Find<Level>();

            // A green hangs under the blues, and a blue beside it joins them.
            var green = Place(level, BubbleColor.Green, 3.5f, 5.134f);
            green.GetComponent<Rigidbody2D>().isKinematic = false;
            Frames(30);
            // Two readings thirty frames apart that agree show the green is held, not falling.
            float hanging = green.transform.position.y;
            Frames(30);
            Assert.Equal(hanging, green.transform.position.y);
            Place(level, BubbleColor.Blue, 4.5f, 5.134f);

            // The blues pop; the green, held by nothing, falls and pops on the floor, with shots left.
            RunUntil(game, () => green.IsPopping);
            // Below -7 the green has reached the floor.
            Assert.True(green.transform.position.y < -7f);
            // Shots remain, so the pop came from the floor, not from the end of the game.
            Assert.NotEmpty(level.PreviewController.Previews);
        }

        [Fact]
        public void PreviewsFollowTheShuffledShotsAndBoughtBubblesFavourPinnedColours()
        {
            Start("level1");
            var level = Find<Level>();
            var previews = level.PreviewController;

            var first = previews.Previews;
            // Two colours are shown ahead.
            Assert.Equal(2, first.Count);
            previews.Swap();
            Assert.Equal(new[] { first[1], first[0] }, previews.Previews);

            var fired = FireAll(level);
            // After the swap, the colour that was second is fired first.
            Assert.Equal(first[1], fired[0]);
            // Six shots, two of each colour; sorting compares the colours regardless of the
            // shuffled order.
            Assert.Equal(new[] { BubbleColor.Red, BubbleColor.Red, BubbleColor.Green, BubbleColor.Green, BubbleColor.Blue, BubbleColor.Blue }, fired.OrderBy(color => color));
            Assert.Empty(previews.Previews);

            // Only the reds stay pinned: at least three of the five bought bubbles are red.
            foreach (var bubble in Board(level).Where(bubble => bubble.Color != BubbleColor.Red))
            {
                bubble.GetComponent<Rigidbody2D>().isKinematic = false;
            }
            level.MessageBus.SendMessage(new BubblesPurchasedMessage(5));
            var bought = FireAll(level);
            Assert.Equal(5, bought.Count);
            // The bought colours form the failure message, since the pick varies.
            Assert.True(bought.Count(color => color == BubbleColor.Red) >= 3, string.Join(" ", bought));
        }

        [Fact]
        public void RefillAndBubblesCostGemsAndAreRefusedWhenTooFew()
        {
            Start();
            var purchases = Find<PurchasesController>();
            var lives = Find<LivesController>();
            var bought = new Receiver<BubblesPurchasedMessage>();
            purchases.Messages.Add(bought);

            // At full lives a refill can't be applied, so nothing is charged.
            purchases.BuyRefill();
            Assert.Equal(50, purchases.Gems);

            lives.ConsumeLife();
            lives.ConsumeLife();
            // A refill costs ten: 50 becomes 40, and lives return to five.
            purchases.BuyRefill();
            Assert.Equal(40, purchases.Gems);
            Assert.Equal(5, lives.Lives);

            // Each bubble pack costs twelve: three packs take 40 to 4, and the fourth is refused.
            for (int i = 0; i < 4; i++)
            {
                purchases.BuyBubbles();
            }
            Assert.Equal(4, purchases.Gems);
            // Only the three paid packs send a message, each for five bubbles.
            Assert.Equal(new[] { 5, 5, 5 }, bought.Received.Select(message => message.bubbles));

            lives.ConsumeLife();
            // With four gems left the ten-gem refill is refused, and the lost life stays lost.
            purchases.BuyRefill();
            Assert.Equal(4, purchases.Gems);
            Assert.Equal(4, lives.Lives);
        }

        [Fact]
        public void ScoreIsTenAPopOrAHundredAfterTheGameIsOverAndStarsFollowTheStarPoints()
        {
            Start("level1");
            var level = Find<Level>();
            var score = level.ScoreController;
            var bubble = Board(level)[0];
            // Sends one message whose list repeats the same bubble, so only the list's length
            // counts.
            Action<int> pop = count => level.MessageBus.SendMessage(new BubblesPoppedMessage(Enumerable.Repeat(bubble, count).ToList()));

            // 9 bubbles and 6 shots, 4 of them for the bonus: 9 * 10 + 2 * 10 + 4 * 100 = 510.
            pop(12);
            // Twelve pops at ten give 120, not yet a star.
            Assert.Equal(120, score.Score);
            Assert.Equal(0, score.Stars);
            pop(1);
            // One more pop makes 130 and the first star.
            Assert.Equal(1, score.Stars);
            pop(25);
            // Twenty-five more make 380, still one star; 390 brings the second.
            Assert.Equal(380, score.Score);
            Assert.Equal(1, score.Stars);
            pop(1);
            Assert.Equal(2, score.Stars);

            // After this message each pop is worth a hundred: 390 becomes 490, then 590.
            level.MessageBus.SendMessage(new GameEffectivelyOverMessage());
            pop(1);
            Assert.Equal(490, score.Score);
            Assert.Equal(2, score.Stars);
            pop(1);
            Assert.Equal(590, score.Score);
            // 590 reaches all three stars, and the star bar is full.
            Assert.Equal(3, score.Stars);
            Assert.Equal(1f, score.StarPercent);
        }

        [Fact]
        public void AnalyticsReportLevelPlayedAndLivesRefilled()
        {
            var game = Start();
            var lives = Find<LivesController>();
            // Three lives are lost, so the refill reports three refilled to both services.
            for (int i = 0; i < 3; i++)
            {
                lives.ConsumeLife();
            }
            lives.RefillLives();
            Assert.Contains("[localytics] event lives_refilled {version=0.0.1, refilled=3}", Output);
            Assert.Contains("[flurry] event lives_refilled {version=0.0.1, refilled=3}", Output);

            var levels = Find<LevelController>();
            var level1 = levels.GetHabitat("FOREST").levels[0];
            Complete(levels, level1, 2, 1236);
            // Opens the level through the menus, as a player would.
            Assert.True(game.Click("playButton"));
            Assert.True(game.Click("level1"));
            Assert.True(game.Click("okButton"));
            // Popping one bubble yields a score of 30, three pops at ten.
            Board(Find<Level>())[0].Pop();
            game.Run(1f);
            // Quitting with no shot fired reports all six shots remaining and the status quit.
            Find<GameController>().Quit();
            game.Run(1f);

            var played = "event level_played {version=0.0.1, total_shots=6, shots_remaining=6, bubble_purchases=0, level_guid=" + level1.metascene.Guid +
                         ", level_name=level1, level_index=1, best_score=1240, best_stars=2, score=30, stars=0, level_status=quit}";
            Assert.Contains("[localytics] " + played, Output);
            Assert.Contains("[flurry] " + played, Output);
        }
    }
}
