/*
 * Stand-in for the game's own types that SkillSouls calls, with only those members and the fields
 * a host sets: plain data and behaviour with no network, rendering, saving or inventory. Methods
 * that SkillSouls patches are kept from inlining so Harmony can patch them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class StringExtensionMethods
{
    /// <summary>FNV-1a over the string's characters, so the same text gives the same number on
    /// every run.</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            var hash = (int)2166136261;
            foreach (var c in str) hash = (hash ^ c) * 16777619;
            return hash;
        }
    }
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject) => gameObject.name.Replace("(Clone)", "");
}

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        Meadows = 1, BlackForest = 2, Swamp = 4, Mountain = 8, Plains = 16, Mistlands = 32, AshLands = 64, DeepNorth = 128,
    }

    public Biome m_biome;
    public float m_width = 64f;

    /// <summary>The loaded heightmap whose square, centred on its position, holds the point.</summary>
    public static Heightmap FindHeightmap(Vector3 point) =>
        FindObjectsByType<Heightmap>(FindObjectsSortMode.None).FirstOrDefault(h =>
            Math.Abs(point.x - h.transform.position.x) <= h.m_width / 2 && Math.Abs(point.z - h.transform.position.z) <= h.m_width / 2);

    public Biome GetBiome(Vector3 point) => m_biome;
}

public class WorldGenerator
{
    public static WorldGenerator instance;

    /// <summary>Rings of 1500 units around the world centre, Meadows first and one biome each.</summary>
    public Heightmap.Biome GetBiome(float wx, float wy) =>
        (Heightmap.Biome)(1 << Math.Min((int)(Math.Sqrt(wx * wx + wy * wy) / 1500), 7));
}

public class ZDO
{
    public const long LocalSessionId = 1;

    private readonly Dictionary<int, int> ints = new();
    private readonly Dictionary<int, long> longs = new();

    /// <summary>Session that may write this ZDO; one made on this client starts as its own.</summary>
    public long m_owner = LocalSessionId;

    public int GetInt(int hash, int defaultValue = 0) => ints.TryGetValue(hash, out var value) ? value : defaultValue;
    public long GetLong(int hash, long defaultValue = 0) => longs.TryGetValue(hash, out var value) ? value : defaultValue;
    public void Set(int hash, int value) => ints[hash] = value;
    public void Set(int hash, long value) => longs[hash] = value;
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo = new();

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
    public bool IsOwner() => m_zdo.m_owner == ZDO.LocalSessionId;
    public void ClaimOwnership() => m_zdo.m_owner = ZDO.LocalSessionId;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => instance = this;
}

public class SpawnSystemList : MonoBehaviour
{
    public List<SpawnSystem.SpawnData> m_spawners = new();
}

public class SpawnSystem : MonoBehaviour
{
    public class SpawnData
    {
        public GameObject m_prefab;
        public Heightmap.Biome m_biome;
    }

    public List<SpawnSystemList> m_spawnLists = new();

    /// <summary>The game starts spawning here; the stand-in spawns nothing.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
    }
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public class SharedData
        {
            public DamageTypes m_damages;
        }

        public SharedData m_shared = new();
    }

    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_fire, m_frost, m_lightning, m_poison;
    }

    public ItemData m_itemData = new();
}

public class SEMan
{
    public static readonly int s_statusEffectResting = "Resting".GetStableHashCode();
    public static readonly int s_statusEffectCampFire = "CampFire".GetStableHashCode();

    /// <summary>Name hashes of the status effects the character has now.</summary>
    public HashSet<int> m_statusEffects = new();

    public bool HaveStatusEffect(int nameHash) => m_statusEffects.Contains(nameHash);
}

public class Character : MonoBehaviour
{
    public enum Faction { Players, ForestMonsters }

    public float m_health = 10f;
    public Faction m_faction = Faction.ForestMonsters;
    public bool m_tamed;
    public bool m_boss;
    public int m_level = 1;
    private SEMan m_seman = new();

    public bool IsPlayer() => this is Player;
    public bool IsTamed() => m_tamed;
    public bool IsBoss() => m_boss;
    public int GetLevel() => m_level;
    public Vector3 GetCenterPoint() => transform.position;
    public SEMan GetSEMan() => m_seman;

    /// <summary>The body is removed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnDeath() => Destroy(gameObject);
}

public class Humanoid : Character
{
    public class ItemSet
    {
        public GameObject[] m_items = [];
    }

    public GameObject[] m_defaultItems = [];
    public GameObject[] m_randomWeapon = [];
    public ItemSet[] m_randomSets = [];
}

public class Skills
{
    public enum SkillType { Swords, Axes, Run }

    public class SkillDef
    {
        public SkillType m_skill;
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level;
        public float m_accumulator;
    }

    private readonly Dictionary<SkillType, Skill> m_skillData = new();

    /// <summary>The skill's record, made at level 0 on first use.</summary>
    public Skill GetSkill(SkillType skillType)
    {
        if (!m_skillData.TryGetValue(skillType, out var skill))
        {
            m_skillData[skillType] = skill = new Skill { m_info = new SkillDef { m_skill = skillType } };
        }
        return skill;
    }

    public List<Skill> GetSkillList() => m_skillData.Values.ToList();
    public float GetSkillLevel(SkillType skillType) => GetSkill(skillType).m_level;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RaiseSkill(SkillType skillType, float factor = 1f) => GetSkill(skillType).m_level += factor;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public Dictionary<string, string> m_customData = new();
    public long m_playerID;
    private GameObject m_tombstone;
    private readonly Skills m_skills = new();

    public long GetPlayerID() => m_playerID;
    public Skills GetSkills() => m_skills;

    public void OnSkillLevelup(Skills.SkillType skill, float level) =>
        MessageHud.instance?.ShowMessage(MessageHud.MessageType.TopLeft, $"Skill increased {skill}: {level}");

    /// <summary>The game leaves a grave for the items carried; the stand-in carries none, so it
    /// leaves none, and the object stays for the host to respawn.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnDeath()
    {
    }
}

public class TombStone : MonoBehaviour
{
    private long m_playerId;

    public void Setup(string ownerName, long ownerUID) => m_playerId = ownerUID;

    private long GetOwner() => m_playerId;

    // The stand-in holds no items: using it takes nothing, it has nothing to show, and it despawns.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold) => false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateDespawn() => Destroy(gameObject);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => "";
}

public class GuiBar : MonoBehaviour
{
    public float m_maxValue = 1f;
    public float m_value;

    public void SetMaxValue(float max) => m_maxValue = max;
    public void SetValue(float value) => m_value = value;
}

public class SkillsDialog : MonoBehaviour
{
    public RectTransform m_listRoot;
    public GameObject m_elementPrefab;
    public float m_spacing = 54f;
    public float m_baseListSize;
    public ScrollRect skillListScrollRect;
    public Scrollbar scrollbar;
    private List<GameObject> m_elements = new();

    /// <summary>Shows the dialog with one row per skill, from the row prefab, under the list root.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Player player)
    {
        gameObject.SetActive(true);
        m_elements.ForEach(Destroy);
        m_elements.Clear();
        foreach (var skill in player.GetSkills().GetSkillList())
        {
            var row = Instantiate(m_elementPrefab, m_listRoot, false);
            row.SetActive(true);
            ((RectTransform)row.transform).anchoredPosition = new Vector2(0f, -m_elements.Count * m_spacing);
            row.transform.Find("name").GetComponent<TMP_Text>().text = skill.m_info.m_skill.ToString();
            row.transform.Find("leveltext").GetComponent<TMP_Text>().text = ((int)skill.m_level).ToString();
            m_elements.Add(row);
        }
    }

    public void OnClose() => gameObject.SetActive(false);
}

public class MessageHud
{
    public enum MessageType { TopLeft, Center }

    public static MessageHud instance;

    /// <summary>Every message shown, oldest first.</summary>
    public List<string> m_messages = new();

    public void ShowMessage(MessageType type, string text) => m_messages.Add(text);
}

public class Localization
{
    public static Localization instance;

    public Dictionary<string, string> m_translations = new();

    /// <summary>Replaces each $word with its translation, or with the bare word when there is none.</summary>
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out var word) ? word : m.Groups[1].Value);
}

public class PlayerProfile
{
    private readonly string m_playerName;
    private readonly long m_playerID;

    public PlayerProfile(string playerName, long playerID) => (m_playerName, m_playerID) = (playerName, playerID);

    public string GetName() => m_playerName;
    public long GetPlayerID() => m_playerID;
}

public class Game
{
    public static Game instance;

    public PlayerProfile m_playerProfile;

    public PlayerProfile GetPlayerProfile() => m_playerProfile;
}
