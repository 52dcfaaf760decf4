using UnityEngine;
using System.Collections.Generic;

namespace DragonPop {
	/// <summary>
	/// One dot a map page; the dot of the page that the map is centred on is lit, the first when
	/// none is.
	/// </summary>
	public class PagerWidget : MonoBehaviour {
		public UICenterOnChild centerOnChild;
		public List<GameObject> pages = new List<GameObject>();
		public List<UISprite> dots = new List<UISprite>();

		public void Refresh() {
			GameObject centered = centerOnChild == null ? null : centerOnChild.centeredObject;
			int page = Mathf.Max(0, pages.IndexOf(centered));

			for (int i = 0, length = dots.Count; i < length; ++i) {
				if (dots[i] != null) {
					dots[i].gameObject.SetActive(i == page);
				}
			}
		}
	}
}
