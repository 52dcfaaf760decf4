using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Larva;
using Messages;

using DragonPop.Input;

namespace DragonPop {

  /// <summary>
  /// Base for a screen's root object. MapBindings finds the scene and NGUI cameras among the
  /// children, adds a Coroutines component and binds it and this root for injection. ShowModal
  /// stacks modals. Each one gets an overlay panel and the modal prefab at rising NGUI depths,
  /// animates in, waits until the modal reports Closed, animates out and is destroyed. While
  /// animations run, the transitioning flag and BlockInput keep input off and refuse new modals.
  /// </summary>
  public class RootView : View {

    // private transient
    private const int startingDepth = 32;

    // serialized
    public Transform overlay;

    // transient
    [Inject]
    public InputController InputController {
      get;
      set;
    }

    [Inject]
    public PauseController PauseController {
      get;
      set;
    }

    /// <summary>
    /// Set in MapBindings rather than injected.
    /// </summary>
    public Coroutines Coroutines {
      get;
      set;
    }

    public Camera UICamera {
      get { return uiCamera; }
    }

    public bool Transitioning {
      get { return transitioning; }
    }

    public int ModalsCount {
      get { return modals.Count; }
    }

    // private transient
    private Camera uiCamera;
    private UICamera nguiCamera;
    private bool transitioning = false;
    /// <summary>
    /// Open modals in opening order; the count sets each new modal's depth.
    /// </summary>
    private LinkedList<ModalMetadata> modals = new LinkedList<ModalMetadata>();

    public override void MapBindings() {
      base.MapBindings();

      Injector.Inject(this, this.transform);

      uiCamera = this.gameObject.GetComponentInChildren<Camera>();
      nguiCamera = this.gameObject.GetComponentInChildren<UICamera>();

      // The Coroutines host lives on this root object and is bound, together with the root itself,
      // so other views can have them injected.
      this.Coroutines = this.gameObject.AddComponent<Coroutines>();
      this.Bind<Coroutines>(this.Coroutines);
      this.Bind<RootView>(this);
    }

    /// <summary>
    /// Turns off NGUI event handling and the ViewsHandler input together, and turns them back on
    /// together.
    /// </summary>
    private void BlockInput(bool block) {
      if (nguiCamera != null) {
        nguiCamera.enabled = !block;
      }

      if (InputController != null) {
        ViewsHandler handler = InputController.GetHandlerByType<ViewsHandler>();
        if (handler != null) {
          handler.BlockInput = block;
        }
      }
    }

    /// <summary>
    /// The returned routine has not run yet; it only takes effect when the caller yields it. Its
    /// Modal stays unset if DoShowModal exits early.
    /// </summary>
    public WaitForModal ShowModal(GameObject prefab, object settings) {
      WaitForModal routine = new WaitForModal();

      routine.SetEnumerator(DoShowModal(routine, prefab, settings));

      return routine;
    }

    private IEnumerator DoShowModal(WaitForModal routine, GameObject prefab, object settings) {
      // New modals are refused only while another is animating in or out. While a modal sits
      // waiting for the user, transitioning is false, so a second modal can stack on top.
      if (transitioning || prefab == null || nguiCamera == null) { yield break; }
      transitioning = true;
      BlockInput(true);

      if (settings != null) {
        // Bound by runtime type so the modal's injected Settings property, such as
        // BuyBubblesView.Settings, receives it.
        Bind(settings.GetType(), settings);
      }

      // Each open modal takes 64 depths for its overlay and its view. Example: the first modal
      // uses 32 and 33, the second 96 and 97.
      int depth = startingDepth + (modals.Count * 64); // startingDepth + (2 panels * 32)

      GameObject _overlay = CreatePanel(this.overlay, depth);
      GameObject _view = CreatePanel(prefab, depth + 1);

      IAnimatedView overlay = _overlay.GetInterface<IAnimatedView>();
      IModalView view = _view.GetInterface<IModalView>();

      // fail
      if (overlay == null || view == null) {
        Destroy(_overlay);
        Destroy(_view);

        BlockInput(false);
        transitioning = false;
        yield break;
      }

      routine.Modal = view;

      ModalMetadata metadata = new ModalMetadata();
      metadata.overlay = _overlay;
      metadata.modal = _view;
      modals.AddLast(metadata);

      // Every modal raises the pause count and lowers it after its out animation, so the game
      // stays paused until the last stacked modal closes.
      if (PauseController != null) {
        PauseController.Increment();
      }

      // show screen
      {
        List<IRoutine> routines = new List<IRoutine>();
        routines.Add(new MethodRoutine(overlay.AnimateIn()));
        routines.Add(new MethodRoutine(view.AnimateIn()));
        yield return new WaitForSplit(routines);
      }

      // Input stays on while the modal waits for the user to close it.
      BlockInput(false);
      transitioning = false;

      // wait for view
      while (!view.Closed) { yield return null; }

      // hide screen
      transitioning = true;
      BlockInput(true);

      {
        List<IRoutine> routines = new List<IRoutine>();
        routines.Add(new MethodRoutine(overlay.AnimateOut()));
        routines.Add(new MethodRoutine(view.AnimateOut()));
        yield return new WaitForSplit(routines);
      }

      if (PauseController != null) {
        PauseController.Decrement();
      }

      DestroyPanel(metadata.overlay);
      DestroyPanel(metadata.modal);
      // Removes the last entry, which is this modal when modals close in the reverse of their
      // opening order.
      modals.RemoveLast();

      BlockInput(false);
      transitioning = false;
    }

    private GameObject CreatePanel(Object prefab, int depth) {
      // The instance is reset to the root's origin, rotation and scale under this root.
      GameObject go = Loader.InstantiatePrefab(prefab, this.transform, this.gameObject.layer, false);

      // fail
      if (go == null) { return null; }

      Transform t = go.transform;
      t.localPosition = Vector3.zero;
      t.localRotation = Quaternion.identity;
      t.localScale = Vector3.one;

      UIPanel panel = go.GetComponent<UIPanel>();
      if (panel != null) {
        panel.depth = depth;

        UIPanel[] panels = go.GetComponentsInChildren<UIPanel>();
        foreach (UIPanel child in panels) {
          if (child != panel) {
            // Nested panels are shifted by the same depth, which keeps their order relative to the
            // root panel. Example: a child at 2 under a view at 33 moves to 35.
            child.depth += depth;
          }
        }
      }

      // Started only after the depths are set.
      Loader.StartPrefab(go);

      return go;
    }

    private void DestroyPanel(GameObject go) {
      if (go != null) {
        Destroy(go);
      }
    }

    public class ModalMetadata {
      public GameObject overlay;
      public GameObject modal;
    }
  }

}
