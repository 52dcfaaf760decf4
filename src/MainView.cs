/*
 * Title screen wiring. Play moves to the map meta scene for the first habitat, options opens an
 * options modal in a coroutine, and privacy opens an external URL when one is set.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

namespace DragonPop {
	public class MainView : DragonPopView {
		public class Settings {

		}

		[Larva.Inject]
		public Settings Defaults {
			get; set;
		}

		[Larva.Inject]
		public LevelController LevelController {
			get; set;
		}

		public GameObject optionsView;

		[Data(typeof(MetaSceneData))]
		public string mapMetaScene;

		public UIButton playButton;
		public UIButton privacyPolicyButton;
		public UIButton optionsButton;

		public override void Setup() {
			base.Setup();

			if (playButton != null) {
				playButton.onClick.Add(new EventDelegate(OnPlayClicked));
			}

			if (privacyPolicyButton != null) {
				privacyPolicyButton.onClick.Add(new EventDelegate(OnPrivacyPolicyClicked));
			}

			if (optionsButton != null) {
				optionsButton.onClick.Add(new EventDelegate(OnOptionsClicked));
			}
		}

		void OnPlayClicked() {
			TransitionToMap();
		}

		void OnPrivacyPolicyClicked() {
			if (Build.PrivacyPolicyUrl != null) {
				Application.OpenURL(Build.PrivacyPolicyUrl);
			}
		}

		void OnOptionsClicked() {
			if (Coroutines != null) {
				// Without injected Coroutines the options button does nothing.
				Coroutines.Add(OnOptions());
			}
		}

		IEnumerator OnOptions() {
			OptionsView.Settings settings = new OptionsView.Settings();
			settings.title = "OPTIONS";
			settings.quit = "OK";

			// Nothing is read back from the options modal after it is awaited.
			WaitForModal routine = ShowModal(optionsView, settings);
			yield return routine;
		}

		void TransitionToMap() {
			if (LevelController == null) {
				return;
			}

			List<string> habitatNames = LevelController.GetHabitatNames();
			// With no habitats the play button does nothing. Otherwise the first name returned
			// seeds MapView.Settings.
			if (habitatNames.Count <= 0) {
				return;
			}

			MapView.Settings mapSettings = new MapView.Settings();
			mapSettings.habitatName = habitatNames[0];

			TransitionToMetaScene(mapMetaScene, mapSettings);
		}
	}
}
