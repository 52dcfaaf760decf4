/*
 * Reports gameplay analytics events to a list of providers. Setup registers the injected providers
 * and sends app_started at once. After that, OnGameOver and OnLivesRefilled each build a fresh
 * string dictionary, add the client version through AddDefaultAttributes, add their own attributes
 * and pass the result to Analytics.SendEvent. The level_played event gets its data by sending
 * GetGameStateMessage and GetScoreStateMessage and reading their replies, and it rounds scores to
 * buckets of ten before sending.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Larva;

namespace DragonPop.Analytics
{
    public class AnalyticsController : MessageBehaviour
    {
        public class Settings
        {
            public List<IAnalyticsProvider> providers = new List<IAnalyticsProvider>();
        }

        /// <summary>
        /// Holds the registered providers; it is filled once in Setup, before any event is sent.
        /// </summary>
        private Analytics analytics = new Analytics();

        private static string appStartedEvent = "app_started";
        private static string levelPlayedEvent = "level_played";
        private static string livesRefilledEvent = "lives_refilled";

        private static string versionAttribute = "version";

        private static string levelStatusAttribute = "level_status";
        private static string totalShotsAttribute = "total_shots";
        private static string shotsRemainingAttribute = "shots_remaining";
        private static string bubblePurchasesAttribute = "bubble_purchases";

        private static string levelGuidAttribute = "level_guid";
        private static string levelNameAttribute = "level_name";
        private static string levelIndexAttribute = "level_index";
        private static string bestScoreAttribute = "best_score";
        private static string bestStarsAttribute = "best_stars";
        private static string scoreAttribute = "score";
        private static string starsAttribute = "stars";

        private static string refilledAttribute = "refilled";

        private static string wonValue = "won";
        private static string lostValue = "lost";
        private static string quitValue = "quit";

        [Inject]
        public Settings Defaults { get; set; }

        public override void Setup()
        {
            base.Setup();

            if (Defaults != null && Defaults.providers != null)
            {
                foreach (var provider in Defaults.providers)
                {
                    analytics.Add(provider);
                }
            }

            // Sent right after the providers are added, so every provider registered here receives
            // it; a provider added later would miss it.
            AddAppStartedEvent();
        }

        /// <summary>
        /// Rounds value to the nearest multiple of bucketSize, and an exact half rounds down
        /// because Mathf.Round sends 0.5 to the even number 0. With bucketSize 10, 127 has
        /// remainder 7 and 0.7 rounds to 1, giving 130; 124 gives 120, and 125 also gives 120.
        /// </summary>
        private int Quantize(int value, int bucketSize)
        {
            int remainder = value % bucketSize;
            float half = Mathf.Round((float)remainder / bucketSize);
            int quantized = value - remainder + (half > 0 ? bucketSize : 0);
            return quantized;
        }

        private void AddVersionAttribute(Dictionary<string, string> attributes)
        {
            // Dictionary.Add throws on a duplicate key, so each attribute name may be added only
            // once per event.
            attributes.Add(versionAttribute, Version.ClientVersion.ToString());
        }

        private void AddDefaultAttributes(Dictionary<string, string> attributes)
        {
            AddVersionAttribute(attributes);
        }

        private void AddAppStartedEvent()
        {
            var attributes = new Dictionary<string, string>();
            AddDefaultAttributes(attributes);
            analytics.SendEvent(appStartedEvent, attributes);
        }

        private void AddLevelPlayedEvent()
        {
            var attributes = new Dictionary<string, string>();
            AddDefaultAttributes(attributes);

            // The reply is read straight after SendMessage returns, so this relies on a handler
            // filling in the game state during the call.
            var gameState = new GetGameStateMessage();
            SendMessage(gameState);

            attributes.Add(totalShotsAttribute, gameState.state.totalShots.ToString());
            attributes.Add(shotsRemainingAttribute, gameState.state.shotsRemaining.ToString());
            attributes.Add(bubblePurchasesAttribute, gameState.state.bubblePurchases.ToString());

            var levelState = gameState.state.levelState;
            // Level attributes are added only when a level state exists; otherwise the event
            // carries just the version, shot counts and status.
            if (levelState != null)
            {
                attributes.Add(levelGuidAttribute, levelState.metascene.Guid);
                attributes.Add(levelNameAttribute, levelState.metascene.name);
                attributes.Add(levelIndexAttribute, levelState.level.ToString());

                var scoreState = new GetScoreStateMessage();
                SendMessage(scoreState);

                // The best values combine the level's stored record with this run's result, so a
                // stored 340 and a current 275 report a best_score of 340.
                int currentBestScore = Mathf.Max(levelState.score, scoreState.state.score);
                int currentBestStars = Mathf.Max(levelState.stars, scoreState.state.stars);

                int score = scoreState.state.score;
                int stars = scoreState.state.stars;

                attributes.Add(bestScoreAttribute, Quantize(currentBestScore, 10).ToString());
                attributes.Add(bestStarsAttribute, currentBestStars.ToString());
                attributes.Add(scoreAttribute, Quantize(score, 10).ToString());
                attributes.Add(starsAttribute, stars.ToString());
            }

            // Any other state adds no level_status attribute at all.
            switch (gameState.state.state)
            {
                case GameController.LevelState.Won:
                    attributes.Add(levelStatusAttribute, wonValue);
                    break;

                case GameController.LevelState.Lost:
                    attributes.Add(levelStatusAttribute, lostValue);
                    break;

                case GameController.LevelState.Quit:
                    attributes.Add(levelStatusAttribute, quitValue);
                    break;
            }

            analytics.SendEvent(levelPlayedEvent, attributes);
        }

        private void AddLivesRefilledEvent(int refilled)
        {
            var attributes = new Dictionary<string, string>();
            AddDefaultAttributes(attributes);
            attributes.Add(refilledAttribute, refilled.ToString());
            analytics.SendEvent(livesRefilledEvent, attributes);
        }

        [Messages.Message]
        public void OnGameOver(GameOverMessage message)
        {
            // One level_played event is sent for each game-over message.
            AddLevelPlayedEvent();
        }

        [Messages.Message]
        public void OnLivesRefilled(LivesRefilledMessage message)
        {
            AddLivesRefilledEvent(message.refilled);
        }
    }
}
