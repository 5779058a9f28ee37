/*
 * Builds a fresh GUIStyle carrying a Text component's font, font size, font style and alignment.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Utils
{
    public static class UI
    {
		public static GUIStyle cloneGUIStyleObject(Text text) {
			return new GUIStyle() {
				font = text.font,
				fontSize = text.fontSize,
				fontStyle = text.fontStyle,
				alignment = text.alignment
			};
		}
    }
}
