// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUILayout): records what is drawn; the host clicks buttons by text.
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIContent
	{
		public string text;
		/// <summary>
		/// The tooltip is dropped in this stub, while Unity keeps it in GUIContent.tooltip.
		/// </summary>
		public GUIContent(string text, string tooltip) { this.text = text; }
	}

	public sealed class GUILayoutOption { }

	public static class GUI
	{
		public delegate void WindowFunction(int id);
		internal static List<string> _texts = new List<string>(), _last = new List<string>();
		internal static string _click;

		public static Color contentColor { get; set; }
		public static bool enabled { get; set; } = true;

		// Records a drawn text; a button with the clicked text returns true once (if enabled).
		internal static bool Draw(string text, bool button)
		{
			_texts.Add(text);
			if (!button || !enabled || _click != text) return false;
			_click = null;
			return true;
		}
		internal static void Begin()
		{
			_texts = new List<string>();
			enabled = true;
		}
		internal static void End()
		{
			_last = _texts;
			_click = null;
		}
		internal static void Reset()
		{
			_texts = new List<string>();
			_last = new List<string>();
			_click = null;
		}
	}

	public static class GUILayout
	{
		public static Rect Window(int id, Rect clientRect, GUI.WindowFunction func, string text)
		{
			GUI.Draw(text, false);
			func(id);
			return clientRect;
		}
		public static void BeginVertical(string style) { }
		public static void EndVertical() { }
		public static void BeginHorizontal() { }
		public static void EndHorizontal() { }
		/// <summary>
		/// The scroll position comes back unchanged here, while Unity returns it as moved by the
		/// user.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void Label(string text) { GUI.Draw(text, false); }
		public static bool Button(GUIContent content) { return GUI.Draw(content.text, true); }
		public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) { return GUI.Draw(content.text, true) ? !value : value; }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
	}
}
