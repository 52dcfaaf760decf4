/*
 * Gun is a bus receiver driven by three messages. PreviewBubblesChanged rebuilds the preview
 * objects from PreviewController's colours. A released screen touch shoots the first colour from
 * the gun's position. A released touch on either preview point asks PreviewController to swap.
 * Both touch paths act only while GameController reports Playing and no pause is on. BonusShots
 * runs as a coroutine: it shoots upward and waits for GameController's visual shot count to fall.
 * It then pops the bubble and repeats until the count reaches zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Messages;
using Larva;
using DragonPop.Input;

namespace DragonPop
{
    /// <summary>
    /// Shows the next two bubbles and shoots the first of them toward a released touch while the
    /// level is played. A touch on a preview swaps the two.
    /// </summary>
    public class Gun : MessageBehaviour
    {
        public class Settings
        {
            public Camera gameCamera;
        }

        /// <summary>
        /// This is the length of the velocity passed to Bubble.Shoot. The direction is normalized
        /// first, so a tap near the gun fires as fast as a far one.
        /// </summary>
        public float speed = 10.0f;
        /// <summary>
        /// The delay handed to WaitForTime after each bonus pop.
        /// </summary>
        public float bonusShotDelay = 0.2f;
        public Transform loadedPoint;
        public Transform nextPoint;
        public Transform shotsRemainingPoint;

        [Inject]
        public Settings Defaults { get; set; }
        [Inject]
        public Level Level { get; set; }
        [Inject]
        public PreviewController PreviewController { get; set; }
        [Inject]
        public BubbleController BubbleController { get; set; }
        [Inject]
        public GameController GameController { get; set; }
        [Inject]
        public PauseController PauseController { get; set; }

        private Camera gameCamera;
        /// <summary>
        /// Holds the objects made for the current previews. They are destroyed and rebuilt on every
        /// PreviewBubblesChanged.
        /// </summary>
        private List<GameObject> previews = new List<GameObject>();

        /// <summary>
        /// Where the HUD's shots counter is shown, in world space.
        /// </summary>
        public Vector3 ShotsRemainingPosition
        {
            get { return (shotsRemainingPoint == null ? transform : shotsRemainingPoint).position; }
        }

        public override void Setup()
        {
            base.Setup();

            if (Defaults != null)
            {
                // Without Defaults the camera stays null, and OnTouchedScreen then ignores every
                // touch.
                gameCamera = Defaults.gameCamera;
            }
        }

        [Message]
        public void OnPreviewBubblesChanged(PreviewBubblesChangedMessage message)
        {
            // Old previews are cleared first, so stale ones vanish even if the controllers below
            // are missing.
            foreach (var preview in previews)
            {
                Destroy(preview);
            }
            previews.Clear();

            if (PreviewController == null || BubbleController == null)
            {
                return;
            }

            // The first colour waits at the loaded point, the second at the next point.
            var colors = PreviewController.Previews;
            var points = new Transform[] { loadedPoint, nextPoint };
            // The loop runs over the smaller of the two counts. With one colour only the loaded
            // point gets a preview; with three, the third is not shown.
            for (int i = 0, count = Mathf.Min(colors.Count, points.Length); i < count; i++)
            {
                var preview = points[i] == null ? null : BubbleController.InstantiatePreview(points[i].gameObject, colors[i]);
                if (preview != null)
                {
                    preview.transform.localPosition = Vector3.zero;
                    previews.Add(preview);
                }
            }
        }

        [Message]
        public void OnTouchedScreen(TouchedScreenMessage message)
        {
            // Only the release of a touch shoots; press and hold events are ignored.
            if (message.inputEvent.state != InputState.Release || gameCamera == null || !CanShoot())
            {
                return;
            }

            var target = gameCamera.ScreenToWorldPoint(message.inputEvent.mousePosition);
            // The Vector2 cast in Shoot drops any z difference, so only x and y set the aim.
            Shoot(target - transform.position);
        }

        [Message]
        public void OnTouched2DCollider(Touched2DColliderMessage message)
        {
            if (message.inputEvent.state != InputState.Release || !CanShoot())
            {
                return;
            }

            if ((loadedPoint != null && message.gameObject == loadedPoint.gameObject) ||
                (nextPoint != null && message.gameObject == nextPoint.gameObject))
            {
                // A release on either point swaps; touches on other colliders are ignored.
                PreviewController.Swap();
            }
        }

        /// <summary>
        /// After a win, fires each remaining shot and pops it, so that each scores as a bonus pop.
        /// </summary>
        public IEnumerator BonusShots()
        {
            while (VisualShotsRemaining() > 0)
            {
                // The count is remembered so the wait below ends once it drops, for example from 3
                // to 2.
                int remaining = VisualShotsRemaining();
                var bubble = Shoot(Vector3.up);
                if (bubble == null)
                {
                    // A failed shot ends the coroutine, since nothing was fired that could lower
                    // the count.
                    yield break;
                }

                // The shot counts once the bubble system has sent it off.
                yield return new WaitForPredicate(() => VisualShotsRemaining() < remaining);
                bubble.Pop();
                yield return new WaitForTime(bonusShotDelay);
            }
        }

        private bool CanShoot()
        {
            return GameController != null && GameController.State == GameController.LevelState.Playing &&
                   (PauseController == null || !PauseController.Paused);
        }

        private int VisualShotsRemaining()
        {
            return GameController == null ? 0 : GameController.VisualShotsRemaining;
        }

        private Bubble Shoot(Vector3 direction)
        {
            if (PreviewController == null || BubbleController == null || Level == null)
            {
                return null;
            }

            var colors = PreviewController.Previews;
            var go = colors.Count == 0 ? null : BubbleController.InstantiateBubble(Level.gameObject, colors[0]);
            var bubble = go == null ? null : go.GetComponent<Bubble>();
            if (bubble == null)
            {
                return null;
            }

            // The bubble is moved to the gun before it gets its velocity, so every shot starts at
            // the gun.
            go.transform.position = transform.position;
            bubble.Shoot(((Vector2)direction).normalized * speed);
            return bubble;
        }
    }
}
