/*
 * Patches the skills dialog so that, after the game builds it, each skill row grows to hold a
 * strip with minus and plus buttons and a level/cost label, and the frame gains a balance label
 * and an Apply button. The balance is an integer stored as a string in the player's custom data.
 * Clicks on the row buttons change only the static staging state (base levels, per-skill deltas,
 * running cost), and the plus buttons are re-evaluated against balance and resting status after
 * each change. Apply checks resting, balance and staged changes, writes the new levels, deducts
 * the cost, clears the staging and closes the dialog. The next Setup then rebuilds everything from
 * the game's own levels.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SkillSouls
{
    /// <summary>
    /// Harmony runs the Postfix after every SkillsDialog.Setup call, so each piece of UI is found
    /// by name and reused rather than added again each time the dialog opens.
    /// </summary>
    [HarmonyPatch(typeof(SkillsDialog), "Setup")]
    public static class SkillsDialogRowControlsPatch
    {
        /// <summary>
        /// Row height recorded the first time each row object is seen, keyed by its instance ID, so
        /// repeated Setup calls add ExtraRowHeight to the original height instead of stacking
        /// growth.
        /// </summary>
        private static readonly Dictionary<int, float> BaseRowHeights = new Dictionary<int, float>();
        /// <summary>
        /// Original dialog row spacing per dialog instance, kept for the same reason as
        /// BaseRowHeights.
        /// </summary>
        private static readonly Dictionary<int, float> BaseSpacings = new Dictionary<int, float>();
        /// <summary>
        /// Levels the staging starts from, taken as the floor of each skill's level when the dialog
        /// is set up and updated after Apply.
        /// </summary>
        private static Dictionary<Skills.SkillType, int> currentSkillLevels = new Dictionary<Skills.SkillType, int>();
        /// <summary>
        /// Pending level changes per skill, never below zero through the UI because the minus
        /// button turns off when a delta reaches zero.
        /// </summary>
        private static Dictionary<Skills.SkillType, int> stagedSkillDeltas = new Dictionary<Skills.SkillType, int>();
        /// <summary>
        /// Sum of the costs of all staged steps across skills; it rises or falls by one step's cost
        /// on each click and is cleared on Setup and after Apply.
        /// </summary>
        private static int totalStagedCost = 0;

        /// <summary>
        /// Added to each row's height and also used for the list height and as the horizontal inset
        /// of text labels.
        /// </summary>
        private const float ExtraRowHeight = 36f;
        private const float StripHeight = 22f;
        private const float StripBottomMargin = 4f;
        private const float HorizontalEdgeMargin = 6f;
        private const float ButtonWidth = 24f;
        private const float LabelGap = 6f;
        /// <summary>
        /// The names of these two groups let later Setup calls find the groups already built under
        /// a row.
        /// </summary>
        private const string VanillaGroupName = "Mod_VanillaGroup";
        private const string ControlsGroupName = "Mod_ControlsGroup";


        [HarmonyPostfix]
        private static void Postfix(SkillsDialog __instance, Player player)
        {
            // Without a dialog or player there is nothing to attach to or read a balance from.
            if (__instance == null || player == null)
            {
                return;
            }

            var skills = player.GetSkills();
            if (skills == null)
            {
                return;
            }

            var skillsFrame = __instance.transform.Find("SkillsFrame");
            var skillList = skills.GetSkillList();
            var traverse = Traverse.Create(__instance);
            var elements = traverse.Field("m_elements").GetValue<List<GameObject>>();

            // Any of these may be missing, and every later step needs all three.
            if (skillList == null || elements == null || skillsFrame == null)
            {
                return;
            }

            int currentXP = 0;
            // A missing key or a string that will not parse leaves the balance at 0, because
            // TryParse writes 0 on failure.
            if (player.m_customData.TryGetValue(SkillSouls.PlayerXPKey, out string xpStr))
            {
                int.TryParse(xpStr, out currentXP);
            }

            // --- FRAME UI ELEMENTS ---

            TMP_Text templateText = __instance.GetComponentInChildren<TMP_Text>(true);
            // Top left XP label
            var frameRect = skillsFrame as RectTransform;
            // EnsureTextLabel gives the label its default stretched layout, so the anchors and
            // size set next must follow it to take effect.
            var frameExpLabel = EnsureTextLabel(frameRect, "Mod_SkillsFrameExpLabel", templateText);
            frameExpLabel.alignment = TextAlignmentOptions.Right;
            var expRect = frameExpLabel.rectTransform;
            expRect.anchorMin = new Vector2(0f, 1f);
            expRect.anchorMax = new Vector2(0f, 1f);
            expRect.pivot = new Vector2(0f, 1f);
            expRect.sizeDelta = new Vector2(90f, 45f);
            expRect.anchoredPosition = new Vector2(0f, 0f);
            frameExpLabel.text = $"☀ {currentXP:N0}";
            frameExpLabel.fontSize = 17f;

            // Reopening the dialog drops any staging that was not applied, so the running cost
            // starts again from zero.
            totalStagedCost = 0;

            // --- ROW ADJUSTMENTS ---
            int instanceId = __instance.GetInstanceID();
            // The dialog's own spacing is read on every call, but only the first value seen for
            // this instance is kept as the baseline.
            float spacing = traverse.Field("m_spacing").GetValue<float>();
            if (!BaseSpacings.ContainsKey(instanceId))
            {
                BaseSpacings[instanceId] = spacing;
            }

            float baseSpacingVal = BaseSpacings[instanceId];
            float spacingOverlapTuning = -8f; // Increase positive value to increase gap between rows.
            // With the tuning at -8 the floor is 40 - 8 + 36 = 68, so rows are at least 68 units
            // apart even when the dialog's spacing was smaller.
            float targetSpacing = Mathf.Max(baseSpacingVal, 40f + spacingOverlapTuning + ExtraRowHeight);
            
            // Skills and row objects are paired by index, and the shorter list bounds the loop so
            // neither is read past its end.
            int count = Mathf.Min(skillList.Count, elements.Count);
            for (int i = 0; i < count; i++)
            {
                var skill = skillList[i];
                var row = elements[i];
                // Hidden rows get no controls and no staging entry.
                if (row == null || !row.activeSelf)
                {
                    continue;
                }

                var rowRect = row.transform as RectTransform;
                if (rowRect != null)
                {
                    int rowId = row.GetInstanceID();
                    if (!BaseRowHeights.ContainsKey(rowId))
                    {
                        BaseRowHeights[rowId] = rowRect.rect.height;
                    }

                    // Force rows to be anchored to top so growing height doesn't overlap neighbours
                    var rPivot = rowRect.pivot;
                    // With the pivot at the top, SetSizeWithCurrentAnchors grows the row downward
                    // only, keeping its top edge fixed.
                    rPivot.y = 1f;
                    rowRect.pivot = rPivot;

                    float newHeight = BaseRowHeights[rowId] + ExtraRowHeight;
                    
                    rowRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
                    // Each row is placed from its index, not from the dialog's layout: row 3 with
                    // the 68 spacing sits at y = -204.
                    rowRect.anchoredPosition = new Vector2(rowRect.anchoredPosition.x, -i * targetSpacing);
                    
                    // Runs after the resize so the group can keep the original height at the top
                    // of the enlarged row.
                    EnsureVanillaGroup(row.transform, rowRect);
                }
                // The controls strip is built even when the row has no RectTransform; it is
                // attached to the row's transform either way.
                var ctrlGroup = EnsureControlsGroup(row.transform);

                Skills.SkillType skillType = skill.m_info.m_skill;
                int currentLevel = Mathf.FloorToInt(skill.m_level);
                currentSkillLevels[skillType] = currentLevel;
                // Every visible row starts unstaged here, which also discards deltas left from an
                // earlier opening of the dialog.
                stagedSkillDeltas[skillType] = 0;
                // Cost of the next level from the current one, for example 30 at level 0 and 2083
                // at level 10.
                int cost = GetUpgradeCost(currentLevel);

                var rowText = row.transform.GetComponentInChildren<TMP_Text>(true);
                var minusBtn = EnsureSideButton(ctrlGroup, "Mod_MinusBtn", "-", true, rowText);
                var plusBtn = EnsureSideButton(ctrlGroup, "Mod_PlusBtn", "+", false, rowText);
                var costText = EnsureTextLabel(ctrlGroup, "Mod_CostText", rowText);
                // This runs once per row. When the button already exists, each call finds it by
                // name and rebinds it to the same Apply action.
                EnsureApplyButton(skillsFrame, templateText, () => ApplyStagedSkills(__instance, player));

                costText.text = currentLevel >= 100 ? "MAX" : $"Lv. {currentLevel}                ☀ {cost:N0}";

                // The minus button starts off because nothing is staged yet; the plus state set
                // here is only provisional until UpdatePlusButtons runs below.
                SetButtonInteractable(minusBtn, false);
                SetButtonInteractable(plusBtn, currentLevel < 100);

                // Row buttons survive between Setup calls, so old listeners are removed first;
                // otherwise one click would fire every listener added on earlier openings.
                minusBtn.onClick.RemoveAllListeners();
                minusBtn.onClick.AddListener(() => AdjustSkill(row, costText, frameExpLabel, minusBtn, plusBtn, player, skillType, -1));

                plusBtn.onClick.RemoveAllListeners();
                plusBtn.onClick.AddListener(() => AdjustSkill(row, costText, frameExpLabel, minusBtn, plusBtn, player, skillType, 1));
            }

            // Turns off plus buttons the player cannot afford or may not use while not resting.
            UpdatePlusButtons(__instance, player);

            // --- LIST CLIPPING ---
            var listRoot = traverse.Field("m_listRoot").GetValue<RectTransform>();
            var baseListSize = traverse.Field("m_baseListSize").GetValue<float>();

            if (listRoot != null)
            {
                // The content must fit every skill at the new spacing plus one extra row height:
                // 20 skills at 68 need 20 * 68 + 36 = 1396 units, unless the dialog's base size is
                // larger.
                float requiredHeight = Mathf.Max(baseListSize, (skillList.Count * targetSpacing) + ExtraRowHeight);
                listRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, requiredHeight);
            }

            // Adjust scrollbar size so the handle reflects the visible portion.
            var scrollRect = traverse.Field("skillListScrollRect").GetValue<ScrollRect>();
            var scrollbar = traverse.Field("scrollbar").GetValue<Scrollbar>();
            if (scrollRect != null && scrollbar != null && listRoot != null)
            {
                var viewRect = scrollRect.transform as RectTransform;
                if (viewRect != null)
                {
                    float contentHeight = listRoot.rect.height;
                    if (contentHeight > 0f)
                    {
                        float viewHeight = viewRect.rect.height;
                        // The handle takes the visible share of the content: a 400-unit view over
                        // 1396 units of content gives about 0.29.
                        scrollbar.size = viewHeight / contentHeight;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the strip that holds the row's buttons and cost text, creating it on the first
        /// call for a row and resetting its layout on every call.
        /// </summary>
        private static RectTransform EnsureControlsGroup(Transform rowTransform)
        {
            var existing = rowTransform.Find(ControlsGroupName);
            RectTransform ctrlRect;
            if (existing != null)
            {
                ctrlRect = existing as RectTransform;
            }
            else
            {
                var go = new GameObject(ControlsGroupName, typeof(RectTransform));
                go.transform.SetParent(rowTransform, false);
                ctrlRect = go.GetComponent<RectTransform>();
            }

            // Stretches the strip across the row's full width and pins it to the bottom edge, 4
            // units up and 22 units high, inside the height the row gained.
            ctrlRect.anchorMin = new Vector2(0f, 0f);
            ctrlRect.anchorMax = new Vector2(1f, 0f);
            ctrlRect.pivot = new Vector2(0.5f, 0f);
            ctrlRect.anchoredPosition = new Vector2(0f, StripBottomMargin);
            ctrlRect.sizeDelta = new Vector2(0f, StripHeight);
            return ctrlRect;
        }

        /// <summary>
        /// Moves the row's original children into one group pinned to the top at the row's original
        /// height, so the space added below stays free for the controls strip.
        /// </summary>
        private static RectTransform EnsureVanillaGroup(Transform rowTransform, RectTransform rowRect)
        {
            int rid = rowRect.gameObject.GetInstanceID();
            // Normally the recorded original height; the live height is used only when the row was
            // never recorded.
            float originalHeight = BaseRowHeights.TryGetValue(rid, out float bh) ? bh : rowRect.rect.height;

            var existing = rowTransform.Find(VanillaGroupName) as RectTransform;
            // Later calls only re-apply the layout, because the original children were already
            // moved in on the first call.
            if (existing != null)
            {
                existing.anchorMin = new Vector2(0f, 1f);
                existing.anchorMax = new Vector2(1f, 1f);
                existing.pivot = new Vector2(0f, 1f);
                existing.sizeDelta = new Vector2(0f, originalHeight);
                existing.anchoredPosition = new Vector2(0f, -8f);
                return existing;
            }

            // Children are collected first and moved afterwards, since reparenting while looping
            // by index would shift the remaining indices and skip children.
            var toReparent = new List<Transform>();
            for (int i = 0; i < rowTransform.childCount; i++)
            {
                var ch = rowTransform.GetChild(i);
                // The background and every added object stay direct children of the row, so the
                // background keeps covering the whole enlarged row.
                if (ch.name == VanillaGroupName || ch.name == ControlsGroupName || ch.name.StartsWith("Mod_") || ch.name == "bkg")
                {
                    continue;
                }

                toReparent.Add(ch);
                // Hide vanilla level text to avoid duplicates when we show adjusted level
                if (ch.name == "currentlevel")
                {
                    // The row's level is shown by the added cost label, which is why this text is
                    // hidden; it is still moved into the group.
                    ch.gameObject.SetActive(false);
                }
            }

            var g = new GameObject(VanillaGroupName, typeof(RectTransform));
            var gRect = g.GetComponent<RectTransform>();
            g.transform.SetParent(rowTransform, false);
            gRect.anchorMin = new Vector2(0f, 1f);
            gRect.anchorMax = new Vector2(1f, 1f);
            gRect.pivot = new Vector2(0f, 1f);
            gRect.sizeDelta = new Vector2(0f, originalHeight);
            gRect.anchoredPosition = new Vector2(0f, -8f);

            foreach (var ch in toReparent)
            {
                ch.SetParent(g.transform, false);
            }

            // Sibling order sets draw order, so the group is drawn after the row's first child and
            // before any later ones.
            g.transform.SetSiblingIndex(1); // Right after bkg

            return gRect;
        }

        /// <summary>
        /// Cost grows steeply with level: 30 + 5.4 * L^2.58, rounded, gives 35 at level 1, 2083 at
        /// level 10 and 2656 at level 11.
        /// </summary>
        private static int GetUpgradeCost(int currentLevel)
        {
            return Mathf.RoundToInt(30f + (5.4f * Mathf.Pow(currentLevel, 2.58f)));
        }

        /// <summary>
        /// Returns a button at the left or right end of the strip, building an image, a button and
        /// a centred text child on first use, or relabelling the existing one on later calls.
        /// </summary>
        private static Button EnsureSideButton(RectTransform parentRect, string objName, string label, bool isLeft, TMP_Text refTmp)
        {
            var existing = parentRect.Find(objName);
            Button button;
            RectTransform rect;

            if (existing != null)
            {
                rect = existing as RectTransform;
                button = existing.GetComponent<Button>();
                var tmpText = existing.GetComponentInChildren<TMP_Text>(true);
                if (tmpText != null)
                {
                    tmpText.text = label;
                }
            }
            else
            {
                var go = new GameObject(objName, typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(Button));
                go.transform.SetParent(parentRect, false);
                rect = go.GetComponent<RectTransform>();

                var img = go.GetComponent<UnityEngine.UI.Image>();
                img.color = new Color(0.2f, 0.2f, 0.2f, 0.95f);

                button = go.GetComponent<Button>();
                // The image is the target graphic, so both the button's state tint and
                // SetButtonInteractable's alpha changes act on it.
                button.targetGraphic = img;

                var txtObj = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
                txtObj.transform.SetParent(go.transform, false);
                var txtRect = txtObj.GetComponent<RectTransform>();
                txtRect.anchorMin = Vector2.zero;
                txtRect.anchorMax = Vector2.one;
                txtRect.offsetMin = Vector2.zero;
                txtRect.offsetMax = Vector2.zero;

                var tmp = txtObj.GetComponent<TextMeshProUGUI>();
                if (refTmp != null)
                {
                    tmp.font = refTmp.font;
                }
                tmp.text = label;
                tmp.fontSize = 15f;
                tmp.alignment = TextAlignmentOptions.Center;
                tmp.color = Color.white;
                // The label ignores raycasts so clicks pass through to the button's image.
                tmp.raycastTarget = false;
            }

            // The same value sets anchor and pivot, so a left button's left edge sits on the
            // strip's left edge and a right button's right edge sits 4 units in from the strip's
            // right edge.
            float pivotX = isLeft ? 0f : 1f;

            rect.anchorMin = new Vector2(pivotX, 0f);
            rect.anchorMax = new Vector2(pivotX, 1f);
            rect.pivot = new Vector2(pivotX, 0.5f);
            // A width of 24 and zero extra height make the button fill the strip's full height.
            rect.sizeDelta = new Vector2(ButtonWidth, 0f);
            rect.anchoredPosition = new Vector2(isLeft ? 0f : -4f, 0f);

            return button;
        }

        /// <summary>
        /// Returns a text object under the parent, created with the font of the reference text,
        /// size 13 and a gold colour, or found by name if it exists, and always reset to a
        /// stretched layout.
        /// </summary>
        private static TMP_Text EnsureTextLabel(RectTransform parentRect, string objName, TMP_Text refTmp)
        {
            var existing = parentRect.Find(objName);
            TMP_Text text;
            RectTransform rect;

            if (existing != null)
            {
                rect = existing as RectTransform;
                text = existing.GetComponent<TMP_Text>();
            }
            else
            {
                var go = new GameObject(objName, typeof(RectTransform), typeof(TextMeshProUGUI));
                go.transform.SetParent(parentRect, false);
                rect = go.GetComponent<RectTransform>();

                var tmp = go.GetComponent<TextMeshProUGUI>();
                if (refTmp != null)
                {
                    tmp.font = refTmp.font;
                }
                tmp.fontSize = 13f;
                tmp.alignment = TextAlignmentOptions.Center;
                tmp.color = new Color(1f, 0.85f, 0.4f, 1f);
                tmp.raycastTarget = false;
                text = tmp;
            }

            // The 36-unit inset on each side keeps the text clear of the 24-unit buttons at the
            // ends of the strip.
            float inset = ExtraRowHeight;
            rect.anchorMin = new Vector2(0f, 0f);
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.offsetMin = new Vector2(inset, 0f);
            rect.offsetMax = new Vector2(-inset, 0f);

            return text;
        }



        /// <summary>
        /// Returns the Apply button in the frame, cloning the dialog's close button the first time,
        /// or null when the frame or the close button is missing.
        /// </summary>
        private static Button EnsureApplyButton(Transform skillsFrame, TMP_Text refTmp, UnityAction onApplyClick)
        {
            if (skillsFrame == null)
            {
                return null;
            }

            // Reuse the existing instance if there is one
            var existing = skillsFrame.Find("Mod_ApplyButton");
            Button button;
            if (existing != null)
            {
                button = existing.GetComponent<Button>();
            }
            else
            {
                // Clone the close button logic for consistency
                var closeButtonObj = skillsFrame.Find("Closebutton");
                if (closeButtonObj == null)
                {
                    return null;
                }

                // The clone brings over the close button's look and its child objects, and its old
                // listeners are removed just below.
                var btnGo = UnityEngine.Object.Instantiate(closeButtonObj.gameObject, skillsFrame, false);
                btnGo.name = "Mod_ApplyButton";

                button = btnGo.GetComponent<Button>();
            }

            // Only the action passed in stays bound, whether the button was just cloned or reused.
            button.onClick.RemoveAllListeners();
            if (onApplyClick != null)
            {
                button.onClick.AddListener(onApplyClick);
            }

            var applyRect = button.GetComponent<RectTransform>();
            applyRect.anchorMin = new Vector2(0f, 1f);
            applyRect.anchorMax = new Vector2(0f, 1f);
            applyRect.pivot = new Vector2(0f, 1f);
            applyRect.sizeDelta = new Vector2(44f, 30f);
            // Places a 44 by 30 button 104 units right of and 9 units below the frame's top-left
            // corner, beside the balance label, which is 90 units wide.
            applyRect.anchoredPosition = new Vector2(104f, -9f);

            // A label is created only when the cloned button has no text child of its own.
            var label = button.GetComponentInChildren<TMP_Text>(true);
            if (label == null)
            {
                var textObj = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
                textObj.transform.SetParent(button.transform, false);
                var tr = textObj.GetComponent<RectTransform>();
                tr.anchorMin = Vector2.zero;
                tr.anchorMax = Vector2.one;
                tr.offsetMin = Vector2.zero;
                tr.offsetMax = Vector2.zero;
                var tmp = textObj.GetComponent<TextMeshProUGUI>();
                if (refTmp != null)
                {
                    tmp.font = refTmp.font;
                }
                label = tmp;
            }

            label.text = "Apply";
            label.fontSize = 13f;
            label.alignment = TextAlignmentOptions.Center;
            label.raycastTarget = false;

            return button;
        }

        /// <summary>
        /// True when any skill has a non-zero staged change.
        /// </summary>
        private static bool HasAnyStagedDelta()
        {
            foreach (var d in stagedSkillDeltas.Values)
            {
                if (d != 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Commits the staging in one step and closes the dialog; it is bound to the Apply button
        /// in the Postfix.
        /// </summary>
        private static void ApplyStagedSkills(SkillsDialog dialog, Player player, Button closeButton = null)
        {
            if (player == null)
            {
                return;
            }

            var seman = player.GetSEMan();
            bool isResting = seman != null && seman.HaveStatusEffect(SEMan.s_statusEffectResting);
            bool isCampFire = seman != null && seman.HaveStatusEffect(SEMan.s_statusEffectCampFire);
            // Applying is allowed when the player has both the resting and the campfire effects,
            // or whenever the mod's setting does not require resting.
            if (!(isResting && isCampFire || !SkillSouls.GetRestingRequiredToLevelUp))
            {
                MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "Must be resting to level up.");
                return;
            }

            // Nothing is staged, so the balance is not touched and the dialog stays open.
            if (totalStagedCost <= 0 && !HasAnyStagedDelta())
            {
                return;
            }

            int currentXP = 0;
            if (player.m_customData != null && player.m_customData.TryGetValue(SkillSouls.PlayerXPKey, out string xpStr))
            {
                int.TryParse(xpStr, out currentXP);
            }

            // A staged total above the stored balance stops the whole apply with no message, and
            // nothing is changed.
            if (totalStagedCost > currentXP)
            {
                return;
            }

            var skills = player.GetSkills()?.GetSkillList();
            if (skills == null)
            {
                return;
            }

            Skills.SkillType levelupType = Skills.SkillType.Axes;
            int levelupLevel = 0;

            // Apply staged increments from current displayed levels (not stale vanilla data).
            foreach (var kvp in stagedSkillDeltas)
            {
                var skillType = kvp.Key;
                int delta = kvp.Value;
                if (delta == 0)
                {
                    continue;
                }

                var skill = skills.Find(s => s != null && s.m_info.m_skill == skillType);
                if (skill == null)
                {
                    continue;
                }

                int baseLevel = currentSkillLevels.TryGetValue(skillType, out int baseVal) ? baseVal : Mathf.FloorToInt(skill.m_level);
                // A skill at 20 with 3 staged steps becomes exactly 23, and the result is kept
                // within 0 to 100.
                int target = Mathf.Clamp(baseLevel + delta, 0, 100);
                skill.m_level = target;
                // Clearing the accumulator starts the new level with no progress toward the next
                // one.
                skill.m_accumulator = 0;
                levelupType = skillType;
                levelupLevel = target;
                currentSkillLevels[skillType] = target; // sync display state
            }

            // One level-up notification is sent for the whole batch, however many skills changed.
            player.OnSkillLevelup(levelupType, levelupLevel);

            // The balance is written back as a string in the same key it was read from, and it
            // cannot drop below zero.
            int finalExp = Mathf.Max(0, currentXP - totalStagedCost);
            player.m_customData[SkillSouls.PlayerXPKey] = finalExp.ToString();

            totalStagedCost = 0;
            // The keys are copied to a list because values cannot be assigned while the dictionary
            // itself is being enumerated.
            foreach (var skillType in stagedSkillDeltas.Keys.ToList())
            {
                stagedSkillDeltas[skillType] = 0;
            }

            if (closeButton == null && dialog != null)
            {
                // The close button is looked up under the frame first, then directly under the
                // dialog.
                var closeObj = dialog.transform.Find("SkillsFrame/Closebutton") ?? dialog.transform.Find("Closebutton");
                if (closeObj != null)
                {
                    closeButton = closeObj.GetComponent<Button>();
                }
            }
            // Clicking the close button closes the dialog, so the next opening runs Setup again
            // with the new levels.
            closeButton?.onClick?.Invoke();
        }

        /// <summary>
        /// Shows a disabled button by lowering its alpha (image to 0.25, text to 0.15) on top of
        /// turning off its interactivity, and keeps the existing colour channels.
        /// </summary>
        private static void SetButtonInteractable(Button btn, bool interactable)
        {
            if (btn == null)
            {
                return;
            }
            btn.interactable = interactable;
            var img = btn.targetGraphic;
            if (img != null)
            {
                var c = img.color;
                c.a = interactable ? 0.95f : 0.25f;
                img.color = c;
            }

            var txt = btn.GetComponentInChildren<TMP_Text>(true);
            if (txt != null)
            {
                var c = txt.color;
                c.a = interactable ? 1f : 0.15f;
                txt.color = c;
            }
        }

        /// <summary>
        /// Turns each row's plus button on or off from the next step's cost, the balance left after
        /// staging, the level cap and the resting rule.
        /// </summary>
        private static void UpdatePlusButtons(SkillsDialog dialog, Player player)
        {
            if (dialog == null || player == null)
            {
                return;
            }

            var skills = player.GetSkills()?.GetSkillList();
            var elements = Traverse.Create(dialog).Field<List<GameObject>>("m_elements").Value;
            if (skills == null || elements == null)
            {
                return;
            }

            int currentXP = 0;
            if (player.m_customData != null && player.m_customData.TryGetValue(SkillSouls.PlayerXPKey, out string xpStr))
            {
                int.TryParse(xpStr, out currentXP);
            }


            // What is left after paying for every staged step: a balance of 2500 with 2083 staged
            // leaves 417.
            int availableXp = currentXP - totalStagedCost;

            // Skills and rows are paired by index, the same way as in the Postfix.
            int count = Mathf.Min(skills.Count, elements.Count);

            var seman = player.GetSEMan();
            bool isResting = seman != null && seman.HaveStatusEffect(SEMan.s_statusEffectResting);
            bool isCampFire = seman != null && seman.HaveStatusEffect(SEMan.s_statusEffectCampFire);
            bool lvlUpCondition = (isResting && isCampFire) || !SkillSouls.GetRestingRequiredToLevelUp;

            for (int i = 0; i < count; i++)
            {
                var skill = skills[i];
                var row = elements[i];
                if (skill == null || row == null || !row.activeSelf)
                {
                    continue;
                }

                var skillType = skill.m_info.m_skill;

                int baseLevel = currentSkillLevels.TryGetValue(skillType, out int bLevel) ? bLevel : Mathf.FloorToInt(skill.m_level);
                int delta = stagedSkillDeltas.TryGetValue(skillType, out int d) ? d : 0;
                int displayLevel = Mathf.Clamp(baseLevel + delta, 0, 100);

                Button plusBtn = null;
                // The button is found by its object name among all buttons under the row,
                // including inactive ones.
                foreach (var b in row.GetComponentsInChildren<Button>(true))
                {
                    if (b.gameObject.name == "Mod_PlusBtn")
                    {
                        plusBtn = b;
                        break;
                    }
                }
                if (plusBtn == null)
                {
                    continue;
                }

                if (!lvlUpCondition || displayLevel >= 100)
                {
                    SetButtonInteractable(plusBtn, false);
                    continue;
                }

                // The price of going one level above the shown level: at level 11 that is 2656, so
                // with 417 left the button turns off.
                int cost = GetUpgradeCost(displayLevel);
                SetButtonInteractable(plusBtn, cost <= availableXp);
            }
        }

        /// <summary>
        /// Handles one click of a row's minus or plus button: it updates the staging and the
        /// running cost, then refreshes that row's label, bars and level text, the frame balance
        /// label and every plus button.
        /// </summary>
        private static void AdjustSkill(GameObject row, TMP_Text costText, TMP_Text frameExpLabel, Button minusBtn, Button plusBtn, Player player, Skills.SkillType skillType, int delta)
        {
            var skill = player?.GetSkills()?.GetSkillList()?.Find(s => s.m_info.m_skill == skillType);
            // Only single steps are accepted, so each click changes the cost by exactly one
            // level's price.
            if (skill == null || (delta != 1 && delta != -1))
            {
                return;
            }

            // The skill must already have an entry from the Postfix, which fills one for every
            // visible row on each Setup.
            int baseLevel = currentSkillLevels[skillType];
            stagedSkillDeltas[skillType] += delta;
            int currentDelta = stagedSkillDeltas[skillType];

            int currentDisplayLevel = Mathf.Clamp(baseLevel + currentDelta, 0, 100);
            int nextUpgradeCost = GetUpgradeCost(currentDisplayLevel);

            // The blank padding keeps the cost roughly in the same place when nothing is staged
            // for this skill.
            string diffStr = currentDisplayLevel == baseLevel ? "       " : $"  →  {currentDisplayLevel}";
            // A plus step pays for the level just left and a minus step refunds the level now
            // shown: from base 10, plus adds cost(10) = 2083 and the matching minus removes the
            // same 2083.
            int costDelta = delta == 1 ? GetUpgradeCost(currentDisplayLevel - 1) : -nextUpgradeCost;

            totalStagedCost += costDelta;

            int currXP = 0;
            if (player.m_customData.TryGetValue(SkillSouls.PlayerXPKey, out string xpStr))
            {
                int.TryParse(xpStr, out currXP);
            }

            costText.text = currentDisplayLevel >= 100 ? "MAX" : $"Lv. {baseLevel}{diffStr}         ☀ {nextUpgradeCost:N0}";

            // The stored balance is not reduced here; the pending total is only shown in red on a
            // second line until Apply deducts it.
            string pendingExp = totalStagedCost > 0 ? $"\n<color=#f66>-{totalStagedCost:N0}" : "";
            frameExpLabel.text = $"☀ {currXP:N0}{pendingExp}";

            // The minus button works only while at least one step is staged for this skill, so a
            // delta cannot go below zero through the UI.
            SetButtonInteractable(minusBtn, currentDelta > 0);

            if (row == null)
            {
                return;
            }

            // The dialog is found by walking up from the row, so row buttons do not need a
            // reference to it.
            var dialog = row.GetComponentInParent<SkillsDialog>();
            if (dialog != null)
            {
                UpdatePlusButtons(dialog, player);
            }

            // Update inner text and bar to visualize adjusted level (without overwriting stored skill value).
            var rowTexts = row.GetComponentsInChildren<TMP_Text>(true);
            foreach (var t in rowTexts)
            {

                // Only the first text object named leveltext is changed.
                if (t.gameObject.name == "leveltext")
                {
                    t.text = currentDisplayLevel.ToString();
                    break;
                }
            }

            // Level 11 fills 0.11 of the bar, and maximums of 1 below let the bars take fractions
            // directly.
            float previewFraction = Mathf.Clamp01(currentDisplayLevel / 100f);
            // The second bar uses the skill level the game reports plus the staged steps, rather
            // than the level stored when the dialog was set up.
            float liveFraction = Mathf.Clamp01((player.GetSkills().GetSkillLevel(skillType) + stagedSkillDeltas[skillType]) / 100f);
            var bars = row.GetComponentsInChildren<GuiBar>(true);
            foreach (var bar in bars)
            {
                if (bar.gameObject.name == "levelbar")
                {
                    bar.SetMaxValue(1f);
                    bar.SetValue(previewFraction);
                }
                if (bar.gameObject.name == "levelbar_total")
                {
                    bar.SetMaxValue(1f);
                    bar.SetValue(liveFraction);
                }
            }
        }

    }
}
