using UnityEngine;
using DragonPop.Input;
using Larva;

namespace DragonPop
{
    // This class is used to Bridge Level and non-Level specific context.  For example, it allows the DragonsUp scene to send messages to the current
    // Level, or to control pausing.  It also handles input specific to non-Level areas.
    public class LevelBridge : MessageContext
    {
        private Level level;
        private InputController inputController;
        private PauseController pauseController;
    
        [Inject]
        public Messages.MessageBus MessageBus { get; set; }

        public override void MapBindings()
        {
            base.MapBindings();

            Injector.Inject(this, transform);

            if (MessageBus == null)
            {
                MessageBus = new Messages.MessageBus();
                Bind(MessageBus);
            }

            // Only the first Level found under this object is bridged, and both the level binding
            // and the combo settings are skipped when there is none.
            level = gameObject.GetComponentInChildren<Level>();
            if (level != null)
            {
                Bind(level);
            }

            if (level != null)
            {
                var settings = new Combos.Settings();
                // The delegate looks up the bounds each time it is called, so a later camera
                // change is seen. For example, bounds 10 units high give 5, and with no bounds it
                // falls back to 1.
                settings.getOrthographicSize = delegate()
                {
                    var bounds = level == null ? (Rect?)null : level.WorldBounds;
                    return bounds.HasValue ? (bounds.Value.height * 0.5f) : 1f;
                };
                Bind(settings);
            }

            var dragonsController = gameObject.GetComponentInChildren<DragonsController>();
            if (dragonsController != null)
            {
                Bind(dragonsController);
            }

            SetupInput();

            // This context always adds its own pause controller, and a child Level with no
            // injected PauseController makes another one.
            pauseController = gameObject.AddComponent<PauseController>();
            Bind(pauseController);
        }

        private void SetupInput()
        {
            inputController = gameObject.AddComponent<InputController>();
            Bind(inputController);

            var inputSettings = new InputController.Settings();
            Bind(inputSettings);

            // By default, we setup the input handlers to be on top of UI elements.
            var uiCameras = GetComponentsInChildren<UICamera>();
            // Only the first UICamera is used, and with none the views handler gets a null camera.
            var viewsCamera = uiCameras.Length > 0 ? uiCameras[0].gameObject.GetComponent<Camera>() : null;
            // World touches use the level's camera, or null when no level is present.
            var worldCamera = level == null ? null : level.gameObject.GetComponentInChildren<Camera>();

            inputSettings.handlers.Add(new ViewsHandler(viewsCamera));
            inputSettings.handlers.Add(new TouchableHandler(MessageBus, worldCamera));
            inputSettings.handlers.Add(new GeneralHandler(MessageBus));
        }
    }
}
