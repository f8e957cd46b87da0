/*
 * Tests of the booted game outside a match: the databases load, the main menu's buttons open each
 * sub-menu and Back returns, recipe lookup ignores input order and empty slots, and item lookup by
 * name ignores case. They also check that the console reports command errors and thrown exceptions
 * without stopping the game, and that opening or closing it switches the input action map. Each
 * test boots afresh through GameHarness.Boot.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.Player;
using ZenleVia.UnityUtils.Input;
using ZenleVia.Util.UniTerminal;

namespace ZenleVia.PlanetFactory.Tests
{
    public class BootstrapTests
    {
        [Fact]
        public void BootstrapLoadsTheDatabasesAndOpensTheGameScene()
        {
            GameHarness.Boot();

            Assert.NotEmpty(ItemDatabase.Instance.AllData);
            Assert.NotEmpty(TileContentDatabase.Instance.AllData);
            Assert.NotEmpty(RecipeDatabase.Instance.AllData);
            Assert.NotNull(Object.FindFirstObjectByType<MenuStack>());
        }

        [Fact]
        public void TheMainMenuOpensTheHostJoinAndSettingsMenusAndBackReturnsToIt()
        {
            GameHarness.Boot();
            // The Credits button is listed on screen but marked as not clickable.
            Assert.Contains("button 'Credits' (CreditsButton) (can't be clicked)", Commands.Screen());

            // Each pair is a main-menu button and a line that only its sub-menu shows; Quit must
            // be gone while the sub-menu is open.
            foreach ((string button, string shown) in new[] { ("Host", "button 'Start Host'"), ("Join", "button 'Join Game'"), ("Settings", "dropdown ResolutionDropdown") })
            {
                GameHarness.Run($"click {button}");
                string menu = Commands.Screen();
                Assert.Contains(shown, menu);
                Assert.DoesNotContain("button 'Quit'", menu);
                GameHarness.Run("click Back");
                string main = Commands.Screen();
                Assert.Contains("button 'Quit'", main);
                Assert.DoesNotContain(shown, main);
            }
        }

        [Fact]
        public void RecipesAreFoundWhateverTheOrderOfTheirInputs()
        {
            GameHarness.Boot();

            foreach (Recipe recipe in RecipeDatabase.Instance.AllData)
            {
                // Reverses each recipe's inputs and adds an empty slot, so a lookup that depends
                // on order or on exact length fails.
                ItemID[] inputs = recipe.inputItems.Select(s => s.itemID).Reverse().Append(ItemID.None).ToArray();
                Assert.True(RecipeDatabase.Instance.TryGetRecipe(inputs, out Recipe found));
                Assert.Equal(recipe.outputItem.itemID, found.outputItem.itemID);
            }
            // Without a recipe that has several inputs, the reversal above would test nothing.
            Assert.Contains(RecipeDatabase.Instance.AllData, r => r.inputItems.Length > 1);
            // A set made only of an empty slot must match no recipe.
            Assert.False(RecipeDatabase.Instance.TryGetRecipe(new[] { ItemID.None }, out _));
        }

        [Fact]
        public void ItemsAreFoundByNameWhateverTheCase()
        {
            GameHarness.Boot();

            ItemData ore = ItemDatabase.Instance.GetItemByName("IRON_ORE");
            Assert.NotNull(ore);
            Assert.True(ItemDatabase.Instance.TryGetItemByName("Iron_Ore", out ItemData same));
            Assert.Same(ore, same);
            Assert.Null(ItemDatabase.Instance.GetItemByName("no_such_item"));
        }

        [Fact]
        public void ConsoleReportsCommandErrorsAndExceptionsAndGoesOn()
        {
            GameHarness.Boot();

            // The error and exception commands are console commands of the game; the thrown
            // exception is logged with its type name and message.
            Assert.Contains("[Error] This is an command error.", GameHarness.Output(() => UniTerminal.Execute("error")));
            string thrown = GameHarness.Output(() => UniTerminal.Execute("exception"));
            Assert.Contains("InvalidOperationException", thrown);
            Assert.Contains("THIS COMMAND IS INVALID", thrown);
            Assert.Contains("nosuchcommand", GameHarness.Output(() => UniTerminal.Execute("nosuchcommand")));
            // Stepping the game after the failed commands shows that play goes on.
            GameHarness.Step(0.1f);
        }

        [Fact]
        public void TheOpenConsoleTakesInputThroughTheUiMap()
        {
            GameHarness.Boot();

            UniTerminal.Open();
            Assert.Equal("UI", InputManager.Instance.CurrentActionMap.name);
            UniTerminal.Close();
            Assert.Equal("Gameplay", InputManager.Instance.CurrentActionMap.name);
        }
    }
}
