/*
 * Base for modal dialogs. Setup attaches a ButtonClick to each child button lacking one, and Close
 * only raises the flag exposed through Closed. Subclasses record a ModalResult before closing, and
 * nested modals are shown through the nearest RootView up the hierarchy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace DragonPop {
	public class ModalView : View, IModalView {

		private static readonly float animationDelay = 0.3f;
		public static float AnimationDelay {
			get { return animationDelay; }
		}

		public Tweens animateIn;
		public Tweens animateOut;

		bool closed;

		/// <summary>
		/// Stays Unknown until a subclass assigns it; the subclasses here do so just before calling
		/// Close.
		/// </summary>
		protected ModalResult result = ModalResult.Unknown;

		public bool Closed {
			get { return closed; }
		}

		public ModalResult Result {
			get { return result; }
		}

		public override void Setup () {
			base.Setup();

			// GetComponentsInChildren includes this object itself, so a button on the modal root
			// also gets a ButtonClick.
			UIButton[] buttons = gameObject.GetComponentsInChildren<UIButton>();
			foreach (UIButton button in buttons) {
				ButtonClick buttonClick = button.gameObject.GetComponent<ButtonClick>();
				if (buttonClick == null) {
					button.gameObject.AddComponent<ButtonClick>();
				}
			}
		}

		public virtual void Close() {
			closed = true;
		}

		public virtual IEnumerator AnimateIn() {
			if (animateIn != null) {
				animateIn.Play(this.gameObject);
			}
			// The tween plays alongside the panel fade, which lasts AnimationDelay, that is 0.3.
			yield return Actions.FadeIn(GetComponent<UIPanel>(), AnimationDelay);
		}

		public virtual IEnumerator AnimateOut() {
			if (animateOut != null) {
				animateOut.Play(this.gameObject);
			}
			yield return Actions.FadeOut(GetComponent<UIPanel>(), AnimationDelay);
		}

		public RootView GetRoot() {
			Transform t = transform;
			// The walk starts at this object's own transform, so a RootView on the modal itself is
			// found first.
			while (t != null) {
				RootView rootView = t.GetComponent<RootView>();
				if (rootView != null) {
					return rootView;
				}
				t = t.parent;
			}

			return null;
		}

		public WaitForModal ShowModal(GameObject prefab, object settings) {
			RootView rootView = GetRoot();
			if (rootView != null) {
				return rootView.ShowModal(prefab, settings);
			}

			return null;
		}
	}
}
