// Stand-in for the engine's analytics service (it keeps nothing) and its GPU readback (the stand-in renders
// nothing, so a readback gives blank pixels of the texture's size).
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled }

    public static class Analytics
    {
        public static bool enabled { get; set; }
        public static bool deviceStatsEnabled { get; set; }
        public static AnalyticsResult CustomEvent(string customEventName) => enabled ? AnalyticsResult.Ok : AnalyticsResult.AnalyticsDisabled;
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) => CustomEvent(customEventName);
    }

    public static class PerformanceReporting
    {
        public static bool enabled { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        internal int width;
        internal int height;
        public bool done => true;
        public bool hasError => false;
        public NativeArray<T> GetData<T>(int layer = 0) where T : struct => new NativeArray<T>(new T[width * height]);
    }

    public static class AsyncGPUReadback
    {
        // Completes in the next frame, as a readback does a few frames later.
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex, TextureFormat dstFormat, Action<AsyncGPUReadbackRequest> callback)
        {
            var request = new AsyncGPUReadbackRequest { width = src.width, height = src.height };
            PlayerLoop.Post(() => callback?.Invoke(request));
            return request;
        }
    }
}

namespace Unity.Collections
{
    public struct NativeArray<T> where T : struct
    {
        readonly T[] items;
        internal NativeArray(T[] items) { this.items = items; }
        public int Length => items?.Length ?? 0;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public T[] ToArray() => (T[])items.Clone();
    }
}
