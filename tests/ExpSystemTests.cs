using UnityEngine;
using Xunit;
using static SkillSouls.Example.Host;

// The mod keeps its tables and staging in static fields, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SkillSouls.Tests;

/// <summary>
/// Souls from kills, graves and tombstones. Greydwarf: health 40, best item 14, Black Forest, so
/// (40^0.6 + 15^1.3) * 4 = 171 souls at star level 1.
/// </summary>
public class ExpSystemTests
{
    private static readonly Vector3 Near = new(10f, 0f, 0f);

    public ExpSystemTests()
    {
        Start();
        NewPlayer();
    }

    /// <summary>Troll's best item is in a random set (70 pierce + 5.4 fire = 75; health 600,
    /// Mountain) and Seeker's fixed 120 replaces its own 10 (health 100, Mistlands).</summary>
    [Fact]
    public void SceneStartTakesTheHighestItemDamageAndTheFixedOverrides()
    {
        Assert.Equal(2600, Kill("Troll", Near));
        Assert.Equal(6310, Kill("Seeker", Near));
    }

    /// <summary>Troll spawns in Black Forest and Mountain and keeps Mountain; a later spawn system
    /// that puts it in the Deep North changes nothing.</summary>
    [Fact]
    public void SpawnSystemAssignsTheHighestBiomeOnlyOnce()
    {
        StartSpawnSystem((Prefabs.transform.Find("Troll").gameObject, Heightmap.Biome.DeepNorth));
        Assert.Equal(2600, Kill("Troll", Near));
    }

    [Fact]
    public void VanillaSkillGainIsOff()
    {
        LocalPlayer.GetSkills().RaiseSkill(Skills.SkillType.Run, 5f);
        Assert.Equal(0f, LocalPlayer.GetSkills().GetSkillLevel(Skills.SkillType.Run));
    }

    [Fact]
    public void NearbyKillAddsSoulsButNotTamedPlayerFactionOrFarOnes()
    {
        SetSouls(29);
        Assert.Equal(171, Kill("Greydwarf", Near));
        Assert.Equal("200", LocalPlayer.m_customData[SkillSouls.PlayerXPKey]);
        Assert.Equal(0, Kill("Greydwarf", Near, c => c.m_tamed = true));
        Assert.Equal(0, Kill("Greydwarf", Near, c => c.m_faction = Character.Faction.Players));
        Assert.Equal(0, Kill("Greydwarf", new Vector3(151f, 0f, 0f)));
    }

    /// <summary>Star level 3 counts four times, level 5 is capped at ten times, a boss triples.</summary>
    [Fact]
    public void StarLevelsDoubleSoulsUpToTenTimesAndBossesTriple()
    {
        Assert.Equal(687, Kill("Greydwarf", Near, c => c.m_level = 3));
        Assert.Equal(1717, Kill("Greydwarf", Near, c => c.m_level = 5));
        Assert.Equal(515, Kill("Greydwarf", Near, c => c.m_boss = true));
    }

    /// <summary>Boar (health 30) has no items and no spawner: damage 0 and the biome it died in,
    /// Plains from a heightmap there, else Meadows from the world generator.</summary>
    [Fact]
    public void CreatureMissingFromTheTablesUsesNoDamageAndTheBiomeWhereItDied()
    {
        var heightmap = new GameObject("Heightmap", typeof(Heightmap)).GetComponent<Heightmap>();
        heightmap.m_biome = Heightmap.Biome.Plains;
        heightmap.transform.position = new Vector3(0f, 0f, 100f);
        Assert.Equal(86, Kill("Boar", heightmap.transform.position));
        Object.Destroy(heightmap.gameObject);
        Assert.Equal(17, Kill("Boar", Near));
    }

    [Fact]
    public void DeathMovesSoulsToTheGraveAndTagsTheTombstoneASecondLater()
    {
        SetSouls(500);
        LocalPlayer.OnDeath();
        Assert.Equal(0, Souls);
        Assert.Equal("500", LocalPlayer.m_customData[SkillSouls.PlayerGraveXPKey]);
        MonoBehaviour.StepCoroutines(0.9f);
        Assert.Null(GraveTombstone());
        MonoBehaviour.StepCoroutines(0.1f);
        Assert.Equal(500, TombSouls(GraveTombstone()));
    }

    [Fact]
    public void UsingTheTombstoneGivesTheSoulsBack()
    {
        SetSouls(500);
        var tombstone = DieAndWait();
        SetSouls(50);
        // Another nearby peer holds the tombstone; using it claims it.
        tombstone.GetComponent<ZNetView>().GetZDO().m_owner = 2;
        tombstone.Interact(LocalPlayer, true);
        Assert.Equal(50, Souls);
        tombstone.Interact(LocalPlayer, false);
        Assert.Equal(550, Souls);
        Assert.True(tombstone.GetComponent<ZNetView>().IsOwner());
        Assert.Equal(0, TombSouls(tombstone));
        Assert.Equal("0", LocalPlayer.m_customData[SkillSouls.PlayerGraveXPKey]);
    }

    [Fact]
    public void TombstoneIsHeldFromDespawningWhileItHoldsSouls()
    {
        SetSouls(500);
        var tombstone = DieAndWait();
        tombstone.UpdateDespawn();
        Assert.True(tombstone);
        tombstone.Interact(LocalPlayer, false);
        tombstone.UpdateDespawn();
        Assert.False(tombstone);
    }

    [Fact]
    public void TombstoneHoverTextOffersToReclaimSouls()
    {
        SetSouls(500);
        Assert.Equal("[<color=yellow><b>E</b></color>] Reclaim Souls", DieAndWait().GetHoverText());
    }

    /// <summary>After a second death the first tombstone is not the player's grave: using it gives
    /// nothing, and its souls are dropped so it may despawn.</summary>
    [Fact]
    public void OlderTombstoneGivesNothingAndLosesItsSouls()
    {
        SetSouls(500);
        var first = DieAndWait();
        SetSouls(300);
        DieAndWait();
        first.Interact(LocalPlayer, false);
        Assert.Equal(0, Souls);
        first.UpdateDespawn();
        Assert.False(first);
    }
}
