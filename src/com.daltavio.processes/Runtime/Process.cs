/*
 * A named task whose ProcessFunc coroutine runs on one runner object shared by all processes. Run
 * steps ProcessFunc and each IEnumerator it yields, innermost first, passing other yielded values
 * on to the runner; an exception at any level is logged and ends the whole process with Failure,
 * otherwise it ends with Success. Status returns to Finished before onFinished fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Daltavio.Processes
{
    public class Process
    {
        public enum ProcessStatus
        {
            Finished,
            Running,
            Success,
            Failure
        }

        private static ProcessRunner s_Runner;

        private string m_Name;
        private ProcessStatus m_Status = ProcessStatus.Finished;

        public event Action<ProcessStatus> onFinished;

        public ProcessStatus Status { get { return m_Status; } }

        public Process(string name)
        {
            m_Name = name;
        }

        public void Start()
        {
            // A destroyed runner compares equal to null under Unity's object comparison, so a new
            // one is made then.
            if (s_Runner == null)
            {
                s_Runner = new GameObject("ProcessRunner").AddComponent<ProcessRunner>();
            }

            m_Status = ProcessStatus.Running;
            s_Runner.StartCoroutine(Run());
        }

        protected virtual IEnumerator ProcessFunc()
        {
            yield break;
        }

        // Runs ProcessFunc and the enumerators it nests, so that an exception in any of them ends the process
        private IEnumerator Run()
        {
            Stack<IEnumerator> enumerators = new Stack<IEnumerator>();
            enumerators.Push(ProcessFunc());
            ProcessStatus result = ProcessStatus.Success;

            while (enumerators.Count > 0)
            {
                object current;
                // C# allows no yield return inside a try that has a catch, so only the step and
                // the read of Current are guarded, and the yield comes after.
                try
                {
                    if (!enumerators.Peek().MoveNext())
                    {
                        // A finished nested enumerator is popped and its parent resumes at once,
                        // in the same frame.
                        enumerators.Pop();
                        continue;
                    }
                    current = enumerators.Peek().Current;
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    result = ProcessStatus.Failure;
                    break;
                }

                if (current is IEnumerator nested)
                {
                    enumerators.Push(nested);
                }
                else
                {
                    yield return current;
                }
            }

            m_Status = ProcessStatus.Finished;
            onFinished?.Invoke(result);
        }

        private class ProcessRunner : MonoBehaviour
        {
        }
    }
}
