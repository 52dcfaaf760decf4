/*
 * Sets up the objects a single level needs and wires them for injection. Awake adds the component
 * World with its bubble and wall systems. MapBindings then injects from the surrounding hierarchy
 * and binds each service, creating its own audio listener, message bus, data controller, input
 * controller and pause controller only where nothing was injected. It also creates the bubble,
 * score, game and preview controllers and gives each a settings object built from this component's
 * fields and the child camera, gun and shots. Setup runs the manual setup of the World systems
 * that ask for it.
 */
using UnityEngine;
using DragonPop.Input;
using Larva;

namespace DragonPop
{
    public class Level : MessageContext
    {
        public ShotsData shotsData;
        /// <summary>
        /// Used only when no DataController was injected, as the data set of the DataController
        /// created here.
        /// </summary>
        public DataSet allData;

        /// <summary>
        /// Name of the BubbleData entry that is passed to BubbleController through its settings.
        /// </summary>
        [DataAttribute(typeof(BubbleData))]
        public string bubbleDataName;

        /// <summary>
        /// Passed unchanged to ScoreController's settings.
        /// </summary>
        public int bonusShotsRequired = 4;

        private Camera gameCamera;
        /// <summary>
        /// Copied from the injected Settings when present, and passed on to GameController.
        /// </summary>
        LevelController.LevelState levelState;

        Components.World world;

        private BubbleSystem bubbleSystem;
        private WallSystem wallSystem;
        private BubbleController bubbleController;
        private GameController gameController;
        private PreviewController previewController;
        private ScoreController scoreController;

        private Gun gun;
        private Shots shots;

        [Inject]
        public Settings Defaults { get; set; }

        [Inject]
        public AudioListener AudioListener { get; set; }

        [Inject]
        public Messages.MessageBus MessageBus { get; set; }

        [Inject]
        public DataController DataController { get; set; }

        [Inject]
        public InputController InputController { get; set; }

        [Inject]
        public PauseController PauseController { get; set; }

        public Coroutines Coroutines { get; set; }

        public Camera GameCamera
        {
            get { return gameCamera; }
        }

        public Components.World World
        {
            get { return world; }
        }

        public BubbleSystem BubbleSystem
        {
            get { return bubbleSystem; }
        }

        public WallSystem WallSystem
        {
            get { return wallSystem; }
        }

        public BubbleController BubbleController
        {
            get { return bubbleController; }
        }

        public GameController GameController
        {
            get { return gameController; }
        }

        public PreviewController PreviewController
        {
            get { return previewController; }
        }

        public ScoreController ScoreController
        {
            get { return scoreController; }
        }

        public Gun Gun
        {
            get { return gun; }
        }

        public Rect? WorldBounds
        {
            get { return ComputeWorldBounds(); }
        }

        public enum PhasePriority
        {
            Bubble,
            Wall
        }

        public class Settings
        {
            public LevelController.LevelState levelState;
        }

        public void Awake()
        {
            world = gameObject.AddComponent<Components.World>();

            // Done in Awake, so both systems exist before MapBindings binds them.
            bubbleSystem = world.AddComponentSystem<BubbleSystem>(null);
            wallSystem = world.AddComponentSystem<WallSystem>(null);
        }

        public override void MapBindings()
        {
            base.MapBindings();

            // Injecting from the surrounding hierarchy first lets the null checks below keep
            // services supplied by an enclosing context. Local services are created only when one
            // is missing.
            Injector.Inject(this, transform);

            Coroutines = gameObject.AddComponent<Coroutines>();
            Bind(Coroutines);

            if (shotsData != null)
            {
                shots = new Shots(shotsData);
            }

            // The camera is found before the input, score and gun settings are built, since each
            // of them receives it.
            gameCamera = gameObject.GetComponentInChildren<Camera>();
            gun = gameObject.GetComponentInChildren<Gun>();

            if (Defaults != null)
            {
                levelState = Defaults.levelState;
            }

            if (AudioListener == null)
            {
                AudioListener = gameObject.AddComponent<AudioListener>();
                Bind(AudioListener);
            }

            var audioResponder = gameObject.AddComponent<GameAudioResponder>();
            Bind(audioResponder);

            // Created before SetupInput, whose handlers are given the MessageBus.
            if (MessageBus == null)
            {
                MessageBus = new Messages.MessageBus();
                Bind(MessageBus);
            }

            if (DataController == null)
            {
                DataController = gameObject.AddComponent<DataController>();
                Bind(DataController);

                var settings = new DataController.Settings();
                settings.dataset = allData;
                Bind(settings);
            }

            Bind(this);
            Bind(BubbleSystem);
            Bind(WallSystem);

            SetupInput();

            if (PauseController == null)
            {
                PauseController = gameObject.AddComponent<PauseController>();
                Bind(PauseController);
            }

            bubbleController = gameObject.AddComponent<BubbleController>();
            Bind(bubbleController);

            var bubbleSettings = new BubbleController.Settings();
            bubbleSettings.bubbleDataName = bubbleDataName;
            Bind(bubbleSettings);

            scoreController = gameObject.AddComponent<ScoreController>();
            Bind(scoreController);

            var scoreSettings = new ScoreController.Settings();
            scoreSettings.gameCamera = gameCamera;
            scoreSettings.bonusShotsRequired = bonusShotsRequired;
            Bind(scoreSettings);

            gameController = gameObject.AddComponent<GameController>();
            Bind(gameController);

            var gameSettings = new GameController.Settings();
            gameSettings.levelState = levelState;
            // A level without shots data reports zero total shots.
            gameSettings.totalShots = shots == null ? 0 : shots.TotalShots;
            Bind(gameSettings);

            previewController = gameObject.AddComponent<PreviewController>();
            Bind(previewController);

            var previewSettings = new PreviewController.Settings();
            previewSettings.shots = shots;
            Bind(previewSettings);

            if (gun != null)
            {
                Bind(gun);

                var gunSettings = new Gun.Settings();
                gunSettings.gameCamera = gameCamera;
                Bind(gunSettings);
            }
        }

        public override void Setup()
        {
            base.Setup();

            // Runs after base.Setup; only systems that implement IManuallyInitialized are set up
            // here.
            foreach (var component in World.ComponentSystems)
            {
                var initialized = component as IManuallyInitialized;
                if (initialized != null)
                {
                    initialized.Setup();
                }
            }
        }

        private void SetupInput()
        {
            // An injected input controller is kept with its own handlers, and no level-specific
            // handlers are added.
            if (InputController != null)
            {
                return;
            }

            InputController = gameObject.AddComponent<InputController>();
            Bind(InputController);

            var inputSettings = new InputController.Settings();
            Bind(inputSettings);

            inputSettings.handlers.Add(new TouchableHandler(MessageBus, gameCamera));
            inputSettings.handlers.Add(new GeneralHandler(MessageBus));
        }

        private Rect? ComputeWorldBounds()
        {
            if (gameCamera == null)
            {
                return null;
            }

            // Passes the camera's distance from the z = 0 plane, so a camera at z = -10 gives 10.
            // With no camera the bounds are null, and WorldBounds recomputes this on every read.
            return gameCamera.ComputeWorldBounds(Mathf.Abs(gameCamera.transform.position.z));
        }
    }
}
