/*
 * Shows floating points widgets where bubbles were popped. Setup builds one pool for normal
 * widgets and one for bonus widgets. Each awarded bubble gets a widget from the matching pool,
 * placed by converting its viewport position through comboCamera. The widget is animated in its
 * own coroutine and then reclaimed.
 */
using System;
using System.Collections;
using UnityEngine;
using Messages;
using Pooling;

namespace DragonPop {

using Larva;

public class Combos : MessageContext {
  public Camera comboCamera;

  public GameObject pointsWidget;
  public GameObject bonusPointsWidget;

  private Pooling.PrefabPool pointsPool;
  private Pooling.PrefabPool bonusPointsPool;

  private int pointsPoolCount = 32;
  private int bonusPointsPoolCount = 4;

  private Func<float> getOrthographicSize;
  /// <summary>
  /// Where the pool's resetter parks widgets.
  /// </summary>
  private Vector3 poolOffset = new Vector3(0, -1337, 0);

  public class Settings {
    public Func<float> getOrthographicSize;
  }

  [Inject]
  public Settings Defaults { get; set; }

  [Inject]
  public PauseController PauseController { get; set; }

  public Coroutines Coroutines { get; set; }

  public override void Setup() {
    base.Setup();

    Coroutines = gameObject.AddComponent<Coroutines>();
    Bind<Coroutines>(Coroutines);

    // Without injected Settings, getOrthographicSize stays null and Begin leaves the camera size
    // as it is.
    if (Defaults != null) {
      getOrthographicSize = Defaults.getOrthographicSize;
    }

    pointsPool = MakePool("points-pool", pointsWidget, pointsPoolCount);
    bonusPointsPool = MakePool("bonus-points-pool", bonusPointsWidget, bonusPointsPoolCount);
  }

  public override void Begin() {
    base.Begin();

    if (comboCamera != null && getOrthographicSize != null) {
      comboCamera.orthographicSize = getOrthographicSize();
    }
  }

  private PrefabPool MakePool(string name, GameObject prefab, int size) {
    var holder = new GameObject(name);
    holder.transform.parent = gameObject.transform;
    holder.layer = Layers.GetLayer(Layer.Combos);

    var pool = holder.AddComponent<PrefabPool>();

    if (pool != null) {
      var setup = new PrefabPool.Settings();
      setup.prefab = prefab;
      setup.size = size;
      // The resetter parks each widget at poolOffset and puts it and its children back on the
      // Combos layer.
      setup.resetter = (value) => {
        value.transform.position = poolOffset;

        Utility.SetLayerRecursively(value, Layers.GetLayer(Layer.Combos));
      };

      pool.Setup(setup);
    }

    return pool;
  }

  public void SpawnPoints(PrefabPool pool, Vector3 position, Color color) {
    if (Coroutines != null) {
      Coroutines.Add(DoSpawnPoints(pool, position, color));
    }
  }

  private IEnumerator DoSpawnPoints(PrefabPool pool, Vector3 position, Color color) {
    var go = pool.Allocate();

    // Allocate can give null, and then nothing is shown for that bubble.
    if (go == null) {
      yield break;
    }

    go.transform.parent = transform;
    go.transform.localPosition = position;

    var combo = go.GetComponent<ComboWidget>();

    if (combo != null) {
      // The widget goes back to the pool only after its animation has finished.
      yield return combo.Animate(PauseController, color);
    }

    pool.Reclaim(go);
  }

  /// <summary>
  /// Maps a viewport point (0 to 1 on each axis) to this object's local space at z 0; for example,
  /// (0.5, 0.5) lands at the centre of the combo camera's view. Without a camera, every widget
  /// spawns at the local origin.
  /// </summary>
  private Vector3 AdjustPosition(Vector3 position) {
    var result = Vector3.zero;

    if (comboCamera != null) {
      result = new Vector3(position.x, position.y, 0);
      result = comboCamera.ViewportToWorldPoint(result);
      result = transform.InverseTransformPoint(result);
      result.z = 0;
    }

    return result;
  }

  [Message]
  public void OnBubblePointsAwarded(BubblePointsAwardedMessage message) {
    // Each message uses one pool for all of its bubbles.
    PrefabPool pool = message.bonus ? bonusPointsPool : pointsPool;

    foreach (var entry in message.bubblePoints) {
      SpawnPoints(pool, AdjustPosition(entry.viewportPosition), entry.bubble.PointsColor);
    }
  }
}

}
