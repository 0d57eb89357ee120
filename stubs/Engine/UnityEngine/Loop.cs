// Stand-in for the engine: time, the application, the log, coroutines and yield instructions, and
// EngineLoop, the host's frame loop that the examples drive (Start, FixedUpdate, Update, coroutines, LateUpdate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Only EngineLoop.Frame sets this. Unlike Unity, inside FixedUpdate it keeps the last
        /// frame's value instead of returning fixedDeltaTime.
        /// </summary>
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        public static bool isPlaying { get; set; } = true;
        /// <summary>
        /// This is always false, even when the stub runs inside an editor.
        /// </summary>
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;
        public static string persistentDataPath => EngineLoop.DataPath;
        public static bool quitRequested { get; private set; }

        // The operating system's handler is the host's: this prints the address it is asked to open.
        public static void OpenURL(string url) => Console.WriteLine($"[Application] OpenURL {url}");

        public static void Quit()
        {
            quitRequested = true;
            Console.WriteLine("[Application] Quit");
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void Log(object message, Object context) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine($"Warning: {message}");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.WriteLine($"Error: {message}");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Console.WriteLine($"Exception: {exception}");
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>
    /// The stub's Coroutine treats this like yield return null. The routine resumes in the next
    /// frame's coroutine pass, where Unity would resume it at the end of the current frame.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_WaitUntil;
        public WaitForSecondsRealtime(float time) { waitTime = time; m_WaitUntil = Time.unscaledTime + time; }
        public float waitTime { get; set; }
        public override bool keepWaiting => Time.unscaledTime < m_WaitUntil;
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour m_Owner;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        float m_ResumeAt = float.NegativeInfinity;
        Coroutine m_WaitingFor;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }

        // Runs the routine until its next yield; a finished routine is dropped from its owner.
        internal void MoveNext()
        {
            if (done) return;
            if (Time.time < m_ResumeAt || (m_WaitingFor != null && !m_WaitingFor.done)) return;
            m_WaitingFor = null;
            while (m_Stack.Count > 0)
            {
                var top = m_Stack.Peek();
                if (!top.MoveNext())
                {
                    m_Stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds wait:
                        m_ResumeAt = Time.time + wait.m_Seconds;
                        return;
                    case Coroutine other:
                        m_WaitingFor = other;
                        return;
                    case IEnumerator nested:
                        m_Stack.Push(nested);
                        // A custom instruction that is already done lets the routine go on in the same frame.
                        if (nested is CustomYieldInstruction) return;
                        continue;
                    default:
                        return;
                }
            }
            done = true;
            m_Owner.m_Coroutines.Remove(this);
        }
    }

    /// <summary>
    /// The host's frame loop (not an engine API): the examples call it to run frames as the engine's player loop would.
    /// </summary>
    public static class EngineLoop
    {
        public static string DataPath = System.IO.Path.Combine(AppContext.BaseDirectory, "engine-data");

        static IEnumerable<MonoBehaviour> Active() =>
            Object.s_Live.OfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled).ToList();

        static void Send(string message)
        {
            foreach (var b in Active())
                if (b.isActiveAndEnabled) Lifecycle.Invoke(b, message);
        }

        static void RunStarts()
        {
            foreach (var b in Active())
            {
                if (b.m_Started || !b.isActiveAndEnabled) continue;
                b.m_Started = true;
                Lifecycle.Invoke(b, "Start");
            }
        }

        /// <summary>One fixed step: Start for new behaviours, FixedUpdate, then the physics worlds' step.</summary>
        public static void FixedStep()
        {
            RunStarts();
            Time.fixedTime += Time.fixedDeltaTime;
            Send("FixedUpdate");
            LowLevelPhysics2D.PhysicsWorld.SimulateAll(Time.fixedDeltaTime);
        }

        /// <summary>One frame: Start for new behaviours, Update, the coroutines, then LateUpdate.</summary>
        public static void Frame(float unscaledDeltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = unscaledDeltaTime;
            Time.deltaTime = unscaledDeltaTime * Time.timeScale;
            Time.unscaledTime += unscaledDeltaTime;
            Time.time += Time.deltaTime;
            RunStarts();
            Send("Update");
            foreach (var b in Active())
                foreach (var c in b.m_Coroutines.ToArray())
                    if (b.isActiveAndEnabled) c.MoveNext();
            Send("LateUpdate");
        }

        /// <summary>Runs frames, each with a fixed step, until the count is reached or the application quits.</summary>
        public static void Run(int frames, float unscaledDeltaTime = 1f / 60f)
        {
            for (int i = 0; i < frames && !Application.quitRequested; i++)
            {
                // The stub runs exactly one fixed step per frame, whatever the delta or timeScale;
                // Unity runs as many as fit the elapsed time. At the default 1/60 frames and a
                // 0.02 step, 60 frames leave time at 1.0 and fixedTime at 1.2.
                FixedStep();
                Frame(unscaledDeltaTime);
            }
        }
    }
}
