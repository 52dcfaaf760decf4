/*
 * Tracks the score and star rating for a level. When physics is initialized, it computes the point
 * total that equals a full star fraction. Each pop event adds 10 points per bubble, or 100 once
 * the game is effectively over. It then recomputes the star fraction and count, and sends
 * per-bubble point records followed by ScoringChangedMessage.
 */
using UnityEngine;
using System.Collections.Generic;
using Messages;
using Larva;

namespace DragonPop
{

public class ScoreController : MessageBehaviour
{
    public class Settings
    {
        public Camera gameCamera;
        public int bonusShotsRequired;
    }

    [Inject]
    public Settings Defaults
    {
        get; set;
    }

    [Inject]
    public BubbleSystem BubbleSystem
    {
        get; set;
    }

    public int Score
    {
        get { return score; }
    }

    public int Stars
    {
        get { return stars; }
    }

    public float StarPercent
    {
        get { return starPercent; }
    }


    public class ScoreState
    {
        public int score;
        public int stars;
        public float starPercent;
    }


    private Camera gameCamera;
    private int score;
    private int stars;
    private float starPercent;
    private int bonusShotsRequired;

    private bool gameEffectivelyOver;

    /// <summary>
    /// Fractions of starPoints needed for one, two and three stars.
    /// </summary>
    private static readonly float[] starThresholds = { 0.25f, 0.75f, 1.0f };

    private static readonly int pointsPerPop      = 10;
    private static readonly int bonusPointsPerPop = pointsPerPop * 10;

    /// <summary>
    /// Starts at 1 so the division in OnBubblesPopped has a nonzero divisor before physics
    /// initialization sets the real total.
    /// </summary>
    private int starPoints = 1;

    private int initialBubblePointsPoolSize = 16;

    public class BubblePoints
    {
        public Bubble  bubble;
        public Vector3 viewportPosition;
        public int     points;

        public void Reset()
        {
            bubble           = null;
            viewportPosition = Vector3.zero;
            points           = 0;
        }
    }

    private Pooling.ObjectPool<BubblePoints> bubblePointsPool;
    private List<BubblePoints>               bubblePoints;



    public override void Setup()
    {
        base.Setup();

        if (Defaults != null)
        {
            gameCamera        = Defaults.gameCamera;
            bonusShotsRequired = Defaults.bonusShotsRequired;
        }

        bubblePointsPool = new Pooling.ObjectPool<BubblePoints>(initialBubblePointsPoolSize, delegate(BubblePoints points) { points.Reset(); });
        bubblePoints     = new List<BubblePoints>(initialBubblePointsPoolSize);
    }


    [MessageAttribute]
    public void OnPhysicsInitialized(PhysicsInitializedMessage _message)
    {
        if (BubbleSystem == null)
        {
            return;
        }

        // The state is read straight after sending, so a handler must fill it during SendMessage.
        GetGameStateMessage gameState = new GetGameStateMessage();
        SendMessage(gameState);

        // Start by assuming that every bubble will be popped in a regular shot.
        starPoints = BubbleSystem.GetBubbleCount() * pointsPerPop;

        // Every shot beyond those required for the bonus counts as a regular popped bubble.
        int regularShots = gameState.state.totalShots - bonusShotsRequired;
        // Example: 40 bubbles, 25 shots and 5 bonus shots required give 400, plus 20 regular shots
        // worth 200, plus a 500 bonus, for 1100 in total.
        if (regularShots > 0)
        {
            starPoints += regularShots * pointsPerPop;
        }

        // Don't forget the bonus!
        starPoints += bonusPointsPerPop * bonusShotsRequired;
    }

    [MessageAttribute]
    public void OnGameEffectivelyOver(GameEffectivelyOverMessage message)
    {
        gameEffectivelyOver = true;
    }

    [MessageAttribute]
    public void OnBubblesPopped(BubblesPoppedMessage message)
    {
        // Once the game is effectively over, every later pop is worth the bonus rate.
        int popPoints = gameEffectivelyOver ? bonusPointsPerPop : pointsPerPop;

        score += message.bubbles.Count * popPoints;

        // Clamped so the fraction stays between 0 and 1 even when the score beats the total.
        starPercent = Mathf.Clamp((float)score/starPoints, 0f, 1f);

        // Checks the highest threshold first. With 300 of 1100 points (about 0.27), only the 25%
        // mark is met, giving one star. Below 25% no branch runs, and stars keeps its earlier
        // value.
        for (int i = 3; i > 0; --i)
        {
            if (starPercent >= starThresholds[i-1])
            {
                stars = i;
                break;
            }
        }

        foreach (Bubble bubble in message.bubbles)
        {
            BubblePoints points       = bubblePointsPool.Allocate ();
            points.bubble             = bubble;
            points.viewportPosition   = gameCamera == null ? Vector3.zero : gameCamera.WorldToViewportPoint(bubble.transform.position);
            points.points             = popPoints;
            bubblePoints.Add(points);
        }

        // The records come from a pool and are returned right after this send, so receivers must
        // copy what they need instead of keeping the list or its entries.
        SendMessage(new BubblePointsAwardedMessage(gameEffectivelyOver, bubblePoints));

        foreach (BubblePoints points in bubblePoints)
        {
            bubblePointsPool.Reclaim(points);
        }

        bubblePoints.Clear();

        SendMessage(new ScoringChangedMessage());
    }

    [MessageAttribute]
    public void OnGetScoreState(GetScoreStateMessage message)
    {
        ScoreController.ScoreState state = message.state;
        state.score        = score;
        state.stars        = stars;
        state.starPercent  = starPercent;
    }
}

}
