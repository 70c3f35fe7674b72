using System;
using System.IO;
using OdinsWeaponMemories.Example;
using Xunit;

// The plug-in's settings, patches and the local player are process-wide, as in the game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OdinsWeaponMemories.Tests
{
    /// <summary>The start's world in a fresh config folder, with the console captured.</summary>
    internal sealed class World : IDisposable
    {
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _out = new StringWriter();
        internal readonly string ConfigFile;
        internal readonly Game Game;

        internal World(string config = null)
        {
            string folder = Path.Combine(Path.GetTempPath(), "owm-" + Guid.NewGuid().ToString("N"));
            ConfigFile = Path.Combine(folder, Plugin.Guid + ".cfg");
            if (config != null)
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(ConfigFile, config);
            }
            Console.SetOut(_out);
            Game = new Game(folder);
        }

        internal string Output => _out.ToString();

        internal ItemDrop.ItemData Right => Game.Player.m_rightItem;
        internal ItemDrop.ItemData Left => Game.Player.m_leftItem;

        /// <summary>Plays the lines and returns what they printed.</summary>
        internal string Do(params string[] lines)
        {
            _out.GetStringBuilder().Clear();
            foreach (string line in lines) Game.Do(line);
            return Output;
        }

        internal Tally All(ItemDrop.ItemData item) => WeaponMemory.Read(item).All;

        public void Dispose()
        {
            Game.Quit();
            Console.SetOut(_console);
            Directory.Delete(Path.GetDirectoryName(ConfigFile), true);
        }
    }
}
