using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace Windows
{
    /// <summary>
    /// Prepares the process's console for a server: UTF-8 output written at once, and a title.
    /// </summary>
    public class ConsoleWindow
    {
        private TextWriter oldOutput;

        public void Initialize()
        {
            oldOutput = Console.Out;
            Console.OutputEncoding = Encoding.UTF8;
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true });
        }

        public void SetTitle(string title)
        {
            if (!Console.IsOutputRedirected)
            {
                Console.Write("\u001b]0;" + title + "\u0007");
            }
        }

        public void Shutdown()
        {
            if (oldOutput != null)
            {
                Console.SetOut(oldOutput);
            }
        }
    }
}
