/*
 * Replaces skill growth with a soul counter kept as a string in the local player's m_customData
 * under SkillSouls.PlayerXPKey. When the scene starts, two tables are filled from prefabs and
 * spawners: one maps each creature prefab name to the highest total damage among its items, the
 * other to the highest biome index it spawns in. When a creature dies within 150 units of the
 * local player, the patch computes an amount from those tables and adds it to the counter. When
 * the local player dies, the counter moves into a grave entry with a new id, and a second later
 * the amount and id are written to the tombstone's ZDO. Using the matching tombstone gives the
 * souls back, and despawn is held off while it still holds souls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;

namespace SkillSouls;

[HarmonyPatch]
[UsedImplicitly]
internal static class ExpSystemPatches
{
    /// <summary>
    /// Maps prefab name to a BiomeLevels index; filled once by SpawnSystemAwakePostfix, and names
    /// missing here fall back to the biome at the death position.
    /// </summary>
    private static Dictionary<string, int> CreatureToBiomeLevel = new();
    /// <summary>
    /// Maps prefab name to summed item damage; cleared and rebuilt on every ZNetScene.Awake.
    /// </summary>
    private static Dictionary<string, int> CreatureToMaxDamage = new();
    /// <summary>
    /// ZDO keys for the soul amount and the grave id written onto a tombstone; GetStableHashCode
    /// gives the same key on every client.
    /// </summary>
    private static readonly int TombXpHash = StringExtensionMethods.GetStableHashCode("SkillSouls_XP");
    private static readonly int TombIdHash = StringExtensionMethods.GetStableHashCode("SkillSouls_TombId");

    /// <summary>
    /// Once set, later SpawnSystem.Awake calls leave CreatureToBiomeLevel unchanged.
    /// </summary>
    private static bool _creatureToBiomeLevelBuilt;

    /// <summary>
    /// Per-creature multiplier on the soul amount; absent names use 1.0, and Mistile's 0.0 makes
    /// its kills worth nothing.
    /// </summary>
    private static Dictionary<string, double> creatureAdjustments = new()
    {
        ["Blob"] = 0.5, ["Leech"] = 0.5, ["Writhan"] = 0.7, ["BlobElite"] = 0.7,
        ["Wolf"] = 1.5, ["BlobTar"] = 1.4, ["Charred_Twitcher"] = 1.2, ["Greydwarf_Shaman_Frozen"] = 0.7,
        ["Charred_Archer"] = 2.0, ["Charred_Mage"] = 1.7, ["Mistile"] = 0.0, ["DvergerMage"] = 0.8,
        ["DvergerMageFire"] = 1.4, ["DvergerMageIce"] = 0.8, ["DvergerMageSupport"] = 1.15, ["JotunWitch"] = 1.25,
        ["TrollFrost"] = 1.5,
    };

    /// <summary>
    /// Ordered so each entry's index equals the matching BiomeLevels value, which
    /// GetHighestBiomeLevel depends on.
    /// </summary>
    private static readonly Heightmap.Biome[] BiomeLevelsBitmasks =
    [
        Heightmap.Biome.Meadows, Heightmap.Biome.BlackForest, Heightmap.Biome.Swamp, Heightmap.Biome.Mountain,
        Heightmap.Biome.Plains, Heightmap.Biome.Mistlands, Heightmap.Biome.AshLands, Heightmap.Biome.DeepNorth,
    ];

    /// <summary>
    /// Values 0 to 7 line up with BiomeLevelsBitmasks; Unknown is 8 and marks a mask or name with
    /// no match.
    /// </summary>
    public enum BiomeLevels
    {
        Meadows,
        BlackForest,
        Swamp,
        Mountain,
        Plains,
        Mistlands,
        AshLands,
        DeepNorth,
        Unknown,
    }

    /// <summary>Current world biome index (same table as <see cref="GetHighestBiomeLevel"/>) for custom XP calcs.</summary>
    public static BiomeLevels GetBiomeLevelAtPos(Vector3 pos)
    {
        // Uses the loaded heightmap when one covers the position, else the world generator, else
        // the enum's default mask.
        var mask = Heightmap.FindHeightmap(pos) is Heightmap hm
            ? hm.GetBiome(pos)
            : WorldGenerator.instance?.GetBiome(pos.x, pos.z) ?? default;

        // A mask with several flags prints as comma-separated names, so only the first one is
        // parsed; a name not in BiomeLevels, such as an ocean, gives Unknown.
        var biomeName = mask.ToString().Split(',')[0].Trim();
        return Enum.TryParse(biomeName, ignoreCase: true, out BiomeLevels level) ? level : BiomeLevels.Unknown;
    }

    private static void BuildCreatureToMaxDamageTable(List<GameObject> prefabs)
    {
        CreatureToMaxDamage.Clear();

        foreach (var go in prefabs)
        {
            // Only non-player prefabs with a Humanoid component get an entry, so creatures without
            // one have no max damage and count as 0 at death.
            if (!go || go.GetComponent<Player>()) continue;
            if (!go.TryGetComponent<Humanoid>(out var humanoid)) continue;

            var prefabName = Utils.GetPrefabName(go);
            // A duplicate prefab name is skipped only when its earlier entry is positive, so a
            // later copy can replace a 0.
            if (CreatureToMaxDamage.ContainsKey(prefabName) && CreatureToMaxDamage[prefabName] > 0) continue;

            var maxDamage = 0;

            // Local function that raises the enclosing maxDamage; it can only increase it, never
            // lower it.
            void CheckItems(IEnumerable<GameObject> items)
            {
                if (items == null) return;
                foreach (var item in items)
                {
                    if (!item || !item.TryGetComponent<ItemDrop>(out var drop)) continue;
                    var shared = drop.m_itemData?.m_shared;
                    if (shared == null) continue;
                    var d = shared.m_damages;
                    // Adds every damage type and rounds, e.g. slash 20 plus fire 5.4 gives 25.
                    var total = Mathf.RoundToInt(d.m_damage + d.m_blunt + d.m_slash + d.m_pierce +
                                                 d.m_fire + d.m_frost + d.m_lightning + d.m_poison);
                    if (total > maxDamage) maxDamage = total;
                }
            }

            // Default items, random weapons and every random set are all scanned, and the single
            // highest total wins.
            CheckItems(humanoid.m_defaultItems);
            CheckItems(humanoid.m_randomWeapon);

            if (humanoid.m_randomSets != null)
            {
                foreach (var set in humanoid.m_randomSets)
                    CheckItems(set?.m_items);
            }

            CreatureToMaxDamage[prefabName] = maxDamage;
        }

        // Set after the scan, so these values replace whatever the item scan found for these two
        // names.
        CreatureToMaxDamage["DvergerMageSupport"] = 150;
        CreatureToMaxDamage["Seeker"] = 120;
    }

    [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake)), HarmonyPostfix]
    private static void ZNetSceneAwakePostfix(ZNetScene __instance)
    {
        if (__instance == null || __instance.m_prefabs == null) return;

        try
        {
            // The table is cleared first, so an exception partway through leaves only the entries
            // built before it.
            BuildCreatureToMaxDamageTable(__instance.m_prefabs);
        }
        catch (Exception e)
        {
            SkillSouls.logger.LogWarning($"Failed to build creature max damage table: {e}");
        }
    }

    [HarmonyPatch(typeof(Skills), nameof(Skills.RaiseSkill)), HarmonyPrefix]
    private static bool SkillsRaiseSkillPrefix() => false;

    [HarmonyPatch(typeof(Character), nameof(Character.OnDeath)), HarmonyPrefix]
    private static void CharacterOnDeathPrefix(Character __instance)
    {
        // Players, tamed creatures and characters with faction 0 or below earn nothing.
        if (!__instance || __instance.IsPlayer() || __instance.IsTamed() || __instance.m_faction <= 0) return;

        // Credit goes to the local player of whichever client runs this death handler, and only if
        // they are within 150 units of the body.
        Player player = Player.m_localPlayer;
        if (player == null) return;

        var creatureName = Utils.GetPrefabName(__instance.gameObject);
        var deathPos = __instance.transform.position;

        if (Vector3.Distance(player.transform.position, deathPos) > 150f)
            return;

        // Without an entry the damage term becomes 1^1.3 = 1, leaving health as the main driver.
        if (!CreatureToMaxDamage.TryGetValue(creatureName, out var maxDamage))
        {
            SkillSouls.logger.LogWarning($"WARNING!!!!!!!! Creature {creatureName} does not have a max damage entry. Using 0.");
            maxDamage = 0;
        }

        if (!CreatureToBiomeLevel.TryGetValue(creatureName, out var biomeLevel))
        {
            // An Unknown biome is treated as Meadows, giving the lowest biome factor of (0 + 1) *
            // 2 = 2.
            var level = GetBiomeLevelAtPos(deathPos);
            level = level == BiomeLevels.Unknown ? BiomeLevels.Meadows : level;
            biomeLevel = (int)level;
            SkillSouls.logger.LogWarning($"WARNING!!!!!!!! Creature {creatureName} does not have biome level assigned to them. Using {biomeLevel}.");
        }

        // Health/damage weighting
        var pHealthPower = 0.6;   // Less weight on raw health
        // Worked example: health 100, maxDamage 0, BlackForest (1), star level 1, no boss or
        // adjustment gives (100^0.6 + 1) * 4 = (15.85 + 1) * 4 = 67.4, floored to 67.
        var pDamagePower = 1.3;   // Much more weight on damage (threat matters)

        var bossMultiplier = __instance.IsBoss() ? 3.0 : 1.0;
        var adjMultiplier = creatureAdjustments.TryGetValue(creatureName, out var adjustment) ? adjustment : 1.0;

        var levelMultiplier = 2.0;
        var levelPower = 1.0;          // Kept at 1.0 for linear level scaling
        // Each star level doubles the amount: level 1 gives 1, level 3 gives 4; the clamp keeps it
        // between 1 and 10, so level 5 (16) counts as 10.
        var creatureLevelAdjusted = Math.Pow(2, __instance.GetLevel() - 1);
        var lvl = Math.Min(Math.Max(1, creatureLevelAdjusted), 10);
        var xp_raw = Math.Floor(
            Math.Pow(
                (Math.Pow(__instance.m_health, pHealthPower) + Math.Pow(1+maxDamage, pDamagePower))
                * ((biomeLevel + 1) * levelMultiplier)
                * adjMultiplier
                * bossMultiplier, 
                levelPower
            )
            * lvl
        );
        
        // int.TryParse leaves 0 on a missing or non-numeric value, so a corrupt counter starts
        // again from 0.
        var currentSouls = 0;
        if (player.m_customData.TryGetValue(SkillSouls.PlayerXPKey, out var currentSoulsStr))
            int.TryParse(currentSoulsStr, out currentSouls);
        
        // The floored amount is scaled by the configured multiplier, rounded, and added to the
        // existing total; the sum is stored back as a string.
        var newSouls = Mathf.RoundToInt((int)xp_raw * SkillSouls.GetSoulsGainMultiplier) + currentSouls;
        player.m_customData[SkillSouls.PlayerXPKey] = newSouls.ToString();
    }

    private static IEnumerator ProcessTombstoneAfterDelay(Player player, Vector3 deathPos, Quaternion deathRot, long tombId, string droppedXP)
    {
        // The tombstone search runs one second after death.
        yield return new WaitForSeconds(1f);
        // Stops if the player object is gone by the time the wait ends.
        if (player == null) yield break;

        var xpValue = int.TryParse(droppedXP, out var xp) ? xp : 0;

        // Prefers the profile's player id for ownership matching, falling back to the Player's own
        // id.
        long? profilePlayerId = Game.instance?.GetPlayerProfile()?.GetPlayerID();
        var tombstone = FindUnprocessedPlayerTombstone(profilePlayerId ?? player.GetPlayerID());

        // A tombstone is only created when none is found and there are souls to store; the prefab
        // comes from the player's private m_tombstone field.
        if (tombstone == null && xpValue > 0)
        {
            var prefab = Traverse.Create(player).Field<GameObject>("m_tombstone").Value;
            if (prefab != null)
            {
                var tombObj = UnityEngine.Object.Instantiate(prefab, deathPos, deathRot);
                tombstone = tombObj.GetComponent<TombStone>();
                var profile = Game.instance?.GetPlayerProfile();
                if (tombstone != null && profile != null)
                    tombstone.Setup(profile.GetName(), profile.GetPlayerID());
            }
        }

        if (tombstone != null)
            AttachSoulData(tombstone, tombId, xpValue);
    }

    private static TombStone FindUnprocessedPlayerTombstone(long playerId)
    {
        foreach (var tomb in UnityEngine.Object.FindObjectsByType<TombStone>(FindObjectsSortMode.None))
        {
            if (tomb == null) continue;
            var zNetView = tomb.GetComponent<ZNetView>();
            var zdo = zNetView != null && zNetView.IsValid() ? zNetView.GetZDO() : null;
            // Tombstones that already carry a grave id belong to an earlier death and are skipped.
            if (zdo != null && zdo.GetLong(TombIdHash, 0) != 0) continue;
            var tombOwner = Traverse.Create(tomb).Field<long>("m_playerId").Value;
            // Falls back to the ZDO's owner long when the private m_playerId field is 0.
            if (tombOwner == 0 && zdo != null)
                tombOwner = zdo.GetLong(StringExtensionMethods.GetStableHashCode("owner"), 0);
            // A zero id on either side matches any tombstone, and the first match found is
            // returned; FindObjectsSortMode.None gives no set order.
            if (playerId == 0L || tombOwner == 0L || tombOwner == playerId)
                return tomb;
        }
        return null;
    }

    private static void AttachSoulData(TombStone tombstone, long tombId, int xp)
    {
        var zNetView = tombstone.GetComponent<ZNetView>();
        // Nothing is written unless the view is valid; ownership is taken first so this client
        // becomes the ZDO's writer.
        if (zNetView == null || !zNetView.IsValid()) return;
        if (!zNetView.IsOwner()) zNetView.ClaimOwnership();
        var zdo = zNetView.GetZDO();
        if (zdo == null) return;
        zdo.Set(TombXpHash, xp);
        zdo.Set(TombIdHash, tombId);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.OnDeath)), HarmonyPostfix]
    private static void PlayerOnDeathPostfix(Player __instance)
    {
        // Only the local player's own death moves souls into a grave.
        if (__instance == null || __instance != Player.m_localPlayer) return;

        var deathPos = __instance.GetCenterPoint();
        var deathRot = __instance.transform.rotation;
        var droppedXP = "0";
        if (__instance.m_customData.TryGetValue(SkillSouls.PlayerXPKey, out var xpStr))
            droppedXP = xpStr;

        // Unix seconds plus a random 0 to 9998; this id ties the player's grave entry to one
        // tombstone ZDO.
        long tombId = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + UnityEngine.Random.Range(0, 9999);
        // The live counter is zeroed and its value moved to the grave key, so souls exist either
        // on the player or in the grave.
        __instance.m_customData[SkillSouls.PlayerGraveXPKey] = droppedXP;
        __instance.m_customData[SkillSouls.PlayerXPKey] = "0";
        __instance.m_customData[SkillSouls.PlayerGraveIDKey] = tombId.ToString();

        // The coroutine runs on the player object, so it stops if that object is destroyed.
        __instance.StartCoroutine(ProcessTombstoneAfterDelay(__instance, deathPos, deathRot, tombId, droppedXP));
    }

    [HarmonyPatch(typeof(TombStone), nameof(TombStone.Interact)), HarmonyPostfix]
    private static void TombStoneInteractPostfix(TombStone __instance, Humanoid character, bool hold)
    {
        // Hold interactions are ignored; only a single press reclaims souls.
        if (hold || __instance == null) return;

        var player = Player.m_localPlayer;
        var nview = __instance.GetComponent<ZNetView>();
        // Only the local player can reclaim; ownership of the tombstone is claimed below.
        if (player == null || character != player || nview == null) return;

        var currentSouls = 0;
        if (player.m_customData.TryGetValue(SkillSouls.PlayerXPKey, out var currentSoulsStr))
            int.TryParse(currentSoulsStr, out currentSouls);

        var storedSouls = 0;
        if (player.m_customData.TryGetValue(SkillSouls.PlayerGraveXPKey, out var storedSoulsStr))
            int.TryParse(storedSoulsStr, out storedSouls);

        long playerGraveId = 0;
        if (player.m_customData.TryGetValue(SkillSouls.PlayerGraveIDKey, out var playerGraveIdStr))
            long.TryParse(playerGraveIdStr, out playerGraveId);

        ZDO zdo = nview.GetZDO();
        if (zdo != null)
        {
            var tombId = zdo.GetLong(TombIdHash, 0);
            // A tombstone with no grave id or one from another death returns nothing, and the
            // fallback below is skipped too.
            if (tombId == 0 || tombId != playerGraveId) return;

            // Example: 50 current souls and 200 on the tombstone leave 250 on the player, 0 on the
            // tombstone and 0 in the grave entry.
            var zdoXp = zdo.GetInt(TombXpHash, 0);
            if (zdoXp > 0)
            {
                if (!nview.IsOwner()) nview.ClaimOwnership();
                zdo.Set(TombXpHash, 0);
                player.m_customData[SkillSouls.PlayerGraveXPKey] = "0";
                player.m_customData[SkillSouls.PlayerXPKey] = (currentSouls + zdoXp).ToString();
                return;
            }
        }

        // Reached when the ZDO is null, or the ids match but the tombstone holds no souls; the
        // grave amount stored on the player is paid out instead.
        if (storedSouls > 0)
        {
            var newSouls = currentSouls + storedSouls;
            player.m_customData[SkillSouls.PlayerGraveXPKey] = "0";
            player.m_customData[SkillSouls.PlayerXPKey] = newSouls.ToString();
        }
    }

    // Keep tombstones that still hold souls from despawning
    [HarmonyPatch(typeof(TombStone), nameof(TombStone.UpdateDespawn)), HarmonyPrefix]
    private static bool UpdateDespawnPrefix(TombStone __instance)
    {
        // Returning true lets vanilla despawn run; returning false blocks it for this call.
        if (__instance == null) return true;

        ZNetView view = __instance.GetComponent<ZNetView>();
        if (view == null || !view.IsValid()) return true;
        ZDO zdo = view.GetZDO();
        if (zdo == null) return true;

        int xp = zdo.GetInt(TombXpHash, 0);
        // A tombstone with no souls follows vanilla despawn.
        if (xp <= 0) return true; // vanilla logic

        Player player = Player.m_localPlayer;
        // Without a local player, a tombstone that still holds souls is kept.
        if (player == null) return false; // don't despawn; wait for a client to see it

        // Double-check ownership with player ID
        long owner = Traverse.Create(__instance).Method("GetOwner").GetValue<long>();
        long playerId = player.GetPlayerID();
        if (owner != 0 && owner != playerId)
            return true;

        // Reset zdoXp if the ID doesn't match
        long tombId = zdo.GetLong(TombIdHash, 0);
        long playerGraveId = 0;
        if (player.m_customData != null && player.m_customData.TryGetValue(SkillSouls.PlayerGraveIDKey, out var storedIdStr))
            long.TryParse(storedIdStr, out playerGraveId);

        // A tombstone whose id is not this player's latest grave loses its souls and may despawn,
        // so only the newest grave stays protected; an id of 0 keeps the tombstone.
        if (tombId != 0 && tombId != playerGraveId)
        {
            if (!view.IsOwner()) view.ClaimOwnership();
            zdo.Set(TombXpHash, 0);
            return true; // allow vanilla logic to run
        }

        return false; // skip vanilla logic this frame
    }

    [HarmonyPatch(typeof(TombStone), nameof(TombStone.GetHoverText)), HarmonyPostfix]
    private static void GetHoverTextPostfix(TombStone __instance, ref string __result)
    {
        // Text is only supplied when vanilla returned none, such as an empty tombstone.
        if (!string.IsNullOrEmpty(__result) || __instance == null) return;

        var fallback = "[<color=yellow><b>$KEY_Use</b></color>] Reclaim Souls";
        // Localize swaps the $KEY_Use token for the bound key; without a Localization instance the
        // raw string is shown.
        __result = Localization.instance != null ? Localization.instance.Localize(fallback) : fallback;
    }

    private static int GetHighestBiomeLevel(Heightmap.Biome biomeMask)
    {
        var highestIndex = 0;
        var foundLevel = false;

        for (var i = 0; i < BiomeLevelsBitmasks.Length; i++)
        {
            var biome = BiomeLevelsBitmasks[i];
            // Matches when every bit of that biome is set in the mask.
            if ((biomeMask & biome) == biome)
            {
                // Later indices overwrite earlier ones, so the highest match wins, e.g.
                // Meadows|Plains gives 4.
                highestIndex = i;
                foundLevel = true;
            }
        }

        return foundLevel ? highestIndex : (int)BiomeLevels.Unknown;
    }

    [HarmonyPatch(typeof(SpawnSystem), nameof(SpawnSystem.Awake)), HarmonyPostfix]
    private static void SpawnSystemAwakePostfix(SpawnSystem __instance)
    {
        if (__instance == null) return;

        // The table is built once; a missing spawn list returns before the flag is set, so a later
        // SpawnSystem can still build it.
        if (_creatureToBiomeLevelBuilt || __instance.m_spawnLists == null) return;

        CreatureToBiomeLevel.Clear();

        foreach (SpawnSystemList spawnSystemList in __instance.m_spawnLists)
        {
            if (spawnSystemList?.m_spawners == null) continue;
            foreach (SpawnSystem.SpawnData spawn in spawnSystemList.m_spawners)
            {
                if (spawn?.m_prefab == null) continue;
                var level = GetHighestBiomeLevel(spawn.m_biome);
                // An Unknown mask, such as ocean only, counts as Meadows, the lowest biome.
                level = level == (int)BiomeLevels.Unknown ? (int)BiomeLevels.Meadows : level;
                var prefabName = Utils.GetPrefabName(spawn.m_prefab);

                // A prefab listed by several spawners keeps its highest biome index.
                var currentLevel = CreatureToBiomeLevel.TryGetValue(prefabName, out var existingLevel) ? existingLevel : -1;
                if (level > currentLevel)
                    CreatureToBiomeLevel[prefabName] = level;
            }
        }

        // Handle legacy/unspawnable entries
        CreatureToBiomeLevel["Skeleton_Meadows"] = (int)BiomeLevels.Meadows;
        // These run after the scan and overwrite any scanned value for the same names.
        CreatureToBiomeLevel["Skeleton_Meadows_noarcher"] = (int)BiomeLevels.Meadows;
        CreatureToBiomeLevel["Eikthyr"] = (int)BiomeLevels.Meadows;
        CreatureToBiomeLevel["Skeleton"] = (int)BiomeLevels.BlackForest;
        CreatureToBiomeLevel["Skeleton_NoArcher"] = (int)BiomeLevels.BlackForest;
        CreatureToBiomeLevel["Skeleton_Poison"] = (int)BiomeLevels.BlackForest;
        CreatureToBiomeLevel["Ghost"] = (int)BiomeLevels.BlackForest;
        CreatureToBiomeLevel["Skeleton_Hildir"] = (int)BiomeLevels.BlackForest;
        CreatureToBiomeLevel["gd_king"] = (int)BiomeLevels.BlackForest;
        CreatureToBiomeLevel["Skeleton_Swamps_noarcher"] = (int)BiomeLevels.Swamp;
        CreatureToBiomeLevel["Bonemass"] = (int)BiomeLevels.Swamp;
        CreatureToBiomeLevel["Serpent"] = (int)BiomeLevels.Swamp;
        CreatureToBiomeLevel["Draugr"] = (int)BiomeLevels.Swamp;
        CreatureToBiomeLevel["Draugr_Ranged"] = (int)BiomeLevels.Swamp;
        CreatureToBiomeLevel["Surtling"] = (int)BiomeLevels.Swamp;
        CreatureToBiomeLevel["BogWitchKvastur"] = (int)BiomeLevels.Swamp;

        CreatureToBiomeLevel["Skeleton_Mountains"] = (int)BiomeLevels.Mountain;
        CreatureToBiomeLevel["Skeleton_Mountains_noarcher"] = (int)BiomeLevels.Mountain;
        CreatureToBiomeLevel["Bat"] = (int)BiomeLevels.Mountain;
        CreatureToBiomeLevel["Bat_Swamp"] = (int)BiomeLevels.Mountain;
        CreatureToBiomeLevel["Ulv"] = (int)BiomeLevels.Mountain;
        CreatureToBiomeLevel["Fenring_Cultist"] = (int)BiomeLevels.Mountain;
        CreatureToBiomeLevel["Fenring_Cultist_Hildir"] = (int)BiomeLevels.Mountain;
        CreatureToBiomeLevel["Dragon"] = (int)BiomeLevels.Mountain;

        CreatureToBiomeLevel["GoblinShaman"] = (int)BiomeLevels.Plains;
        CreatureToBiomeLevel["BlobTar"] = (int)BiomeLevels.Plains;
        CreatureToBiomeLevel["GoblinBruteBros"] = (int)BiomeLevels.Plains;
        CreatureToBiomeLevel["GoblinShaman_Hildir"] = (int)BiomeLevels.Plains;
        CreatureToBiomeLevel["GoblinKing"] = (int)BiomeLevels.Plains;

        CreatureToBiomeLevel["DvergerMage"] = (int)BiomeLevels.Mistlands;
        CreatureToBiomeLevel["DvergerMageFire"] = (int)BiomeLevels.Mistlands;
        CreatureToBiomeLevel["DvergerMageIce"] = (int)BiomeLevels.Mistlands;
        CreatureToBiomeLevel["DvergerMageSupport"] = (int)BiomeLevels.Mistlands;
        CreatureToBiomeLevel["SeekerQueen"] = (int)BiomeLevels.Mistlands;

        CreatureToBiomeLevel["Charred_Mage"] = (int)BiomeLevels.AshLands;
        CreatureToBiomeLevel["Morgen"] = (int)BiomeLevels.AshLands;
        CreatureToBiomeLevel["Charred_Melee_Dyrnwyn"] = (int)BiomeLevels.AshLands;
        CreatureToBiomeLevel["Fader"] = (int)BiomeLevels.AshLands;

        CreatureToBiomeLevel["ElakingMole"] = (int)BiomeLevels.DeepNorth;
        CreatureToBiomeLevel["FallenWarrior"] = (int)BiomeLevels.DeepNorth;
        CreatureToBiomeLevel["TrollFrost"] = (int)BiomeLevels.DeepNorth;
        CreatureToBiomeLevel["JotunWarriorDualWield"] = (int)BiomeLevels.DeepNorth;
        CreatureToBiomeLevel["BlobMork"] = (int)BiomeLevels.DeepNorth;
        CreatureToBiomeLevel["BlobMorkMini"] = (int)BiomeLevels.DeepNorth;
        CreatureToBiomeLevel["DvergerDeepNorth"] = (int)BiomeLevels.DeepNorth;
        CreatureToBiomeLevel["GoblinDeepNorth"] = (int)BiomeLevels.DeepNorth;
        CreatureToBiomeLevel["FrozenKing"] = (int)BiomeLevels.DeepNorth;

        CreatureToBiomeLevel["Aspect_Eikthyr"] = (int)BiomeLevels.DeepNorth;
        CreatureToBiomeLevel["Aspect_Elder"] = (int)BiomeLevels.DeepNorth;
        CreatureToBiomeLevel["Aspect_Bonemass"] = (int)BiomeLevels.DeepNorth;
        CreatureToBiomeLevel["Aspect_Moder"] = (int)BiomeLevels.DeepNorth;
        CreatureToBiomeLevel["Aspect_Yagluth"] = (int)BiomeLevels.DeepNorth;
        CreatureToBiomeLevel["Aspect_SeekerQueen"] = (int)BiomeLevels.DeepNorth;
        CreatureToBiomeLevel["Aspect_Fader"] = (int)BiomeLevels.DeepNorth;
        CreatureToBiomeLevel["FrozenKing_p2"] = (int)BiomeLevels.DeepNorth;
        CreatureToBiomeLevel["FrozenKing_p3"] = (int)BiomeLevels.DeepNorth;

        // Set only after a full pass, which blocks rebuilding for the rest of the session.
        _creatureToBiomeLevelBuilt = true;
    }
}
