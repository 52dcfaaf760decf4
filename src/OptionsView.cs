/*
 * Options modal that binds the music and sound sliders to audio state. At setup it loads the
 * current volumes by message, and on each slider change it sends a volume-changed message. It
 * saves user data whenever it closes, and the about button opens a nested modal through the
 * injected Coroutines.
 */
using UnityEngine;
using System.Collections;

namespace DragonPop {
	public class OptionsView : ModalView {
		public class Settings {
			public string title;
			public string quit;
		}
		
		[Larva.Inject]
		public Settings Defaults {
			get; set;
		}

		[Larva.Inject]
		public Coroutines Coroutines {
			get; set;
		}

		[Larva.Inject]
		public UserdataController UserdataController {
			get; set;
		}

		public UIButton quitButton;
		public UIButton closeButton;
		public UILabel titleLabel;
		public UILabel quitLabel;
		public UISlider musicSlider;
		public UISlider soundSlider;
		public UIButton aboutButton;
		public GameObject aboutView;

		public override void Setup() {
			base.Setup();

			if (Defaults != null) {
				if (titleLabel != null) {
					titleLabel.text = Defaults.title;
				}

				if (quitLabel != null) {
					quitLabel.text = Defaults.quit;
				}
			}

			if (quitButton != null) {
				quitButton.onClick.Add(new EventDelegate(OnQuitClicked));
			}
			
			if (closeButton != null) {
				closeButton.onClick.Add(new EventDelegate(OnCloseClicked));
			}

			if (musicSlider != null) {
				musicSlider.onChange.Add(new EventDelegate(OnMusicVolumeChanged));
			}

			if (soundSlider != null) {
				soundSlider.onChange.Add(new EventDelegate(OnSoundVolumeChanged));
			}

			if (aboutButton != null) {
				aboutButton.onClick.Add(new EventDelegate(OnAboutClicked));
			}

			RefreshAudioSliders();
		}

		void RefreshAudioSliders() {
			// Both sliders must be assigned, or neither is initialised.
			if (musicSlider == null || soundSlider == null) {
				return;
			}

			GetAudioStateMessage getAudioStateMessage = new GetAudioStateMessage();
			SendMessage(getAudioStateMessage);
			// The volumes come from the message object after SendMessage returns.
			musicSlider.value = getAudioStateMessage.state.musicVolume;
			soundSlider.value = getAudioStateMessage.state.soundVolume;
		}

		public override void Close() {
			// Saving here covers both quit and close, since each handler ends in Close.
			if (UserdataController != null) {
				UserdataController.Save();
			}

			// Base Close runs after the save, so the closed flag is raised last.
			base.Close();
		}

		void OnQuitClicked() {
			// Quit is recorded as Ok; MainView does not read the result.
			result = ModalResult.Ok;
			Close();
		}
		
		void OnCloseClicked() {
			result = ModalResult.Cancel;
			Close();
		}

		void OnMusicVolumeChanged() {
			if (musicSlider != null) {
				// Sent on each change, carrying the slider's current value.
				SendMessage(new MusicVolumeChangedMessage(musicSlider.value));
			}
		}

		void OnSoundVolumeChanged() {
			if (soundSlider != null) {
				SendMessage(new SoundVolumeChangedMessage(soundSlider.value));
			}
		}

		void OnAboutClicked() {
			// Without injected Coroutines the about button does nothing.
			if (Coroutines != null) {
				Coroutines.Add(About());
			}
		}

		IEnumerator About() {
			WaitForModal waitForModal = ShowModal(aboutView, null);
			yield return waitForModal;
		}
	}
}
