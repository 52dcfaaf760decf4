/*
 * Places this UI object over a world point by mapping it through viewport space from the game
 * camera to the UI camera, once on Refresh and again each late update.
 */
using System;
using UnityEngine;

namespace DragonPop {
	/// <summary>
	/// Keeps a UI object over a world position seen by the game camera.
	/// </summary>
	public class FollowObject : MonoBehaviour {
		public class Settings {
			public Func<Vector3?> getPosition;
			public Camera gameCamera;
			public Camera uiCamera;
		}

		Settings settings;

		public void Refresh(Settings settings) {
			this.settings = settings;
			Follow();
		}

		public void LateUpdate() {
			Follow();
		}

		void Follow() {
			// If any setting is missing or getPosition returns null, the object stays where it
			// last was.
			if (settings == null || settings.getPosition == null || settings.gameCamera == null || settings.uiCamera == null) {
				return;
			}

			Vector3? position = settings.getPosition();
			if (position.HasValue) {
				Vector3 viewport = settings.gameCamera.WorldToViewportPoint(position.Value);
				Vector3 world = settings.uiCamera.ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, 0f));
				// The object keeps its own z, so its depth is unchanged.
				transform.position = new Vector3(world.x, world.y, transform.position.z);
			}
		}
	}
}
