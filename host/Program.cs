using System;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The start: builds the scene, runs its first frame, then one frame after each command read
    /// from standard input. Player messages print as "message: TEXT".
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Start();
            Run();
        }

        public static void Start()
        {
            SceneBuilder.Build();
            ControlManager.current.onSendPlayerMessage += m => Console.WriteLine("message: " + m);
            Engine.Frame();
        }

        public static void Run()
        {
            var commands = new Commands();
            string line;
            while ((line = Console.ReadLine()) != null && commands.Execute(line))
            {
            }
        }
    }
}
