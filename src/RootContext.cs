/*
 * Builds the application-wide services when the root context starts. MapBindings adds and binds
 * the shared components, giving each its settings where one is needed: the audio listener,
 * coroutines, application controller, message bus, data controller, the existing
 * MetaSceneController, and the userdata, audio, lives and level controllers, then analytics and
 * purchases. Setup fixes the frame rate and touch mode. Begin moves to the meta scene named by
 * metaScene when the injected controllers are present.
 */
using System;
using System.Text;
using System.Security.Cryptography;


using UnityEngine;
using Larva;
using Messages;
using DragonPop.Input;
using DragonPop.Purchases;
using DragonPop.Analytics;

namespace DragonPop
{
    public class RootContext : MessageContext
    {
        public DataSet allData;

        [Data(typeof(MetaSceneData))]
        public string metaScene;

        public GameObject masterAudio;
        public GameObject playlistController;

        public override void MapBindings()
        {
            base.MapBindings();

            var audioListener = gameObject.AddComponent<AudioListener>();
            Bind(audioListener);

            var coroutines = gameObject.AddComponent<Coroutines>();
            Bind(coroutines);

            var appController = gameObject.AddComponent<ApplicationController>();
            Bind(appController);

            var messageBus = new MessageBus();
            Bind(messageBus);

            var dataController = gameObject.AddComponent<DataController>();
            Bind(dataController);
            {
                // The bare block scopes this settings variable, so the same name can be reused for
                // the audio settings below.
                var settings = new DataController.Settings();
                settings.dataset = allData;
                Bind(settings);
            }

            var metaSceneController = GetComponent<MetaSceneController>();
            Bind(metaSceneController);

            // Bound before AudioController, whose Setup reads the volumes from
            // UserdataController.TheUserdata.
            SetupUserdata();

            var audioController = gameObject.AddComponent<AudioController>();
            Bind(audioController);
            {
                var settings = new AudioController.Settings();
                settings.masterAudio = masterAudio;
                settings.playlistController = playlistController;
                Bind(settings);
            }

            var audioResponder = gameObject.AddComponent<RootAudioResponder>();
            Bind(audioResponder);

            var livesController = gameObject.AddComponent<LivesController>();
            Bind(livesController);

            var levelController = gameObject.AddComponent<LevelController>();
            Bind(levelController);

            SetupAnalytics();
            SetupPurchases();
        }

        public override void Setup()
        {
            base.Setup();

            // Asks Unity to aim for 60 frames per second.
            Application.targetFrameRate = 60;
            // Limits input to a single touch.
            UnityEngine.Input.multiTouchEnabled = false;
        }

        public override void Begin()
        {
            // Nothing happens when either controller is missing or when no MetaSceneData has the
            // configured name.
            if (MetaSceneController != null && DataController != null)
            {
                var sceneData = DataController.Get<MetaSceneData>(metaScene);
                if (sceneData != null)
                {
                    MetaSceneController.TransitionToMetaScene(sceneData);
                }
            }
        }

        /// <summary>
        /// These are filled by injection, so Begin relies on them being set before it runs.
        /// </summary>
        [Inject]
        public Coroutines Coroutines { get; set; }
        
        [Inject]
        public MetaSceneController MetaSceneController { get; set; }
        
        [Inject]
        public DataController DataController { get; set; }

        private void SetupUserdata()
        {
            var userdata = gameObject.AddComponent<UserdataController>();
            Bind(userdata);

            var settings = new UserdataController.Settings();
            Bind(settings);

            string salt = "YOUR_USERDATA_SALT";
            string key = "YOUR_USERDATA_KEY";
            // The salt and key are encoded as UTF-8 bytes before the HashedXorEncryptor is built
            // for the userdata settings.
            Func<string, byte[]> encode = delegate(string s)
            {
                return Encoding.UTF8.GetBytes(s);
            };
            settings.encryptor = new HashedXorEncryptor(encode(salt), encode(key));
        }

        private void SetupAnalytics()
        {
            var analytics = gameObject.AddComponent<AnalyticsController>();
            Bind(analytics);

            var settings = new AnalyticsController.Settings();
            Bind(settings);

            // Release-candidate builds use the release keys, and every other build uses the
            // development keys.
            bool report = Build.IsReleaseCandidate;

            var localyticsKey = "YOUR_LOCALYTICS_RELEASE_KEY"; // release
            var localyticsDevKey = "YOUR_LOCALYTICS_DEV_KEY"; // dev

            var flurryKey = "YOUR_FLURRY_RELEASE_KEY";
            var flurryDevKey = "YOUR_FLURRY_DEV_KEY";

            // AnalyticsController's Setup registers the providers in this order.
            settings.providers.Add(new LocalyticsAndroidProvider(report ? localyticsKey : localyticsDevKey));
            settings.providers.Add(new FlurryAndroidProvider(report ? flurryKey : flurryDevKey));
        }

        private void SetupPurchases()
        {
            var purchases = gameObject.AddComponent<PurchasesController>();
            Bind(purchases);

            bool report = Build.IsReleaseCandidate;

            var settings = new PurchasesController.Settings();
            Bind(settings);

            // This is the release key.
            var key = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
            
            // Only release-candidate builds get the Android store provider; all other builds use
            // NullPurchasesProvider.
            if (report)
            {
                settings.provider = new AndroidPurchasesProvider(key);
            }
            else
            {
                settings.provider = new NullPurchasesProvider();
            }
        }
    }
}
