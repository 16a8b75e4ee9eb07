using System;
using System.IO;
using OrdemDoArtesao.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OrdemDoArtesao.Tests
{
    /// <summary>
    /// Each test gets a new scene with the plug-in loaded as the example host loads it, the
    /// crafting row back on its default choices, and the plug-in's log captured.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _log = new StringWriter();

        protected HostTest()
        {
            Console.SetOut(_log);
            Host = new Host();
            Host.Open(false);
            Host.Close();
            while (!Host.Labels().Contains("FiltroCategoria: Todos")) Host.Click("FiltroCategoria");
            while (!Host.Labels().Contains("OrdemReceitas: Padrão")) Host.Click("OrdemReceitas");
        }

        protected Host Host { get; set; }
        protected Inventory PlayerInventory => Host.Player.GetInventory();
        protected Inventory ChestInventory => Host.Chest.GetInventory();
        protected string Log => _log.ToString();
        protected string PlayerGrid => Host.Grid(PlayerInventory);
        protected string ChestGrid => Host.Grid(ChestInventory);

        public void Dispose()
        {
            Console.SetOut(_console);
        }
    }
}
