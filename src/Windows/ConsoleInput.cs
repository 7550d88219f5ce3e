using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace Windows
{
    /// <summary>
    /// Reads the lines typed in the console on a background thread, so the frame loop never waits,
    /// and raises each one from Update.
    /// </summary>
    public class ConsoleInput
    {
        public event Action<string> OnInputText;

        private readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        private Thread reader;

        public void Update()
        {
            if (reader == null)
            {
                reader = new Thread(ReadLines) { IsBackground = true, Name = "ConsoleInput" };
                reader.Start();
            }
            string line;
            while (lines.TryDequeue(out line))
            {
                if (OnInputText != null && line.Trim().Length > 0)
                {
                    OnInputText(line.Trim());
                }
            }
        }

        private void ReadLines()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Enqueue(line);
            }
        }

        /// <summary>
        /// Calls the public method of target whose name is the line's first word, in any case, with
        /// the words that follow as its arguments (a method taking string[] gets all the words, a last
        /// string parameter takes the rest of the line). Returns false when no method fits.
        /// </summary>
        public static bool Call(object target, string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (MethodInfo m in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!string.Equals(m.Name, words[0], StringComparison.OrdinalIgnoreCase))
                    continue;
                ParameterInfo[] p = m.GetParameters();
                object[] args = new object[p.Length];
                if (p.Length == 1 && p[0].ParameterType == typeof(string[]))
                {
                    args[0] = words;
                }
                else
                {
                    if (words.Length - 1 < p.Length || (words.Length - 1 > p.Length && (p.Length == 0 || p[p.Length - 1].ParameterType != typeof(string))))
                        continue;
                    try
                    {
                        for (int i = 0; i < p.Length; i++)
                        {
                            string word = i == p.Length - 1 ? string.Join(" ", words, i + 1, words.Length - 1 - i) : words[i + 1];
                            args[i] = Convert.ChangeType(word, p[i].ParameterType);
                        }
                    }
                    catch (FormatException)
                    {
                        continue;
                    }
                }
                object result = m.Invoke(target, args);
                if (m.ReturnType != typeof(void))
                {
                    Debug.Log(m.Name + " : " + result);
                }
                return true;
            }
            Debug.LogWarning("Unknown command : " + line);
            return false;
        }
    }
}
