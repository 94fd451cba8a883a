/*
 * Global switches kept as static fields. They are not const, so any code may change them at
 * runtime.
 */
using UnityEngine;

namespace TeltaBex
{
	public class DndConfig
	{
		public static bool IS_TRANSPARENT_WINDOW = false;
		public static bool IS_DUNGEON_AND_DRAGONS = true;
		public static bool APP_QUITTING = false;
		public static bool IS_ANALYTICS = true;
		public static bool IS_THIRD_PARTY_STREAMING = false;
	}
}
