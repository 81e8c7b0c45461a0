/*
 * Runs every job of the mod once, in order, on the example host, and prints what happened.
 */
using System;
using System.Linq;
using UnityEngine;
using static SkillSouls.Example.Host;

namespace SkillSouls.Example;

public static class Program
{
    public static void Main()
    {
        // Start must come first: it makes the dialog, the message log and the game singletons that
        // NewPlayer and every later step use, and it returns at once if the plugin already exists.
        Start();
        Console.WriteLine("Scene and spawn system started: damage and biome tables built.");

        // Swords is set before Run, so the rows that Setup builds later follow the skills
        // dictionary's order: Swords at index 0 and Run at index 1, as the Control and CostText
        // calls below assume.
        NewPlayer((Skills.SkillType.Swords, 10f), (Skills.SkillType.Run, 0f));
        LocalPlayer.GetSkills().RaiseSkill(Skills.SkillType.Run, 5f);
        Console.WriteLine($"RaiseSkill(Run, 5): Run stays at level {LocalPlayer.GetSkills().GetSkillLevel(Skills.SkillType.Run)}");

        Console.WriteLine($"Greydwarf killed nearby: +{Kill("Greydwarf", new Vector3(10f, 0f, 0f))} souls");
        // The player stands at the origin, so this troll is sqrt(5² + 5²) ≈ 7.07 units away,
        // nearer than the greydwarf at 10.
        Console.WriteLine($"Troll killed nearby: +{Kill("Troll", new Vector3(5f, 0f, 5f))} souls");
        Console.WriteLine($"Tamed Greydwarf killed: +{Kill("Greydwarf", new Vector3(10f, 0f, 0f), c => c.m_tamed = true)} souls");
        Console.WriteLine($"Greydwarf killed 200 units away: +{Kill("Greydwarf", new Vector3(200f, 0f, 0f))} souls");
        Console.WriteLine($"Balance: {Souls}");

        var tombstone = DieAndWait();
        Console.WriteLine($"Player died: balance {Souls}, grave {LocalPlayer.m_customData[SkillSouls.PlayerGraveXPKey]}, tombstone holds {TombSouls(tombstone)}");
        tombstone.UpdateDespawn();
        Console.WriteLine($"Tombstone despawn while holding souls: {(tombstone ? "kept" : "removed")}");
        Console.WriteLine($"Tombstone hover text: {tombstone.GetHoverText()}");
        tombstone.Interact(LocalPlayer, false);
        Console.WriteLine($"Tombstone used: balance {Souls}, tombstone holds {TombSouls(tombstone)}");

        Dialog.Setup(LocalPlayer);
        Console.WriteLine($"Skills dialog opened: balance label '{BalanceText}', Swords row '{CostText(0)}'");
        ClickApply();
        Console.WriteLine($"Apply while not resting: '{MessageHud.instance.m_messages.LastOrDefault()}'");
        Rest();
        // Setup destroys the old rows, which also takes them out of the list root, so Row(0) then
        // finds the rebuilt row and not a stale one.
        Dialog.Setup(LocalPlayer);
        Click(Control(0, "Mod_PlusBtn"));
        Console.WriteLine($"Resting, Swords +: '{CostText(0)}', balance label '{BalanceText.Replace('\n', ' ')}'");
        ClickApply();
        Console.WriteLine($"Apply: Swords {LocalPlayer.GetSkills().GetSkillLevel(Skills.SkillType.Swords)}, balance {Souls}, " +
                          $"dialog {(Dialog.gameObject.activeSelf ? "open" : "closed")}, '{MessageHud.instance.m_messages.LastOrDefault()}'");

        // Bind returns the entry already made for this section and key, so setting its Value
        // changes what the plugin's getters read.
        Plugin.Config.Bind("General", "SoulsGainMultiplier", 1f, "").Value = 2f;
        Console.WriteLine($"SoulsGainMultiplier = 2: Greydwarf gives +{Kill("Greydwarf", new Vector3(10f, 0f, 0f))} souls");
        Plugin.Config.Bind("General", "RestingRequiredToLevelUp", true, "").Value = false;
        LocalPlayer.GetSEMan().m_statusEffects.Clear();
        Dialog.Setup(LocalPlayer);
        Click(Control(1, "Mod_PlusBtn"));
        ClickApply();
        Console.WriteLine($"RestingRequiredToLevelUp = false: Run raised to {LocalPlayer.GetSkills().GetSkillLevel(Skills.SkillType.Run)} without resting, balance {Souls}");
    }
}
