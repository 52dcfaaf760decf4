/*
 * Keeps the shuffled queue of colors the player will shoot and publishes the next two as previews.
 * The queue is filled from the configured shot counts when physics is initialized, and a cursor
 * moves one step per shot. Swapping trades the current and next colors, and bought bubbles are
 * appended at the end with colors drawn from the board. Every change rebuilds the preview list and
 * announces it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Messages;
using Larva;

namespace DragonPop
{
public class PreviewController : MessageBehaviour
{
    public class Settings
    {
        public Shots shots;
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

    private const int  queueSize = 2;

    private Shots      shots;
    private List<BubbleColor> queue    = new List<BubbleColor>();
    /// <summary>
    /// Index of the next color to shoot; shots advance it, and spent entries stay in the queue.
    /// </summary>
    private int        queueIndex;

    private List<BubbleColor> previews = new List<BubbleColor>();

    public List<BubbleColor> Previews
    {
        get { return new List<BubbleColor>(previews); }
    }

    public override void Setup()
    {
        base.Setup();

        if (Defaults != null)
        {
            shots = Defaults.shots;
        }
    }

    [MessageAttribute]
    public void OnPhysicsInitialized(PhysicsInitializedMessage message)
    {
        SetupQueue();
        UpdatePreviewBubbles();
    }


    [MessageAttribute]
    public void OnBubbleShot(BubbleShotMessage message)
    {
        queueIndex++;
        UpdatePreviewBubbles();
    }

    [MessageAttribute]
    public void OnBubblesPurchased(BubblesPurchasedMessage message)
    {
        if (BubbleSystem == null)
        {
            return;
        }

        List<BubbleColor> pool = new List<BubbleColor> ();

        int           bubbles = message.bubbles;
        int           added   = 0;

        // Up to three of the bought bubbles favour colors that are still pinned on the board.
        int           toPin   = Mathf.Min(3, bubbles);

        {
            HashSet<BubbleColor> pinned = new HashSet<BubbleColor>();

            BubbleSystem.QueryDelegate collectPinned
            = delegate(Bubble bubble)
            {
                if (bubble.IsPinned)
                {
                    pinned.Add(bubble.Color);
                }
            };
            BubbleSystem.Query(collectPinned);

            List<BubbleColor> pinnedColors = new List<BubbleColor>(pinned);
            Utility.Shuffle<BubbleColor>(ref pinnedColors);

            // Distinct pinned colors go in first, in shuffled order, so the picks differ when
            // enough exist.
            for (int i = 0, count = Mathf.Min(toPin, pinnedColors.Count); i < count; i++)
            {
                pool.Add(pinnedColors[i]);
                added++;
            }

            // With fewer than three distinct pinned colors, random repeats fill the gap; with none
            // pinned nothing is added here.
            for (; pinnedColors.Count > 0 && added < toPin; added++)
            {
                pool.Add(pinnedColors[UnityEngine.Random.Range(0, pinnedColors.Count)]);
            }
        }

        {
            HashSet<BubbleColor> unique = new HashSet<BubbleColor>();

            BubbleSystem.QueryDelegate collectUnique
            = delegate(Bubble bubble)
            {
                unique.Add(bubble.Color);
            };
            BubbleSystem.Query(collectUnique);

            List<BubbleColor> uniqueColors = new List<BubbleColor>(unique);
            // Example: buying 5 bubbles with only red and blue pinned gives red, blue, one random
            // pinned color, then two random colors from all bubbles. An empty board adds nothing.
            for (; uniqueColors.Count > 0 && added < bubbles; added++)
            {
                pool.Add(uniqueColors[UnityEngine.Random.Range(0, uniqueColors.Count)]);
            }
        }

        Utility.Shuffle<BubbleColor>(ref pool);

        queue.AddRange(pool);
        UpdatePreviewBubbles();
    }

    [MessageAttribute]
    public void OnGameChanged(GameChangedMessage message)
    {
        UpdatePreviewBubbles();
    }

    private void SetupQueue()
    {
        if (shots == null)
        {
            return;
        }

        foreach (KeyValuePair<BubbleColor, int> kvp in shots.Counts)
        {
            for (int i = 0, count = kvp.Value; i < count; i++)
            {
                queue.Add(kvp.Key);
            }
        }

        Utility.Shuffle<BubbleColor>(ref queue);
    }

    public void Swap()
    {
        // Needs a next color to trade with; on the last entry nothing swaps, but previews are
        // still refreshed.
        if (queueIndex + 1 < queue.Count)
        {
            BubbleColor color = queue[queueIndex];
            queue[queueIndex] = queue[queueIndex + 1];
            queue[queueIndex + 1] = color;
        }

        UpdatePreviewBubbles();
    }

    private void UpdatePreviewBubbles()
    {
        previews.Clear();

        // Shows at most two colors; the count drops to zero or below once the index reaches the
        // end, leaving the previews empty.
        for (int i = 0, count = Mathf.Min(queueSize, queue.Count - queueIndex); i < count; i++)
        {
            previews.Add(queue[queueIndex+i]);
        }

        SendMessage(new PreviewBubblesChangedMessage());
    }

}

}
