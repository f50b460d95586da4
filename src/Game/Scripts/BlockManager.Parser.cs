using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public partial class BlockManager {
    // Each string of a recipe's blockList (and each cell the test machine is given) is one block; its parts are split by '|'.
    // The first part is the config: the method (a case of ExecuteBlockMethod, or a blockLists method whose steps are
    // "<method>_s1", "<method>_s2"...) and its parameters, split by ':', e.g. "PauseBlock:2" or "EmptyBlock:GO".
    // The other parts are key=value: spawn, unlock (groups), amount ("n" or "min-max"), chance (percent that the amount
    // spawns at all), sym, slot (object name), vis (visible, hidden, autodetect), flip (x, y, xy), rot ("min/max" degrees),
    // offset ("x/y"), target (how many blocks back the symbiotic target is), list, order, owner, delay, anim,
    // say (one dialogue part each), if (a persistent trigger that must be true, "!id" false).
    // A part "NoCandle" alone makes the recipe candle-less.
    // e.g. "SpawnSingleSymptom|spawn=1|unlock=3|sym=patch-wound|slot=slot-head-2|vis=hidden|rot=-20/20"
    private List<Recipe> ParseRecipeList(List<string> recipeKeys) {
        List<Recipe> recipes = new List<Recipe>();
        foreach(string recipeKey in recipeKeys) {
            Recipe recipe = new Recipe { recipeID = recipeKey };
            // recipeKey must be in allRecipeLists. Its index selects the matching entry of
            // allRecipeListsValues.
            foreach(string row in databaseInit.allRecipeListsValues[databaseInit.allRecipeLists.IndexOf(recipeKey)].blockList) {
                if(row.Trim() == string.Empty) {
                    continue;
                }
                if(row.Trim() == "NoCandle") {
                    recipe.noCandle = true;
                    continue;
                }
                string[] parts = row.Trim().Split('|');
                // Defaults when a part is omitted: amount 1, chance 100, visible, list "A".
                Block block = new Block { configParts = new List<string>(parts[0].Split(':')), minAmount = 1, maxAmount = 1, percentage = 100, visibility = "visible", dialogueParts = new List<string>(), listID = "A" };
                block.chosenMethod = block.configParts[0];
                for(int i = 1; i < parts.Length; i++) {
                    // Every part after the config must contain '='. Unknown keys fall through the
                    // switch and are ignored.
                    string value = parts[i].Substring(parts[i].IndexOf('=') + 1);
                    switch(parts[i].Substring(0, parts[i].IndexOf('='))) {
                        case "spawn": block.spawnGroup = int.Parse(value); break;
                        case "unlock": block.unlockGroup = int.Parse(value); break;
                        case "amount":
                            string[] amounts = value.Split('-');
                            block.minAmount = int.Parse(amounts[0]);
                            // "2-4" gives min 2 and max 4; "3" gives 3 and 3.
                            block.maxAmount = int.Parse(amounts[amounts.Length - 1]);
                            break;
                        case "chance": block.percentage = int.Parse(value); break;
                        case "sym": block.symName = value; break;
                        // Looked up when the recipe is parsed, so the slot object must already
                        // exist in the scene then.
                        case "slot": block.attachmentSlot = GameObject.Find(value); break;
                        case "vis": block.visibility = value; break;
                        case "flip":
                            // Any value containing x or y sets that flip, so "xy" sets both.
                            block.flipX = value.Contains("x");
                            block.flipY = value.Contains("y");
                            break;
                        case "rot": block.symbioticRotation = value; break;
                        case "offset":
                            string[] offset = value.Split('/');
                            block.symbioticOffset = new Vector2(float.Parse(offset[0], CultureInfo.InvariantCulture), float.Parse(offset[1], CultureInfo.InvariantCulture));
                            break;
                        case "target": block.symBlockTargetIndex = int.Parse(value); break;
                        case "list": block.listID = value; break;
                        case "order": block.overrideSortingOrder = int.Parse(value); break;
                        case "owner": block.dialogueOwner = value; break;
                        case "delay": block.dialogueStartDelay = float.Parse(value, CultureInfo.InvariantCulture); break;
                        case "anim": block.dialogueAnimationInfo = value; break;
                        case "say": block.dialogueParts.Add(value); break;
                        // "!id" requires trigger id to be false; "id" requires it to be true.
                        case "if": block.requiredDeltaConditions.Add(new SavegameSystem.PersistentTrigger { triggerID = value.TrimStart('!'), triggerBool = !value.StartsWith("!") }); break;
                    }
                }
                // Rolled once here. 0..99 < chance, so 100 always spawns and 0 never. The +1 makes
                // maxAmount reachable.
                block.actualSpawnAmount = Random.Range(0, 100) < block.percentage ? Random.Range(block.minAmount, block.maxAmount + 1) : 0;
                SetHighestSpawnGroup(recipe, block.spawnGroup);
                SetHighestUnlockGroup(recipe, block.unlockGroup);
                recipe.blocks.Add(block);
            }
            recipes.Add(recipe);
        }
        return recipes;
    }
}
