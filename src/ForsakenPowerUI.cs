/*
 * Unity component that adds a guardian-power button to the inventory's player panel, with a
 * drop-down panel that lists the unlocked powers. Initialize uses the craft tab button as the
 * template for the toggle and for every list row, and borrows a tooltip prefab from the existing
 * GUI. The toggle opens the panel, and the list is rebuilt from ForsakenPowerCatalog each time it
 * opens. Clicking a row equips that power, refreshes the toggle's label, icon and tooltip, and
 * closes the panel. OnInventoryShown and OnInventoryHidden, called from the inventory patches,
 * re-apply the config offsets and keep the panel closed between visits.
 */
using System;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameplayAndCombatQoL
{
    internal class ForsakenPowerUI : MonoBehaviour
    {
        /// <summary>
        /// Reflected private field of UITooltip; if the lookup fails it is null and EnsureTooltip
        /// skips setting it.
        /// </summary>
        private static readonly FieldInfo TooltipSelectableField = AccessTools.Field(typeof(UITooltip), "m_selectable");

        private Button _toggleButton;
        private Image _toggleIcon;
        private TMP_Text _toggleLabel;
        private UITooltip _toggleTooltip;
        private GameObject _pickerPanel;
        private Transform _listRoot;
        /// <summary>
        /// Only cloned, never edited: the toggle and each list row are copies of this button.
        /// </summary>
        private Button _templateButton;
        private GameObject _tooltipPrefab;

        public void Initialize(InventoryGui gui)
        {
            // On this early return every field stays null; the later methods check for null, so
            // the component then does nothing.
            if (gui == null || gui.m_player == null || gui.m_tabCraft == null)
            {
                return;
            }

            _templateButton = gui.m_tabCraft;
            // Takes the first non-null prefab from any UITooltip under the GUI, inactive objects
            // included; the field stays null if none has a prefab.
            _tooltipPrefab = gui.GetComponentsInChildren<UITooltip>(true)
                .Select(t => t.m_tooltipPrefab)
                .FirstOrDefault(p => p != null);

            // Order matters: both creators read _templateButton, and RefreshToggleButton needs the
            // label that CreateToggleButton sets.
            CreateToggleButton(gui.m_player);
            CreatePickerPanel(gui);
            RefreshToggleButton();
        }

        private void CreateToggleButton(RectTransform playerPanel)
        {
            GameObject buttonGo = Instantiate(_templateButton.gameObject, playerPanel);
            buttonGo.name = "ForsakenPowerToggleButton";

            // Removing the LayoutElement copied from the tab leaves the button's size to the
            // sizeDelta set below.
            LayoutElement layout = buttonGo.GetComponent<LayoutElement>();
            if (layout != null)
            {
                Destroy(layout);
            }

            RectTransform rect = buttonGo.GetComponent<RectTransform>();
            // The anchor is the panel's top-right corner and the pivot is bottom-right, so the
            // button's bottom edge sits at the Y offset above that corner; the default of 8 lifts
            // it 8 units above.
            rect.anchorMin = new Vector2(1f, 1f);
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(1f, 0f);
            rect.sizeDelta = new Vector2(190f, 34f);
            rect.anchoredPosition = new Vector2(
                GameplayAndCombatQoLPlugin.ButtonOffsetX.Value,
                GameplayAndCombatQoLPlugin.ButtonOffsetY.Value);

            _toggleButton = buttonGo.GetComponent<Button>();
            // Replacing the event drops any listeners copied from the tab, so a click only toggles
            // the picker.
            _toggleButton.onClick = new Button.ButtonClickedEvent();
            _toggleButton.onClick.AddListener(TogglePickerPanel);
            _toggleButton.interactable = true;

            // The 24-unit icon sits 6 units from the left edge, and the label's 34-unit inset
            // starts the text 4 units past the icon's right edge at 30.
            _toggleIcon = CreateButtonIcon(buttonGo.transform, 24f, 6f);

            _toggleLabel = buttonGo.GetComponentInChildren<TMP_Text>(true);
            if (_toggleLabel != null)
            {
                ConfigureButtonLabel(_toggleLabel, 34f);
                _toggleLabel.text = "Forsaken Power";
            }

            _toggleTooltip = EnsureTooltip(buttonGo, _toggleButton);
        }

        private void CreatePickerPanel(InventoryGui gui)
        {
            _pickerPanel = new GameObject(
                "ForsakenPowerPickerPanel",
                typeof(RectTransform),
                typeof(Image),
                typeof(VerticalLayoutGroup),
                typeof(ContentSizeFitter));

            _pickerPanel.transform.SetParent(gui.m_player, false);

            RectTransform rect = _pickerPanel.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(1f, 1f);
            rect.anchorMax = new Vector2(1f, 1f);
            // Same anchor as the button, but with a top-right pivot at the Y offset minus 2, so
            // the panel hangs 2 units below the button's bottom and opens downward.
            rect.pivot = new Vector2(1f, 1f);
            // A height of 0 is only a starting value: the vertical PreferredSize fit sizes the
            // panel to its rows, while the width stays fixed at 230.
            rect.sizeDelta = new Vector2(230f, 0f);
            rect.anchoredPosition = new Vector2(
                GameplayAndCombatQoLPlugin.ButtonOffsetX.Value,
                GameplayAndCombatQoLPlugin.ButtonOffsetY.Value - 2f);

            Image background = _pickerPanel.GetComponent<Image>();
            // The sprite comes from the info panel's image, or failing that from the template
            // button; if both are null the background has no sprite.
            Sprite panelSprite = gui.m_infoPanel != null
                ? gui.m_infoPanel.GetComponent<Image>()?.sprite
                : null;

            if (panelSprite == null)
            {
                panelSprite = _templateButton.GetComponent<Image>()?.sprite;
            }

            background.sprite = panelSprite;
            background.type = Image.Type.Sliced;
            background.color = new Color(0.08f, 0.08f, 0.08f, 0.96f);

            VerticalLayoutGroup layout = _pickerPanel.GetComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(8, 8, 8, 8);
            layout.spacing = 4f;
            layout.childAlignment = TextAnchor.UpperCenter;
            layout.childControlWidth = true;
            // The group sets each row's width, 230 minus 8 units of padding on each side, which
            // gives 214, and leaves each row's height to the row itself.
            layout.childControlHeight = false;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;

            ContentSizeFitter fitter = _pickerPanel.GetComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            _listRoot = _pickerPanel.transform;
            // The panel starts hidden; only TogglePickerPanel opens it.
            _pickerPanel.SetActive(false);
        }

        public void OnInventoryShown()
        {
            if (_toggleButton != null)
            {
                // Hides the button when the feature has been switched off since creation; the
                // panel is closed either way.
                _toggleButton.gameObject.SetActive(GameplayAndCombatQoLPlugin.ForsakenEnabled.Value);
                // Re-reading the offsets on each show applies changed config values at the next
                // opening without rebuilding anything.
                _toggleButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(
                    GameplayAndCombatQoLPlugin.ButtonOffsetX.Value,
                    GameplayAndCombatQoLPlugin.ButtonOffsetY.Value);
            }

            if (_pickerPanel != null)
            {
                _pickerPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(
                    GameplayAndCombatQoLPlugin.ButtonOffsetX.Value,
                    GameplayAndCombatQoLPlugin.ButtonOffsetY.Value - 2f);
                _pickerPanel.SetActive(false);
            }

            if (GameplayAndCombatQoLPlugin.ForsakenEnabled.Value)
            {
                // Refreshed on each show because the equipped power and its cooldown can change
                // between visits.
                RefreshToggleButton();
            }
        }

        public void OnInventoryHidden()
        {
            if (_pickerPanel != null)
            {
                _pickerPanel.SetActive(false);
            }
        }

        private void TogglePickerPanel()
        {
            if (_pickerPanel == null)
            {
                return;
            }

            // The list is rebuilt on every opening so it reflects the current power and unlock
            // state; SetAsLastSibling draws the panel above its siblings, including the button.
            if (!_pickerPanel.activeSelf)
            {
                RebuildPowerList();
                _pickerPanel.SetActive(true);
                _pickerPanel.transform.SetAsLastSibling();
            }
            else
            {
                _pickerPanel.SetActive(false);
            }
        }

        private void RefreshToggleButton()
        {
            Player player = Player.m_localPlayer;
            if (player == null || _toggleLabel == null)
            {
                return;
            }

            // The cooldown is shown rounded up, so a remaining 12.3 appears as "13s".
            player.GetGuardianPowerHUD(out StatusEffect effect, out float cooldown);

            if (effect != null)
            {
                string displayName = LocalizeText(effect.m_name);
                _toggleLabel.text = displayName;

                if (_toggleIcon != null)
                {
                    _toggleIcon.sprite = effect.m_icon;
                    _toggleIcon.enabled = effect.m_icon != null;
                }

                if (_toggleTooltip != null)
                {
                    string tooltip = LocalizeText(effect.GetTooltipString());
                    if (cooldown > 0f)
                    {
                        tooltip += $"\n\nCooldown: {Mathf.CeilToInt(cooldown)}s";
                    }

                    tooltip += "\n\nClick to change Forsaken Power.";
                    _toggleTooltip.Set(displayName, tooltip, null, Vector2.zero);
                }
            }
            else
            {
                _toggleLabel.text = "No Power";
                if (_toggleIcon != null)
                {
                    _toggleIcon.sprite = null;
                    _toggleIcon.enabled = false;
                }
                _toggleTooltip?.Set("Forsaken Power", "No Forsaken Power equipped.\n\nClick to select a Forsaken Power.", null, Vector2.zero);
            }
        }

        private void RebuildPowerList()
        {
            if (_listRoot == null || _templateButton == null)
            {
                return;
            }

            // Removes every previous row; Unity's Destroy takes effect at the end of the frame, so
            // childCount does not shrink inside this loop.
            for (int i = _listRoot.childCount - 1; i >= 0; i--)
            {
                Destroy(_listRoot.GetChild(i).gameObject);
            }

            Player player = Player.m_localPlayer;
            // With no local player the panel is left with no rows at all, not even the empty-state
            // message.
            if (player == null)
            {
                return;
            }

            // A null power name becomes an empty string, so the ordinal comparison in
            // CreatePowerRow then matches no row.
            string currentPower = player.GetGuardianPowerName() ?? string.Empty;
            int unlockedCount = 0;

            foreach (var entry in ForsakenPowerCatalog.GetAvailablePowers(player))
            {
                // Locked powers are left out entirely rather than shown disabled.
                if (!entry.Unlocked)
                {
                    continue;
                }

                CreatePowerRow(entry, currentPower);
                unlockedCount++;
            }

            // This is also reached when the catalog returns nothing, for example before the object
            // database loads.
            if (unlockedCount == 0)
            {
                CreateEmptyRow("No powers unlocked yet");
            }
        }

        private void CreatePowerRow(ForsakenPowerCatalog.PowerEntry entry, string currentPower)
        {
            StatusEffect effect = entry.Effect;
            bool isCurrent = string.Equals(effect.name, currentPower, StringComparison.Ordinal);

            GameObject rowGo = Instantiate(_templateButton.gameObject, _listRoot);
            rowGo.name = $"Power_{effect.name}";

            LayoutElement layout = rowGo.GetComponent<LayoutElement>() ?? rowGo.AddComponent<LayoutElement>();
            layout.preferredHeight = 34f;
            layout.minHeight = 34f;

            Button button = rowGo.GetComponent<Button>();
            // The fresh event drops the tab's copied listeners before the selection listener is
            // added at the end of this method.
            button.onClick = new Button.ButtonClickedEvent();
            button.interactable = true;

            Image buttonImage = rowGo.GetComponent<Image>();
            // Only the active power's row is tinted; the other rows keep the template's image
            // color.
            if (buttonImage != null && isCurrent)
            {
                buttonImage.color = new Color(0.85f, 0.72f, 0.35f, 1f);
            }

            Image icon = CreateButtonIcon(rowGo.transform, 24f, 6f);
            icon.sprite = effect.m_icon;
            icon.enabled = effect.m_icon != null;

            string displayName = LocalizeText(effect.m_name);
            TMP_Text label = rowGo.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
            {
                ConfigureButtonLabel(label, 34f);
                label.text = isCurrent ? $"{displayName} (Active)" : displayName;
                label.color = isCurrent ? new Color(1f, 0.92f, 0.6f, 1f) : Color.white;
            }

            UITooltip tooltip = EnsureTooltip(rowGo, button);
            tooltip?.Set(displayName, LocalizeText(effect.GetTooltipString()), null, Vector2.zero);

            // The lambda captures this local, so each row selects its own power.
            string powerName = effect.name;
            button.onClick.AddListener(() => SelectPower(powerName));
        }

        private void CreateEmptyRow(string message)
        {
            GameObject rowGo = Instantiate(_templateButton.gameObject, _listRoot);
            rowGo.name = "Power_Empty";

            LayoutElement layout = rowGo.GetComponent<LayoutElement>() ?? rowGo.AddComponent<LayoutElement>();
            layout.preferredHeight = 34f;
            layout.minHeight = 34f;

            Button button = rowGo.GetComponent<Button>();
            button.onClick = new Button.ButtonClickedEvent();
            // This row has no listeners and cannot be clicked, so it only shows a message; it uses
            // an 8-unit inset because it has no icon.
            button.interactable = false;

            TMP_Text label = rowGo.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
            {
                ConfigureButtonLabel(label, 8f);
                label.text = message;
            }
        }

        private void SelectPower(string powerName)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }

            // Switching is blocked only when the setting forbids it and some cooldown remains;
            // otherwise SetGuardianPower is called and this method does not touch the cooldown
            // field.
            if (!GameplayAndCombatQoLPlugin.AllowSwitchWhileOnCooldown.Value && player.m_guardianPowerCooldown > 0f)
            {
                player.Message(MessageHud.MessageType.Center, "Cannot change Forsaken Power while on cooldown", 0, null);
                return;
            }

            player.SetGuardianPower(powerName);

            // The effect is looked up again only for its display name; if it is not found, the raw
            // name such as GP_Moder is shown instead.
            StatusEffect effect = ObjectDB.instance != null
                ? ObjectDB.instance.GetStatusEffect(powerName.GetStableHashCode())
                : null;

            string displayName = effect != null ? LocalizeText(effect.m_name) : powerName;
            player.Message(MessageHud.MessageType.TopLeft, $"Forsaken Power: {displayName}", 0, null);

            // The toggle is refreshed before the panel closes, so the button shows the new power
            // straight away.
            RefreshToggleButton();
            if (_pickerPanel != null)
            {
                _pickerPanel.SetActive(false);
            }
        }

        private static Image CreateButtonIcon(Transform parent, float size, float leftPadding)
        {
            GameObject iconGo = new GameObject(
                "PowerIcon",
                typeof(RectTransform),
                typeof(Image));

            iconGo.transform.SetParent(parent, false);

            RectTransform rect = iconGo.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0f, 0.5f);
            rect.anchorMax = new Vector2(0f, 0.5f);
            rect.pivot = new Vector2(0f, 0.5f);
            rect.sizeDelta = new Vector2(size, size);
            // A left-middle anchor and pivot keep the icon vertically centred, leftPadding units
            // from the parent's left edge, whatever the row's height.
            rect.anchoredPosition = new Vector2(leftPadding, 0f);

            Image image = iconGo.GetComponent<Image>();
            image.preserveAspect = true;
            // With raycastTarget off, clicks pass through the icon to the button underneath.
            image.raycastTarget = false;
            return image;
        }

        private static void ConfigureButtonLabel(TMP_Text label, float leftInset)
        {
            // Stretches the label across its parent, inset by leftInset on the left, 6 on the
            // right and 2 at the top and bottom; auto-sizing keeps the text between 10 and 16
            // points.
            RectTransform rect = label.rectTransform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(leftInset, 2f);
            rect.offsetMax = new Vector2(-6f, -2f);

            label.alignment = TextAlignmentOptions.MidlineLeft;
            label.enableAutoSizing = true;
            label.fontSizeMin = 10f;
            label.fontSizeMax = 16f;
        }

        private UITooltip EnsureTooltip(GameObject go, Selectable selectable)
        {
            // Reuses the tooltip cloned from the template or adds a new one; only an empty prefab
            // slot or an empty selectable slot is filled, so existing values are kept.
            UITooltip tooltip = go.GetComponent<UITooltip>() ?? go.AddComponent<UITooltip>();

            if (tooltip.m_tooltipPrefab == null && _tooltipPrefab != null)
            {
                tooltip.m_tooltipPrefab = _tooltipPrefab;
            }

            if (TooltipSelectableField != null && TooltipSelectableField.GetValue(tooltip) == null)
            {
                TooltipSelectableField.SetValue(tooltip, selectable);
            }

            return tooltip;
        }

        private static string LocalizeText(string text)
        {
            // Null or empty text becomes an empty string, so labels never receive null.
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            if (Localization.instance == null)
            {
                return text;
            }

            return Localization.instance.Localize(text);
        }
    }
}
