// Reads one player's action a line from standard input and prints what the game then shows.
using System;
using System.Linq;

namespace OrdemDoArtesao.Example
{
    internal static class Program
    {
        /// <summary>
        /// Usage text, printed once at start and again after a rejected command or an unknown first
        /// word.
        /// </summary>
        private const string Help = "give player|chest ID AMOUNT [X Y] | open [chest|chest-unowned] | close | key F6|F7|Alt+L | click BUTTON | " +
            "type TEXT | hover X Y | tooltip X Y | equip X Y | teleport on|off | set SETTING VALUE | show | help";

        private static void Main()
        {
            Host host = new Host();
            Console.WriteLine(Help);
            string line;
            // The loop ends only when standard input ends, since ReadLine gives null only then;
            // lines made only of spaces are skipped without an echo.
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                Console.WriteLine("> " + line);
                // Only argument, parse, missing-word and unknown-key errors are caught and
                // answered with the usage text; any other exception ends the loop and the program.
                try
                {
                    // The trimmed line is passed so that type can keep the text after the command
                    // word as it was written.
                    Act(host, words, line.Trim());
                }
                catch (Exception exception) when (exception is ArgumentException || exception is FormatException
                    || exception is IndexOutOfRangeException || exception is System.Collections.Generic.KeyNotFoundException)
                {
                    Console.WriteLine("? " + exception.Message + "\n" + Help);
                }
            }
        }

        private static void Act(Host host, string[] words, string line)
        {
            // Every word after the command becomes a number, with -1 where it is not an integer:
            // "hover 3 x" gives {3, -1}.
            int[] numbers = words.Skip(1).Select(word => int.TryParse(word, out int number) ? number : -1).ToArray();
            switch (words[0].ToLowerInvariant())
            {
                case "give":
                    // Only the exact word chest picks the chest; any other second word gives the
                    // player's inventory.
                    Inventory inventory = words[1] == "chest" ? host.Chest.GetInventory() : host.Player.GetInventory();
                    // Coordinates are read only when both X and Y are present (six words); "give
                    // player Wood 5 2" passes -1, -1 and drops the 2.
                    host.Give(inventory, words[2], int.Parse(words[3]), words.Length > 5 ? int.Parse(words[4]) : -1, words.Length > 5 ? int.Parse(words[5]) : -1);
                    Show(host);
                    break;
                case "open":
                    // "open" passes (false, true), "open chest" passes (true, true), and "open
                    // chest-unowned" or any other word passes (true, false).
                    host.Open(words.Length > 1, words.Length < 2 || words[1] == "chest");
                    Show(host);
                    break;
                case "close":
                    host.Close();
                    Console.WriteLine("inventory closed");
                    break;
                case "key":
                    host.Press(words[1]);
                    Show(host);
                    break;
                case "click":
                    host.Click(words[1]);
                    Show(host);
                    break;
                case "type":
                    // Substring(5) skips "type" and one space, so any further spaces stay in the
                    // query; a bare "type" clears it.
                    host.Type(line.Length > 5 ? line.Substring(5) : string.Empty);
                    Show(host);
                    break;
                case "hover":
                    host.Hover(numbers[0], numbers[1]);
                    break;
                case "tooltip":
                    ItemDrop.ItemData item = host.ItemAt(host.Player.GetInventory(), numbers[0], numbers[1]);
                    Console.WriteLine(item == null ? "(empty slot)" : item.GetTooltip());
                    break;
                case "equip":
                    host.ItemAt(host.Player.GetInventory(), numbers[0], numbers[1]).m_equipped = true;
                    break;
                case "teleport":
                    // Any word other than on turns teleporting off.
                    host.Player.m_teleporting = words[1] == "on";
                    break;
                case "set":
                    host.Set(words[1], words[2]);
                    Show(host);
                    break;
                case "show":
                    Show(host);
                    break;
                default:
                    Console.WriteLine(Help);
                    break;
            }
        }

        private static void Show(Host host)
        {
            Console.WriteLine("player: " + Host.Grid(host.Player.GetInventory()));
            Console.WriteLine("chest: " + Host.Grid(host.Chest.GetInventory()));
            Console.WriteLine("recipes: " + host.Recipes());
            Console.WriteLine("buttons: " + host.Labels());
            Console.WriteLine("search: [" + host.SearchField.text + "]");
        }
    }
}
