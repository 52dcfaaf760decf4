using UnityEngine;
using System.Collections;

using Larva;

namespace DragonPop {

  /// <summary>
  /// Modal that shows the client version, a privacy policy button and a credits panel that scrolls
  /// once by itself after a short pause. Setup wires the buttons, fills the version label and
  /// starts the scroll coroutine through the injected Coroutines. Dragging the scroll view or
  /// destroying the view kills that coroutine. OK and close both close the modal, recording Ok or
  /// Cancel as the result.
  /// </summary>
  public class AboutView : ModalView {

    // serialized
    public UIButton privacyPolicyButton;
    public UIButton okButton;
    public UIButton closeButton;

    public UILabel versionLabel;

    public UIPanel panel;
    public UIScrollView scrollView;

    // transient
    public IRoutine creditsRoutine;

    [Inject]
    public Coroutines Coroutines {
      get;
      set;
    }

    public override void Setup() {
      base.Setup();

      if (privacyPolicyButton != null) {
        privacyPolicyButton.onClick.Add(new EventDelegate(OnPrivacyPolicyClicked));
      }

      if (okButton != null) {
        okButton.onClick.Add(new EventDelegate(OnOkClicked));
      }

      if (closeButton != null) {
        closeButton.onClick.Add(new EventDelegate(OnCloseClicked));
      }

      if (versionLabel != null) {
        versionLabel.text = string.Format("DragonVale Pop v. {0}", Version.ClientVersion);
      }

      if (scrollView != null) {
        // A user drag stops the automatic scroll so the two motions do not fight over the panel
        // position.
        scrollView.onDragStarted = () => { StopCredits(); };
      }

      // Speed is in units per second, which DoScrollCredits turns into a duration.
      ScrollCredits(200f);
    }

    public override void OnDestroy() {
      StopCredits();

      base.OnDestroy();
    }

    private void StopCredits() {
      if (creditsRoutine != null) {
        creditsRoutine.Kill();
        // Clearing the field after Kill lets both the drag handler and OnDestroy call StopCredits,
        // in either order, without killing the routine twice.
        creditsRoutine = null;
      }
    }

    private void ScrollCredits(float speed) {
      if (this.Coroutines != null) {
        // Without injected Coroutines no scroll starts and creditsRoutine stays null.
        creditsRoutine = this.Coroutines.Add(DoScrollCredits(speed));
      }
    }

    private IEnumerator DoScrollCredits(float speed) {
      // fail
      if (panel == null || scrollView == null) { yield break; }

      yield return new WaitForTime(0.6f);

      // Distance to travel is the absolute difference between content height and visible panel
      // height. Example: bounds 1400 and panel 600 give 800, so at speed 200 the scroll lasts 4
      // seconds.
      float height = Mathf.Abs(scrollView.bounds.size.y - panel.height);
      float delay = height * (1f / speed);
      float timer = 0f;

      // The starting clip offset is captured so every position is applied relative to it.
      float offset = panel.clipOffset.y;

      // Moving the panel up by value while moving its clip offset down by the same amount keeps
      // the clipped window fixed on screen while the content slides.
      System.Action<float> positionCredits = (value) => {
        panel.clipOffset = new Vector2(0f, -value + offset);
        panel.transform.localPosition = new Vector3(0f, value - offset, 0f);
      };

      while (timer < delay) {
        positionCredits(Mathf.Lerp(0f, height, timer / delay));
        timer += Time.deltaTime;
        yield return null;
      }

      // The loop exits with timer just past delay, so this final call lands exactly on the full
      // height.
      positionCredits(height);
    }

    private void OnPrivacyPolicyClicked() {
      if (Build.PrivacyPolicyUrl != null) {
        Application.OpenURL(Build.PrivacyPolicyUrl);
      }
    }

    private void OnOkClicked() {
      result = ModalResult.Ok;

      Close();
    }

    private void OnCloseClicked() {
      result = ModalResult.Cancel;

      Close();
    }

  }

}
