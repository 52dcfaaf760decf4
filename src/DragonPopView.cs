using UnityEngine;
using System.Collections.Generic;

using Larva;

namespace DragonPop {
  /// <summary>
  /// Root view for the game's screens. Setup gives every child UIButton a ButtonClick component if
  /// it lacks one. The two TransitionToMetaScene overloads look up MetaSceneData by name and pass
  /// it on with the settings to MetaSceneController. They do nothing if either controller is
  /// missing or the name is not found.
  /// </summary>
  public class DragonPopView : RootView {

    [Inject]
    public MetaSceneController MetaSceneController {
      get;
      set;
    }

    [Inject]
    public DataController DataController {
      get;
      set;
    }

    public override void Setup() {
      base.Setup();

      // ensure all buttons have a ButtonClick script
      UIButton[] buttons = gameObject.GetComponentsInChildren<UIButton>();
      foreach (UIButton button in buttons) {
        ButtonClick script = button.gameObject.GetComponent<ButtonClick>();
        if (script == null) {
          button.gameObject.AddComponent<ButtonClick>();
        }
      }
    }

    public void TransitionToMetaScene(string metascene, object settings) {
      if (MetaSceneController != null && DataController != null) {
        MetaSceneData metaSceneData = DataController.Get<MetaSceneData>(metascene);
        if (metaSceneData != null) {
          MetaSceneController.TransitionToMetaScene(metaSceneData, settings);
        }
      }
    }

    /// <summary>
    /// This overload forwards the whole list to the matching MetaSceneController overload.
    /// </summary>
    public void TransitionToMetaScene(string metascene, List<object> settings) {
      if (MetaSceneController != null && DataController != null) {
        MetaSceneData metaSceneData = DataController.Get<MetaSceneData>(metascene);
        if (metaSceneData != null) {
          MetaSceneController.TransitionToMetaScene(metaSceneData, settings);
        }
      }
    }

  }

}
