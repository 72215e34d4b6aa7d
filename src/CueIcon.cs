/*
 * Draws the cue as a screen-space image parented under the enemy HUD, refreshed in a Harmony
 * postfix after every EnemyHud.LateUpdate. It reads Cue's phase, action, threat and flash time. It
 * builds its sprites and child images lazily on the first frame that has a HUD root. After that,
 * each frame either hides the object or places it above the local player's head, sizes it, tints
 * it by action, fades it for WARN and turns the pointer toward the threat's source. Nothing is
 * rebuilt once created; only colour, size, position, sprite and rotation change.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace CombatCues
{
    /// <summary>
    /// The cue itself: a parry shield or a roll arrow, drawn above the player's head, with a
    /// pointer round it showing where the attack comes from.
    ///
    /// It hangs under EnemyHud's root rather than a Canvas of its own, and is hidden whenever the
    /// user has hidden the HUD.
    ///
    /// The colours come from the configuration: one for parry, one for roll.
    /// </summary>
    [HarmonyPatch(typeof(EnemyHud), "LateUpdate")]
    internal static class CueIcon
    {
        const int TextureSize = 96;

        /// <summary>World units above the top of the player.</summary>
        const float HeadLift = 0.45f;

        /// <summary>While the cue is only warning, the icon is drawn at half strength.</summary>
        const float WarnAlpha = 0.5f;

        /// <summary>Briefly bigger right after firing, so the transition from warn to act catches
        /// the eye even when the player had already reacted to the warn.</summary>
        const float PulseScale = 1.2f;

        /// <summary>Dark disc behind the icon, so it reads against bright sky.</summary>
        const float BackingAlpha = 0.45f;

        /// <summary>
        /// All null until Ensure succeeds; Ensure's check on _rect is what limits the build to
        /// once.
        /// </summary>
        static RectTransform _rect;
        static Image _backing;
        static Image _icon;
        static Image _notch;
        static Sprite _shield;
        static Sprite _arrow;

        static void Postfix(EnemyHud __instance)
        {
            var player = Player.m_localPlayer;
            var cam = Utils.GetMainCamera();

            // Ensure is evaluated last, so the objects are not built while there is nothing to
            // show; once built, every hidden case goes through Hide.
            if (Cue.Phase == CuePhase.None || player == null || cam == null || Hud.IsUserHidden() ||
                !Ensure(__instance))
            {
                Hide();
                return;
            }

            Vector3 at = Utils.WorldToScreenPointScaled(cam, player.GetTopPoint() + Vector3.up * HeadLift);

            // A z of 0.5 or less is treated as behind or too near the camera, so the icon is
            // hidden rather than placed.
            if (at.z <= 0.5f)
            {
                Hide();
                return;
            }

            bool now = Cue.Phase == CuePhase.Now;
            float sinceFlash = Time.time - Cue.FlashTime;
            // FlashTime is stamped when NOW first fires for a source, so the pulse lasts PulseMs
            // after that, e.g. 150 gives 0.15 s at 1.2 times the size.
            bool pulsing = now && sinceFlash < Plugin.PulseMs.Value / 1000f;

            float px = Plugin.IconSize.Value * (pulsing ? PulseScale : 1f);
            var col = Cue.Action == CueAction.Parry ? Plugin.ParryColor.Value : Plugin.RollColor.Value;
            float alpha = now ? 1f : WarnAlpha;

            _rect.sizeDelta = new Vector2(px, px);
            _rect.position = new Vector3(at.x, at.y, 0f);

            _icon.sprite = Cue.Action == CueAction.Parry ? _shield : _arrow;
            _icon.color = new Color(col.r, col.g, col.b, alpha);
            // The backing fades with the icon: alpha 0.45 when NOW, 0.225 when WARN.
            _backing.color = new Color(0f, 0f, 0f, BackingAlpha * alpha);

            UpdateNotch(player, cam, alpha);

            if (!_rect.gameObject.activeSelf)
                _rect.gameObject.SetActive(true);
        }

        static void UpdateNotch(Player player, Camera cam, float alpha)
        {
            bool show = false;

            // With the option off or no source position, the pointer is disabled while the icon
            // itself stays.
            if (Plugin.ShowDirection.Value && Cue.Current.HasValue &&
                SourcePosition(Cue.Current.Value, out Vector3 pos))
            {
                Vector3 to = pos - player.transform.position;
                var f = cam.transform.forward;
                float deg = Bearing.Degrees(to.x, to.z, f.x, f.z);

                if (!float.IsNaN(deg))
                {
                    // A positive UI rotation about z turns counterclockwise, so negating the
                    // bearing swings the pointer, drawn at the top, to the right for an attacker
                    // on the right.
                    _notch.rectTransform.localRotation = Quaternion.Euler(0f, 0f, -deg);
                    _notch.color = new Color(1f, 1f, 1f, alpha);
                    show = true;
                }
            }

            if (_notch.enabled != show)
                _notch.enabled = show;
        }

        /// <summary>
        /// Projectiles know where they are. Melee swings do not, so those point at the attacker,
        /// which is close enough: a swing comes from wherever they are standing.
        /// </summary>
        static bool SourcePosition(Threat t, out Vector3 pos)
        {
            pos = default;

            // The second null test uses Unity's object comparison, so a destroyed projectile falls
            // through to the attacker.
            if (t.Source is Projectile proj && proj != null)
                pos = proj.transform.position;
            else if (t.Attacker != null)
                pos = t.Attacker.transform.position;
            else
                return false;

            return true;
        }

        static void Hide()
        {
            if (_rect != null && _rect.gameObject.activeSelf)
                _rect.gameObject.SetActive(false);
        }

        static bool Ensure(EnemyHud hud)
        {
            // Returns at once after the first build, unless the built object has been destroyed,
            // which Unity's null comparison reports as null.
            if (_rect != null)
                return true;

            var root = hud.m_hudRoot;

            // Without a HUD root nothing is built; the caller hides and returns, and the build is
            // tried again next frame.
            if (root == null)
                return false;

            // One texture per action covers both phases: WARN is the icon faded, not a
            // different picture.
            _shield = ToSprite(Icons.Shield(TextureSize), "CombatCues_Shield");
            _arrow = ToSprite(Icons.RollArrow(TextureSize), "CombatCues_Roll");

            var go = new GameObject("CombatCues_Cue", typeof(RectTransform));
            _rect = (RectTransform)go.transform;
            _rect.SetParent(root.transform, false);
            _rect.SetAsLastSibling();

            // Backing first, then the icon, then the notch, so each draws over the one before.
            _backing = AddImage(_rect, "Backing", ToSprite(Disc(TextureSize), "CombatCues_Disc"), 1.35f);
            _icon = AddImage(_rect, "Icon", _shield, 1f);

            // Larger than the icon, so the pointer sits just outside it.
            _notch = AddImage(_rect, "Notch", ToSprite(Pointer(TextureSize), "CombatCues_Pointer"), 1.35f);

            // Starts hidden; Postfix activates it once it has a position and colour.
            go.SetActive(false);
            return true;
        }

        static Image AddImage(RectTransform parent, string name, Sprite sprite, float scale)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image));
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            // Anchors centred on the parent with zero offsets make the child a fixed multiple of
            // the parent's size: scale 1.35 puts the anchors at -0.175 and 1.175.
            rt.anchorMin = new Vector2(0.5f - scale * 0.5f, 0.5f - scale * 0.5f);
            rt.anchorMax = new Vector2(0.5f + scale * 0.5f, 0.5f + scale * 0.5f);
            rt.offsetMin = rt.offsetMax = Vector2.zero;

            var img = go.GetComponent<Image>();
            img.sprite = sprite;
            img.raycastTarget = false;
            return img;
        }

        /// <summary>
        /// White disc with a soft rim, for the icon's backing; the Image colour makes it dark.
        /// </summary>
        static byte[] Disc(int size)
        {
            var raw = new byte[size * size * 4];
            float center = size * 0.5f;

            for (int py = 0; py < size; py++)
            {
                for (int px = 0; px < size; px++)
                {
                    float dx = px + 0.5f - center, dy = py + 0.5f - center;
                    // Distance is normalised so that 1 is the disc's edge at the texture's side.
                    float dist = Mathf.Sqrt(dx * dx + dy * dy) / center;
                    int o = (py * size + px) * 4;

                    raw[o] = raw[o + 1] = raw[o + 2] = 255;
                    // Alpha is full out to 0.75 of the radius and falls linearly to zero at the
                    // edge, e.g. 0.875 gives half.
                    raw[o + 3] = (byte)(255f * Mathf.Clamp01((1f - dist) * 4f));
                }
            }

            return raw;
        }

        /// <summary>
        /// Which way the attack is coming from: a small white triangle at the top edge of the
        /// texture, pointing outward, rotated round the icon to match.
        /// </summary>
        static byte[] Pointer(int size)
        {
            var raw = new byte[size * size * 4];
            float center = size * 0.5f;
            // Sits near the texture edge, outside the icon, so it reads as a direction indicator
            // rather than part of the icon.
            float tip = 0.98f * center, tail = 0.78f * center;

            // With a 96-pixel texture the triangle runs from 37.44 to 47.04 pixels above centre
            // and is 9.6 pixels either side at its base.
            for (int py = 0; py < size; py++)
            {
                for (int px = 0; px < size; px++)
                {
                    // Supersampled 4x4 so the edges come out anti-aliased.
                    const int SS = 4;
                    int hits = 0;

                    for (int sy = 0; sy < SS; sy++)
                    {
                        for (int sx = 0; sx < SS; sx++)
                        {
                            float u = px + (sx + 0.5f) / SS - center;
                            float v = py + (sy + 0.5f) / SS - center;

                            // Narrows toward the tip, so at zero rotation it points straight ahead.
                            if (v >= tail && v <= tip && Mathf.Abs(u) <= tip - v)
                                hits++;
                        }
                    }

                    int o = (py * size + px) * 4;

                    raw[o] = raw[o + 1] = raw[o + 2] = 255;
                    // Alpha is the share of the 16 samples that fall inside, so edge pixels get
                    // partial coverage.
                    raw[o + 3] = (byte)(255 * hits / (SS * SS));
                }
            }

            return raw;
        }

        static Sprite ToSprite(byte[] raw, string name)
        {
            // Mipmapped with trilinear filtering so the sprite stays smooth when drawn smaller
            // than the texture; clamped so edge pixels do not wrap.
            var tex = new Texture2D(TextureSize, TextureSize, TextureFormat.RGBA32, true)
            {
                name = name,
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Trilinear,
            };

            var colors = new Color32[TextureSize * TextureSize];

            // The byte array must hold TextureSize squared RGBA pixels; every caller here passes
            // TextureSize.
            for (int i = 0; i < colors.Length; i++)
                colors[i] = new Color32(raw[i * 4], raw[i * 4 + 1], raw[i * 4 + 2], raw[i * 4 + 3]);

            tex.SetPixels32(colors);
            tex.Apply(true);

            return Sprite.Create(tex, new Rect(0, 0, TextureSize, TextureSize), new Vector2(0.5f, 0.5f));
        }
    }
}
