using UnityEngine;

using Larva;

namespace DragonPop {
  /// <summary>
  /// Modal that confirms a lives purchase. Setup copies the injected Settings gems, lives and cost
  /// into labels, skipping all three when no Settings is bound. It wires OK and cancel to close
  /// with an Ok or Cancel result for the opener to read.
  /// </summary>
  public class BuyLivesView : ModalView {

    public class Settings {
      public int gems;
      public int lives;
      public int cost;
    }

    // serialized
    public UIButton okButton;
    public UIButton cancelButton;
    public UILabel gemsLabel;
    public UILabel livesLabel;
    public UILabel costLabel;

    /// <summary>
    /// Filled from the settings object handed to RootView.ShowModal, which binds it by runtime
    /// type.
    /// </summary>
    [Inject]
    public Settings Defaults {
      get;
      set;
    }

    public override void Setup() {
      base.Setup();

      if (Defaults != null) {
        if (gemsLabel != null) {
          gemsLabel.text = Defaults.gems.ToString();
        }

        if (livesLabel != null) {
          livesLabel.text = Defaults.lives.ToString();
        }

        if (costLabel != null) {
          costLabel.text = Defaults.cost.ToString();
        }
      }

      if (okButton != null) {
        okButton.onClick.Add(new EventDelegate(OnOkClicked));
      }

      if (cancelButton != null) {
        cancelButton.onClick.Add(new EventDelegate(OnCancelClicked));
      }
    }

    private void OnOkClicked() {
      result = ModalResult.Ok;

      Close();
    }

    private void OnCancelClicked() {
      result = ModalResult.Cancel;

      Close();
    }

  }

}
