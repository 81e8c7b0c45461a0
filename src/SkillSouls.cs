/*
 * The plugin class that BepInEx loads. Awake binds the two settings that the patches read and
 * applies every Harmony patch in this assembly.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace SkillSouls;

[BepInPlugin(ModGuid, "SkillSouls", "1.0.0")]
public class SkillSouls : BaseUnityPlugin
{
    public const string ModGuid = "SkillSouls";

    /// <summary>
    /// Keys in the player's m_customData: the live soul balance, the souls left in the latest
    /// grave, and that grave's id.
    /// </summary>
    public const string PlayerXPKey = "SkillSouls_XP";
    public const string PlayerGraveXPKey = "SkillSouls_GraveXP";
    public const string PlayerGraveIDKey = "SkillSouls_GraveID";

    public static ManualLogSource logger;

    private static ConfigEntry<float> soulsGainMultiplier;
    private static ConfigEntry<bool> restingRequiredToLevelUp;

    public static float GetSoulsGainMultiplier => soulsGainMultiplier.Value;
    public static bool GetRestingRequiredToLevelUp => restingRequiredToLevelUp.Value;

    private void Awake()
    {
        logger = Logger;
        soulsGainMultiplier = Config.Bind("General", "SoulsGainMultiplier", 1f,
            "Scales the souls each kill gives.");
        restingRequiredToLevelUp = Config.Bind("General", "RestingRequiredToLevelUp", true,
            "When true, Apply in the skills dialog works only while resting at a fire.");
        new Harmony(ModGuid).PatchAll();
    }
}
