using System;
using System.IO;
using System.Threading;
using CALRERA.WindowFramework;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindowFramework.Tests
{
    /// <summary>
    /// Plays the demo scene as example/ builds it, with its own data folder, the console captured, and
    /// input given as the player's commands.
    /// </summary>
    public abstract class DemoPlay : IDisposable
    {
        private readonly TextWriter console = Console.Out;
        protected readonly StringWriter Log = new();
        protected readonly string DataFolder = Directory.CreateTempSubdirectory("wf-").FullName;

        /// <summary>
        /// The test runner holds pool threads and play blocks one more, so the pool gets room for the timers
        /// that wake the awaits in WindowFrame.WaitForIdle.
        /// </summary>
        static DemoPlay() => ThreadPool.SetMinThreads(16, 16);

        protected DemoPlay()
        {
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataFolder);
            Console.SetOut(Log);
        }

        protected string DataFile => Path.Combine(DataFolder, "WindowFrameData.json");
        protected static WindowFrameController Controller => WindowFrameController.Instance;
        protected static VisualElement Root => Controller.RootElement;

        protected static void Start(params string[] commands)
        {
            DemoScene.Build();
            Player.Begin();
            Run("wait 60");
            Run(commands);
        }

        protected static void Run(params string[] commands)
        {
            foreach (var command in commands) Player.Run(command);
        }

        protected static T Find<T>(string name = null) where T : VisualElement => Root.Q<T>(name);

        /// <summary>Adds a window to the screen as a caller would, and lets it be placed.</summary>
        protected static T Open<T>(T window) where T : VisualElement
        {
            Root.Add(window);
            Run("wait 60");
            return window;
        }

        public void Dispose()
        {
            if (Application.isPlaying) Player.End();
            Console.SetOut(console);
            Directory.Delete(DataFolder, true);
        }
    }
}
