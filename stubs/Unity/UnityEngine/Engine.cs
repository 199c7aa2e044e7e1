// Stand-in for the Unity engine's player loop, the one stand-in-only class: the host (the example or a test)
// calls Engine.Step in place of Unity's frames. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Engine
    {
        internal static int s_Frame;
        internal static List<Coroutine> s_Coroutines = new List<Coroutine>();

        // One frame: time advances, Start once and then Update on active, enabled behaviours, then coroutines resume
        public static void Step(float deltaTime)
        {
            s_Frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;

            List<Behaviour> behaviours = GameObject.s_Live.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.m_Components.OfType<Behaviour>()).ToList();
            foreach (Behaviour behaviour in behaviours.Where(b => !b.m_Started))
            {
                if (behaviour != null && behaviour.enabled)
                {
                    behaviour.m_Started = true;
                    Send(behaviour, "Start");
                }
            }
            foreach (Behaviour behaviour in behaviours)
            {
                if (behaviour != null && behaviour.enabled && behaviour.m_Started)
                {
                    Send(behaviour, "Update");
                }
            }

            foreach (Coroutine coroutine in s_Coroutines.ToList())
            {
                // Coroutines of a deactivated object keep resuming here; Unity stops a
                // GameObject's coroutines when it is deactivated. Here a destroyed owner or
                // StopCoroutine ends them early.
                if (!coroutine.m_Done && coroutine.m_Owner != null && coroutine.m_Frame < s_Frame
                    && (coroutine.m_Wait == null || coroutine.m_Wait()))
                {
                    coroutine.Advance();
                }
            }
            s_Coroutines.RemoveAll(c => c.m_Done || c.m_Owner == null);
        }

        // Destroys every object of the scene and sets the time back, so that a host can start anew
        public static void Reset()
        {
            foreach (GameObject gameObject in GameObject.s_Live.ToList())
            {
                if (gameObject != null && gameObject.transform.parent == null)
                {
                    Object.Destroy(gameObject);
                }
            }
            s_Coroutines.Clear();
            Time.time = 0;
        }

        // Calls the most derived method of that name, private or not, as Unity finds its messages
        internal static void Send(object target, string methodName, params object[] args)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(target, args);
                    }
                    catch (TargetInvocationException exception)
                    {
                        // An exception from a message leaves Step or SendMessage at once, skipping
                        // the remaining behaviours; Unity logs an exception thrown by a script's
                        // message and goes on with the others.
                        ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                    }
                    return;
                }
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal int m_Frame;
        internal Func<bool> m_Wait;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }

        // Runs to the next yield; a nested IEnumerator runs to its end before the outer one goes on
        internal void Advance()
        {
            m_Frame = Engine.s_Frame;
            m_Wait = null;
            while (m_Stack.Count > 0)
            {
                IEnumerator top = m_Stack.Peek();
                if (!top.MoveNext())
                {
                    m_Stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    m_Stack.Push(nested);
                    continue;
                }
                if (top.Current is WaitForSeconds waitForSeconds)
                {
                    float end = Time.time + waitForSeconds.m_Seconds;
                    m_Wait = () => Time.time >= end;
                }
                else if (top.Current is WaitUntil waitUntil)
                {
                    m_Wait = waitUntil.m_Predicate;
                }
                return;
            }
            m_Done = true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitUntil : YieldInstruction
    {
        internal Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }
}
