/*
 * Tests the skills dialog through the Host helpers. The constructor resets the mod's static state,
 * makes a player with two skills and gives a soul balance. Each test then opens the dialog, stages
 * levels with the plus and minus buttons and applies them, checking what changes and what stays
 * the same.
 */
using UnityEngine;
using Xunit;
using static SkillSouls.Example.Host;

namespace SkillSouls.Tests;

/// <summary>
/// The skills dialog with Swords at level 10 (next level costs 2083, the one after 2655) and Run
/// at 0 (costs 30), and 2200 souls.
/// </summary>
public class SkillsDialogTests
{
    public SkillsDialogTests()
    {
        Start();
        NewPlayer((Skills.SkillType.Swords, 10f), (Skills.SkillType.Run, 0f));
        SetSouls(2200);
    }

    private static float Level(Skills.SkillType skill) => LocalPlayer.GetSkills().GetSkillLevel(skill);

    [Fact]
    public void PlusStagesMinusUnstagesAndApplyRaisesPaysAndCloses()
    {
        Rest();
        Dialog.Setup(LocalPlayer);
        Assert.Equal($"Lv. 10                ☀ {2083:N0}", CostText(0));
        Assert.Equal("Lv. 0                ☀ 30", CostText(1));
        // Staging Swords shows its 2083 cost as a red deduction under the balance. Plus then greys
        // out because the next level would bring the total to 2083 + 2655 = 4738, more than the
        // 2200 held.
        Click(Control(0, "Mod_PlusBtn"));
        Assert.Equal($"☀ {2200:N0}\n<color=#f66>-{2083:N0}", BalanceText);
        Assert.False(Control(0, "Mod_PlusBtn").interactable);
        Click(Control(0, "Mod_MinusBtn"));
        Assert.Equal($"☀ {2200:N0}", BalanceText);
        Click(Control(0, "Mod_PlusBtn"));
        ClickApply();
        Assert.Equal(11f, Level(Skills.SkillType.Swords));
        Assert.Equal(0f, Level(Skills.SkillType.Run));
        // 2200 - 2083 = 117 souls left after paying for one Swords level.
        Assert.Equal(117, Souls);
        Assert.False(Dialog.gameObject.activeSelf);
        Assert.Equal("Skill increased Swords: 11", MessageHud.instance.m_messages[^1]);
    }

    /// <summary>Resting without a campfire is not enough.</summary>
    [Fact]
    public void ApplyWhileNotRestingAtAFireShowsWhyAndChangesNothing()
    {
        Rest();
        Dialog.Setup(LocalPlayer);
        Click(Control(1, "Mod_PlusBtn"));
        // Rest() grants the campfire effect; removing it after staging shows that the resting
        // check runs at apply time.
        LocalPlayer.GetSEMan().m_statusEffects.Remove(SEMan.s_statusEffectCampFire);
        ClickApply();
        Assert.Equal("Must be resting to level up.", MessageHud.instance.m_messages[^1]);
        Assert.Equal(0f, Level(Skills.SkillType.Run));
        Assert.Equal(2200, Souls);
    }

    [Fact]
    public void ApplyWithTooFewSoulsChangesNothing()
    {
        Rest();
        Dialog.Setup(LocalPlayer);
        Click(Control(1, "Mod_PlusBtn"));
        // One soul short of Run's cost of 30, so apply refuses and the dialog stays open.
        SetSouls(29);
        ClickApply();
        Assert.Equal(0f, Level(Skills.SkillType.Run));
        Assert.Equal(29, Souls);
        Assert.True(Dialog.gameObject.activeSelf);
    }

    [Fact]
    public void ConfigScalesSoulsAndCanDropTheRestingRule()
    {
        var multiplier = Plugin.Config.Bind("General", "SoulsGainMultiplier", 1f, "");
        var restingRequired = Plugin.Config.Bind("General", "RestingRequiredToLevelUp", true, "");
        multiplier.Value = 2f;
        restingRequired.Value = false;
        try
        {
            // 171 souls doubled by the multiplier gives 342.
            Assert.Equal(342, Kill("Greydwarf", new Vector3(10f, 0f, 0f)));
            Dialog.Setup(LocalPlayer);
            Click(Control(1, "Mod_PlusBtn"));
            // No Rest() call here, so the level-up succeeds only because the resting rule is off.
            ClickApply();
            Assert.Equal(1f, Level(Skills.SkillType.Run));
        }
        finally
        {
            // Config values live on in static state across tests, so they are restored even if an
            // assert fails.
            multiplier.Value = 1f;
            restingRequired.Value = true;
        }
    }
}
