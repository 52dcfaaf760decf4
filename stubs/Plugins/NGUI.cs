// Stand-in for NGUI's widgets, panel, button, slider, scroll view, UICamera, UICenterOnChild and
// EventDelegate: they hold their state; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public int depth;

    /// <summary>
    /// The alpha of color.
    /// </summary>
    public float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }
}

public class UILabel : UIWidget
{
    public string text = "";
}

public class UISprite : UIWidget
{
}

public class UIPanel : MonoBehaviour
{
    public int depth;
    public float alpha = 1f;
    public float height;
    public Vector2 clipOffset;
}

public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    /// <summary>
    /// The message NGUI's UICamera sends on a click: runs onClick while the button is enabled.
    /// </summary>
    public void OnClick()
    {
        if (enabled)
        {
            EventDelegate.Execute(onClick);
        }
    }
}

public class UISlider : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField]
    float sliderValue = 1f;

    /// <summary>
    /// Setting it runs onChange.
    /// </summary>
    public float value
    {
        get { return sliderValue; }
        set
        {
            sliderValue = value;
            EventDelegate.Execute(onChange);
        }
    }
}

public class UIScrollView : MonoBehaviour
{
    public delegate void OnDragNotification();

    public Bounds bounds;

    public OnDragNotification onDragStarted;
}

public class UICamera : MonoBehaviour
{
    public enum EventType
    {
        World_3D,
        UI_3D,
        World_2D,
        UI_2D
    }

    public EventType eventType = EventType.UI_3D;

    public LayerMask eventReceiverMask = -1;
}

public class UICenterOnChild : MonoBehaviour
{
    /// <summary>
    /// The object last centred on.
    /// </summary>
    public GameObject centeredObject { get; private set; }

    public void CenterOn(Transform target)
    {
        centeredObject = target == null ? null : target.gameObject;
    }
}

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback callback;

    public EventDelegate(Callback call)
    {
        callback = call;
    }

    public void Execute()
    {
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Runs each delegate, over a copy of the list so that they may change it.
    /// </summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        foreach (EventDelegate item in list.ToArray())
        {
            if (item != null)
            {
                item.Execute();
            }
        }
    }
}
