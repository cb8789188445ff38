// Stand-in for UnityEngine's Time, Application, Screen, Debug and LayerMask (Unity can't run
// here): only what the project calls; the Host drives them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Frame time: every host frame lasts 1/30 s.
    /// </summary>
    public static class Time
    {
        public static float deltaTime => 1f / 30;
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// The running player, as the Host sets it up.
    /// </summary>
    public static class Application
    {
        public static bool isEditor => false;
        public static RuntimePlatform platform => Host.Platform;

        /// <summary>
        /// Sets <see cref="Host.QuitRequested"/>; the host then stops.
        /// </summary>
        public static void Quit()
        {
            Host.QuitRequested = true;
        }
    }

    /// <summary>
    /// Players the project checks for, with Unity's values.
    /// </summary>
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
    }

    /// <summary>
    /// The screen the host pretends to have, in pixels.
    /// </summary>
    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
    }

    /// <summary>
    /// Logs to <see cref="Host.Output"/>; errors get a prefix.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Host.Write(message?.ToString() ?? "Null");
        }

        public static void LogError(object message)
        {
            Host.Write("Error: " + message);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }
    }

    /// <summary>
    /// Layers: Unity's built-in ones plus those given to <see cref="Host.DefineLayer"/>.
    /// </summary>
    public struct LayerMask
    {
        private static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>
        /// The layer's number, or -1 when no layer has that name.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            int index = string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(builtIn, layerName);
            return index >= 0 ? index : Host.layers.GetValueOrDefault(layerName ?? "", -1);
        }
    }
}
