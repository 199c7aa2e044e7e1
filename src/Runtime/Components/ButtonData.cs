/*
 * Builds and drives a pressable 3D button whose settings are serialized to JSON, while its scene
 * objects and renderers are rebuilt at runtime. InitUIModeButton destroys the children of this
 * object and builds a hierarchy: a scaled Button object carrying the trigger collider, rigidbody
 * and ButtonPhysics; a base holding a background sprite and a padded foreground with the icon
 * sprite and TextMeshPro text; and a bottom plate behind them whose colour shows the pressed or
 * active state. ButtonPhysics reports clicks back through registered callbacks, which pulse the
 * clicked signal for one frame and play the clicked sound. Icon and text layout are coupled
 * through m_ImageAssetGuid and m_IconPlacement: every image or text change re-runs
 * SetTextPlacement, and a centred icon hides the text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Components
{
    /// <summary>
    /// Every JsonProperty field keeps its value even when the scene objects do not exist yet, so
    /// setters store first and apply later. The JsonIgnore references are filled only by
    /// InitUIModeButton.
    /// </summary>
    public class ButtonData : DataComponentBase
    {
        #region Enums

        /// <summary>
        /// AfterDeserialization and SetImage only rebuild or draw when the mode is UIMode.
        /// </summary>
        public enum ButtonMode
        {
            UIMode,
        }

        public enum ButtonType
        {
            Text,
            Texture,
            TextureAndText,
        }

        public enum IconPlacement
        {
            Center,
            Left,
            Right,
            Top,
            Bottom,
        }

        /// <summary>
        /// Each state maps to one of the four stored colours, and ChangeIndicatingColor paints it
        /// onto the bottom plate.
        /// </summary>
        public enum IndicatingColor
        {
            Normal,
            Pushed,
            Clicked,
            Deactivated,
        }

        #endregion

        #region Constants

        /// <summary>
        /// The icon and text use the foreground layer and the face colour uses the background
        /// layer, so the icon and text draw over the face.
        /// </summary>
        private const string FOREGROUND_SORTING_LAYER_NAME = "Foreground";
        private const string BACKGROUND_SORTING_LAYER_NAME = "Background";
        private const string BUTTON_GAME_OBJECT_NAME = "Button";
        private const string PARENT_GAME_OBJECT_NAME = "ButtonParent";
        private const string BUTTON_BASE_GAME_OBJECT_NAME = "ButtonBase";
        private const string BUTTON_FOREGROUND_GAME_OBJECT_NAME = "ButtonForeground";
        private const string BUTTON_ICON_GAME_OBJECT_NAME = "ButtonIcon";
        private const string BACKGROUND_GAME_OBJECT_NAME = "ButtonBackground";
        private const string TEXT_GAME_OBJECT_NAME = "ButtonText";
        private const string BOTTOM_GAME_OBJECT_NAME = "ButtonBottom";

        #endregion

        #region Private Data

        [JsonProperty("ButtonMode")]
        private ButtonMode m_ButtonMode;

        [JsonProperty("ButtonType")]
        private ButtonType m_ButtonType;

        [JsonProperty("IconPlacement")]
        private IconPlacement m_IconPlacement;

        /// <summary>
        /// Fraction of the icon's allotted area that the sprite fills. The ChangeIconSize setter
        /// only accepts values in (0, 1], and the value divides pixels per unit and sets the pivot
        /// offset.
        /// </summary>
        [JsonProperty("IconSize")]
        private float m_IconSize = 0.9f;

        [JsonProperty("IconColor")]
        private Color m_IconColor = Color.white;

        [JsonProperty("Text")]
        private string m_Text;

        [JsonProperty("TextSize")]
        private float m_TextSize = 0.9f;

        [JsonProperty("HorizontalTextAlignment")]
        private HorizontalAlignmentOptions m_HorizontalTextAlignment = HorizontalAlignmentOptions.Center;

        [JsonProperty("VerticalTextAlignment")]
        private VerticalAlignmentOptions m_VerticalTextAlignment = VerticalAlignmentOptions.Middle;

        [JsonProperty("TextColor")]
        private Color m_TextColor = Color.white;

        [JsonProperty("ImageAssetGuid")]
        private string m_ImageAssetGuid;

        [JsonProperty("TextAssetGuid")]
        private string m_TextAssetGuid;

        [JsonProperty("AudioAssetGuid")]
        private string m_AudioAssetGuid;

        /// <summary>
        /// X and y are the face size and z is the depth. The whole vector becomes the Button
        /// object's localScale, so every child is stretched by it unless it undoes the scale
        /// itself.
        /// </summary>
        [JsonProperty("ButtonDimensions")]
        private Vector3 m_ButtonDimensions = new Vector3(1.0f, 1.0f, 0.05f);

        [JsonProperty("ButtonBackgroundColor")]
        private Color m_ButtonBackgroundColor = Color.gray;

        [JsonProperty("NormalColor")]
        private Color m_NormalColor = Color.white;

        /// <summary>
        /// The JSON key differs from the field name, so stored data uses "HighlightColor" for the
        /// pushed colour. Changing the key would stop existing data from loading into this field.
        /// </summary>
        [JsonProperty("HighlightColor")]
        private Color m_PushedColor = Color.yellow;

        [JsonProperty("DeactivatedColor")]
        private Color m_DeactivatedColor = Color.red;

        [JsonProperty("ClickedColor")]
        private Color m_ClickedColor = Color.green;

        /// <summary>
        /// The foreground is scaled to 1 - padding. ChangePadding accepts 0 to 0.5.
        /// </summary>
        [JsonProperty("Padding")]
        private float m_Padding = 0.1f;

        /// <summary>
        /// The bottom plate is scaled to 1 + border width, so it shows around the face.
        /// ChangeBorderWidth accepts 0 to 0.5.
        /// </summary>
        [JsonProperty("BorderWidth")]
        private float m_BorderWidth = 0.05f;

        /// <summary>
        /// Set to true on each click and back to false one frame later by
        /// SetConnectedSignalsToTrueForXFrames. Setup is run in AfterDeserialization.
        /// </summary>
        [JsonProperty("ClickedSignalConnector")]
        private SignalConnector m_ClickedSignalConnector = new(SignalTypes.Unknown, SignalTypes.Boolean);

        [JsonProperty("IsActive")]
        private bool m_IsActive = true;

        [JsonProperty("ClickedSoundVolume")]
        private float m_ClickedSoundVolume = 1.0f;

        /// <summary>
        /// Runtime references are not serialized. They stay null until InitUIModeButton runs, which
        /// is why most setters check them for null.
        /// </summary>
        [JsonIgnore]
        private SpriteRenderer m_IconSpriteRenderer;

        [JsonIgnore]
        private SpriteRenderer m_BackgroundSpriteRenderer;

        [JsonIgnore]
        private SpriteRenderer m_BottomSpriteRenderer;

        [JsonIgnore]
        private TextMeshPro m_TextMeshPro;

        [JsonIgnore]
        private ButtonPhysics m_ButtonPhysics;

        [JsonIgnore]
        private Transform m_ButtonTransform;

        [JsonIgnore]
        private Transform m_ForegroundTransform;

        [JsonIgnore]
        private Transform m_BottomTransform;

        [JsonIgnore]
        private AudioSource m_AudioSource;

        #endregion

        #region Public Data

        [JsonIgnore]
        public IconPlacement CurrentIconPlacement => m_IconPlacement;

        [JsonIgnore]
        public float IconSize => m_IconSize;

        [JsonIgnore]
        public Color IconColor => m_IconColor;

        [JsonIgnore] 
        public string Text => m_Text;

        [JsonIgnore]
        public float TextSize => m_TextSize;

        [JsonIgnore]
        public Color TextColor => m_TextColor;

        [JsonIgnore]
        public HorizontalAlignmentOptions HorizontalTextAlignment => m_HorizontalTextAlignment;

        [JsonIgnore]
        public VerticalAlignmentOptions VerticalTextAlignment => m_VerticalTextAlignment;

        [JsonIgnore] 
        public string ImageAssetGuid => m_ImageAssetGuid;

        [JsonIgnore]
        public string AudioAssetGuid => m_AudioAssetGuid;

        [JsonIgnore]
        public Color ButtonBackgroundColor => m_ButtonBackgroundColor;

        [JsonIgnore]
        public SignalConnector ClickedSignalConnector => m_ClickedSignalConnector;

        [JsonIgnore]
        public Vector3 ButtonDimensions => m_ButtonDimensions;

        [JsonIgnore]
        public Color NormalColor => m_NormalColor;

        [JsonIgnore]
        public Color PushedColor => m_PushedColor;

        [JsonIgnore]
        public Color ClickedColor => m_ClickedColor;

        [JsonIgnore]
        public Color DeactivatedColor => m_DeactivatedColor;

        [JsonIgnore]
        public float Padding => m_Padding;

        [JsonIgnore]
        public float BorderWidth => m_BorderWidth;

        [JsonIgnore]
        public bool IsActive => m_IsActive;

        [JsonIgnore]
        public float ClickedSoundVolume => m_ClickedSoundVolume;

        #endregion

        #region Monobehaviour Functions

        /// <summary>
        /// Builds the hierarchy using whatever field values the component holds at this point.
        /// AfterDeserialization later rebuilds it with the loaded values.
        /// </summary>
        private void Awake()
        {
            InitUIModeButton();
        }

        #endregion

        #region Public Functions
        
        /// <summary>
        /// After the JSON fields are loaded, the hierarchy is rebuilt so that colours, padding,
        /// border and dimensions take the loaded values. The image and text are then reapplied from
        /// the stored guid and string.
        /// </summary>
        public override void AfterDeserialization()
        {
            if (m_ButtonMode == ButtonMode.UIMode)
            {
                InitUIModeButton();

                SetImage(m_ImageAssetGuid);
                SetText(m_Text);
            }

            // The sound is reloaded from the stored guid string. A null or empty guid clears it.
            m_ClickedSignalConnector.Setup();
            SetClickedSound(m_AudioAssetGuid);
        }

        public void ChangeButtonType(ButtonType newType)
        {
            m_ButtonType = newType;
        }

        /// <summary>
        /// Collects the image, text and audio guids in that order, skipping null or empty ones.
        /// Returns null rather than an empty list when none are set.
        /// </summary>
        public override List<string> GetAssetReferences()
        {
            List<string> assetReferences = new();

            if (!string.IsNullOrEmpty(m_ImageAssetGuid))
                assetReferences.Add(m_ImageAssetGuid);
            if (!string.IsNullOrEmpty(m_TextAssetGuid))
                assetReferences.Add(m_TextAssetGuid);
            if (!string.IsNullOrEmpty(m_AudioAssetGuid))
                assetReferences.Add(m_AudioAssetGuid);

            if (assetReferences.Count > 0)
                return assetReferences;
            else
                return null;
        }

        /// <summary>
        /// Loads the asset as a Texture2D first, then as a TextureFrame. If the guid is empty or
        /// neither load gives a texture, SetNoIcon clears the stored guid and centres the text.
        /// Nothing is drawn before InitUIModeButton has created the icon renderer.
        /// </summary>
        public void SetImage(Guid imageAssetId)
        {
            if (m_ButtonMode != ButtonMode.UIMode)
                return;

            if (m_IconSpriteRenderer == null)
                return;

            m_IconSpriteRenderer.enabled = true;
            // Undoes the Button object's non-uniform scale so the sprite keeps its aspect ratio.
            // For example, dimensions (2, 1, 0.05) give an icon scale of (0.5, 1, 1).
            m_IconSpriteRenderer.gameObject.transform.localScale = new Vector3(1.0f / m_ButtonDimensions.x, 1.0f / m_ButtonDimensions.y, 1.0f);

            if (imageAssetId == Guid.Empty)
            {
                SetNoIcon();
                return;
            }

            // A texture that is neither a Texture2D nor a TextureFrame with a texture is treated
            // like an empty guid.
            Texture2D texture = GetObjectFromAssetGuid<Texture2D>(imageAssetId);
            if (texture == null)
            {
                TextureFrame textureFrame = GetObjectFromAssetGuid<TextureFrame>(imageAssetId);
                if (textureFrame == null) 
                {
                    SetNoIcon();
                    return;
                }

                texture = textureFrame.Texture;
                if (texture == null)
                {
                    SetNoIcon();
                    return;
                }
            }

            // The guid must be stored before SetTextPlacement, because SetTextPlacement reads it
            // to choose between the text-only layout and the icon layout.
            m_ImageAssetGuid = imageAssetId.ToString();
            SetTextPlacement(m_IconPlacement);
            if (m_IconPlacement == IconPlacement.Center)
            {
                SetTextVisibility(false);
            }

            // Example: a 256×256 texture on a (1, 1) button placed Left gives max(256/1×2, 256/1)
            // = 512 pixels per unit, so the sprite is 0.5 units wide. Dividing by an icon size of
            // 0.9 gives about 569, so it becomes 0.45 units wide.
            float pixelsPerUnit = GetSpritePixelsPerUnitForIconPlacement(m_IconPlacement, texture.width, texture.height);
            pixelsPerUnit = pixelsPerUnit / m_IconSize;
            // A new Sprite is created on every call. The pivot pushes it to the side given by the
            // placement.
            m_IconSpriteRenderer.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                GetSpritePivotForIconPlacement(m_IconPlacement), pixelsPerUnit);
        }

        /// <summary>
        /// A null or empty string means no icon. Any other string must be a valid Guid, or
        /// Guid.Parse throws a FormatException.
        /// </summary>
        public void SetImage(string guidString)
        {
            if (string.IsNullOrEmpty(guidString))
                SetImage(Guid.Empty);
            else
                SetImage(Guid.Parse(guidString));
        }

        /// <summary>
        /// The placement is stored even when there is no renderer or image. With an image, SetImage
        /// rebuilds the sprite with the new pivot, and the text is then laid out again. Visibility
        /// is set explicitly here because SetImage only ever hides the text and never shows it
        /// again.
        /// </summary>
        public void ChangeIconPlacement(IconPlacement iconPlacement)
        {
            m_IconPlacement = iconPlacement;

            if (m_IconSpriteRenderer == null)
                return;

            if (string.IsNullOrEmpty(m_ImageAssetGuid))
                return;

            SetImage(Guid.Parse(m_ImageAssetGuid));
            SetTextPlacement(m_IconPlacement);
            if (iconPlacement == IconPlacement.Center)
                SetTextVisibility(false);
            else
                SetTextVisibility(true);
        }

        /// <summary>
        /// Values outside (0, 1] are ignored. SetImage(m_ImageAssetGuid) recomputes the pixels per
        /// unit and pivot. When no image is set, it takes the no-icon path.
        /// </summary>
        public void ChangeIconSize(float iconSize)
        {
            if (iconSize <= 0.0f || iconSize > 1.0f)
                return;

            m_IconSize = iconSize;
            SetImage(m_ImageAssetGuid);
        }

        /// <summary>
        /// The colour is stored before the null check, so InitUIModeButton can apply it once the
        /// renderer exists.
        /// </summary>
        public void ChangeIconColor(Color color)
        {
            m_IconColor = color;

            if (m_IconSpriteRenderer == null)
                return;

            m_IconSpriteRenderer.color = m_IconColor;
        }

        /// <summary>
        /// Unlike the other setters, the colour is stored only when the background renderer exists.
        /// The face is a 2×2 solid texture stretched into a sprite.
        /// </summary>
        public void SetButtonBackgroundColor(Color color)
        {
            if (m_BackgroundSpriteRenderer == null)
                return;     

            Texture2D texture = CreateTexture(color, 2, 2);
            // Example: dimensions (2, 1) give max(2/2, 2/1) = 2 pixels per unit, so the sprite is
            // 1×1 local units, which the Button scale stretches to 2×1.
            float pixelsPerUnitWidth = texture.width / m_ButtonDimensions.x;
            float pixelsPerUnitHeight = texture.height / m_ButtonDimensions.y;
            float pixelsPerUnit = Mathf.Max(pixelsPerUnitWidth, pixelsPerUnitHeight);
            m_BackgroundSpriteRenderer.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                new Vector2(0.5f, 0.5f), pixelsPerUnit);
            m_ButtonBackgroundColor = color;
        }

        /// <summary>
        /// Recolours the bottom plate without storing the colour. The stored colours are chosen by
        /// ChangeIndicatingColor.
        /// </summary>
        public void SetButtonBottomColor(Color color)
        {
            if (m_BottomSpriteRenderer == null)
                return;

            // The old sprite and its texture were made here
            if (m_BottomSpriteRenderer.sprite != null)
            {
                // Both the old sprite and its texture are destroyed before a new pair is created,
                // so repeated state changes do not pile up objects.
                Destroy(m_BottomSpriteRenderer.sprite.texture);
                Destroy(m_BottomSpriteRenderer.sprite);
            }

            // The pixels-per-unit maths is the same as for the background, so the plate matches
            // the face before the border scale is applied.
            Texture2D texture = CreateTexture(color, 2, 2);
            float pixelsPerUnitWidth = texture.width / m_ButtonDimensions.x;
            float pixelsPerUnitHeight = texture.height / m_ButtonDimensions.y;
            float pixelsPerUnit = Mathf.Max(pixelsPerUnitWidth, pixelsPerUnitHeight);
            m_BottomSpriteRenderer.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height),
                new Vector2(0.5f, 0.5f), pixelsPerUnit);
        }

        /// <summary>
        /// Called by ButtonPhysics through SetChangeIndicatingColor, and by ChangeIsActive and
        /// InitUIModeButton. Only the bottom plate changes colour.
        /// </summary>
        public void ChangeIndicatingColor(IndicatingColor indicatingColor)
        {
            switch (indicatingColor)
            {
                case IndicatingColor.Normal:
                    SetButtonBottomColor(m_NormalColor);
                    break;

                case IndicatingColor.Pushed:
                    SetButtonBottomColor(m_PushedColor);
                    break;

                case IndicatingColor.Clicked:
                    SetButtonBottomColor(m_ClickedColor);
                    break;

                case IndicatingColor.Deactivated:
                    SetButtonBottomColor(m_DeactivatedColor);
                    break;
            }
        }

        /// <summary>
        /// The new normal colour is painted at once, whatever state the button is currently in.
        /// </summary>
        public void ChangeNormalColor(Color color)
        {
            m_NormalColor = color;
            SetButtonBottomColor(color);
        }

        /// <summary>
        /// The deactivated, pushed and clicked setters only store the colour. It appears the next
        /// time ChangeIndicatingColor selects that state.
        /// </summary>
        public void ChangeDeactivatedColor(Color color)
        {
            m_DeactivatedColor = color;
        }

        public void ChangePushedColor(Color color)
        {
            m_PushedColor = color;
        }

        public void ChangeClickedColor(Color color)
        {
            m_ClickedColor = color;
        }

        /// <summary>
        /// Set a text asset for this button.
        /// </summary>
        /// <param name="textAsset">Asset of type Text or TextObject</param>
        public void SetTextAsset(Asset textAsset)
        {
            if (textAsset == null || (textAsset.MetaData.AssetType != AssetTypes.Text &&
                                      textAsset.MetaData.AssetType != AssetTypes.TextObject))
            {
                return;
            }

            // Only the guid is recorded. It is reported by GetAssetReferences, and nothing else
            // here reads it.
            m_TextAssetGuid = textAsset.MetaData.Id.ToString();
        }

        /// <summary>
        /// The text is stored even before the TextMeshPro exists, so AfterDeserialization can
        /// reapply it.
        /// </summary>
        public void SetText(string text)
        {
            m_Text = text;

            if (m_TextMeshPro == null)
                return;

            m_TextMeshPro.text = text;

            // With empty text, the mesh is cleared and placement and visibility are left as they
            // were.
            if (string.IsNullOrEmpty(m_Text))
                return;

            SetTextPlacement(m_IconPlacement);
            // The text is hidden only when a centred icon is really set, because a centred icon
            // covers the whole foreground.
            if (m_IconPlacement == IconPlacement.Center &&
                !string.IsNullOrEmpty(m_ImageAssetGuid) && 
                Guid.Parse(m_ImageAssetGuid) != Guid.Empty)
                SetTextVisibility(false);
            else
                SetTextVisibility(true);
        }

        /// <summary>
        /// Values outside (0, 1] are ignored. SetText re-runs SetTextPlacement, which multiplies
        /// the rect size by this factor. With empty text, the new size takes effect on the next
        /// non-empty SetText.
        /// </summary>
        public void ChangeTextSize(float textSize)
        {
            if (textSize <= 0.0f || textSize > 1.0f)
                return;

            m_TextSize = textSize;
            SetText(m_Text);
        }

        /// <summary>
        /// The alignment is stored first, so InitUIModeButton can apply it when it creates the text
        /// component.
        /// </summary>
        public void ChangeTextAligmentHorizontal(HorizontalAlignmentOptions horizontalAlignment)
        {
            m_HorizontalTextAlignment = horizontalAlignment;

            if (m_TextMeshPro == null)
                return;

            m_TextMeshPro.horizontalAlignment = horizontalAlignment;
        }

        public void ChangeTextAligmentVertical(VerticalAlignmentOptions verticalAlignment)
        {
            m_VerticalTextAlignment = verticalAlignment;

            if(m_TextMeshPro == null)
                return;

            m_TextMeshPro.verticalAlignment = verticalAlignment;
        }

        public void ChangeTextColor(Color color)
        {
            m_TextColor = color;

            if (m_TextMeshPro == null)
                return;

            m_TextMeshPro.color = m_TextColor;
        }

        /// <summary>
        /// Requires m_ForegroundTransform to be assigned, which InitUIModeButton does just before
        /// it calls this method. Values outside 0 to 0.5 are ignored.
        /// </summary>
        public void ChangePadding(float value)
        {
            if (value < 0.0f || value > 0.5f)
                return;

            m_Padding = value;

            // Example: a padding of 0.1 scales the foreground to 0.9. The z scale is kept.
            m_ForegroundTransform.localScale = new Vector3(1.0f - m_Padding, 1.0f - m_Padding, m_ForegroundTransform.localScale.z);
        }

        public void ChangeBorderWidth(float value)
        {
            if (value < 0.0f || value > 0.5f)
                return;

            m_BorderWidth = value;

            // Example: a border width of 0.05 scales the bottom plate to 1.05, so 2.5% shows on
            // each side of the face.
            m_BottomTransform.localScale = new Vector3(1.0f + m_BorderWidth, 1.0f + m_BorderWidth, m_BottomTransform.localScale.z);
        }

        /// <summary>
        /// Rescales the Button object and lets ButtonPhysics recompute its setup. Text and image
        /// are then reapplied, because their inverse scale and pixels per unit depend on the
        /// dimensions.
        /// </summary>
        public void ChangeButtonDimensions(Vector3 oldSize, Vector3 newSize)
        {
            m_ButtonDimensions = newSize;

            m_ButtonTransform.localScale = m_ButtonDimensions;
            m_ButtonPhysics.Setup();

            SetText(m_Text);
            SetImage(m_ImageAssetGuid);
        }

        /// <summary>
        /// The guid is stored only when an AudioClip loads. An empty guid or a failed load clears
        /// the stored guid, and PlayClickedSound checks that guid.
        /// </summary>
        public void SetClickedSound(Guid audioAssetId)
        {
            if (audioAssetId == Guid.Empty)
            {
                SetNoClickedSound();
                return;
            }

            AudioClip audioClip = GetObjectFromAssetGuid<AudioClip>(audioAssetId);
            if (audioClip == null)
            {
                SetNoClickedSound();
                return;
            }

            m_AudioAssetGuid = audioAssetId.ToString();

            // The AudioSource is added to this object, not to a rebuilt child, so it survives
            // InitUIModeButton and is reused.
            if (m_AudioSource == null)
                m_AudioSource = AddOrGetComponent<AudioSource>();
            m_AudioSource.clip = audioClip;
            m_AudioSource.volume = m_ClickedSoundVolume;
        }

        public void SetClickedSound(string guidString)
        {
            if (string.IsNullOrEmpty(guidString))
                SetClickedSound(Guid.Empty);
            else
                SetClickedSound(Guid.Parse(guidString));
        }

        /// <summary>
        /// ButtonPhysics may still be null before initialisation, hence the null-conditional call.
        /// The bottom plate shows the normal or deactivated colour.
        /// </summary>
        public void ChangeIsActive(bool isActive)
        {
            m_IsActive = isActive;
            m_ButtonPhysics?.SetIsActive(m_IsActive);
            ChangeIndicatingColor(m_IsActive ? IndicatingColor.Normal : IndicatingColor.Deactivated);
        }

        /// <summary>
        /// Values outside 0 to 1 are ignored. The volume is stored even without an AudioSource and
        /// is applied again before each play.
        /// </summary>
        public void ChangeClickedSoundVolume(float volume)
        {
            if (volume < 0.0f || volume > 1.0f)
                return;

            m_ClickedSoundVolume = volume;

            if (m_AudioSource == null)
                return;

            m_AudioSource.volume = m_ClickedSoundVolume;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Renames this object and destroys its existing children. Because Unity defers Destroy to
        /// the end of the frame, the loop over transform is not disturbed. The full hierarchy is
        /// then recreated from the current field values.
        /// </summary>
        private void InitUIModeButton()
        {
            gameObject.name = PARENT_GAME_OBJECT_NAME;
            foreach (Transform child in transform)
                Destroy(child.gameObject);

            // create game objects
            GameObject buttonObject = new GameObject();
            buttonObject.name = BUTTON_GAME_OBJECT_NAME;
            buttonObject.transform.parent = transform;
            buttonObject.transform.localPosition = Vector3.zero;
            buttonObject.transform.localRotation = Quaternion.identity;
            buttonObject.transform.localScale = m_ButtonDimensions;
            m_ButtonTransform = buttonObject.transform;
            // The collider covers the face in x and y. In z it spans from -1 to 2 local units,
            // which the Button scale shrinks: with a depth of 0.05 it runs from -0.05 to 0.1.
            BoxCollider triggerCollider = buttonObject.AddComponent<BoxCollider>();
            triggerCollider.size = new Vector3(1.0f, 1.0f, 3.0f);
            triggerCollider.center = new Vector3(0.0f, 0.0f, 0.5f);
            triggerCollider.isTrigger = true;
            // Gravity is off so the button does not fall when the rigidbody is added.
            Rigidbody rigidBody = buttonObject.AddComponent<Rigidbody>();
            rigidBody.useGravity = false;
            rigidBody.interpolation = RigidbodyInterpolation.Interpolate;
            rigidBody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;


            GameObject buttonBase = new GameObject();
            buttonBase.name = BUTTON_BASE_GAME_OBJECT_NAME;
            buttonBase.transform.parent = buttonObject.transform;
            buttonBase.transform.localPosition = Vector3.zero;
            buttonBase.transform.localRotation = Quaternion.identity;
            buttonBase.transform.localScale = Vector3.one;

            GameObject buttonForeground = new GameObject();
            buttonForeground.name = BUTTON_FOREGROUND_GAME_OBJECT_NAME;
            buttonForeground.transform.parent = buttonBase.transform;
            buttonForeground.transform.localPosition = Vector3.zero;
            buttonForeground.transform.localRotation = Quaternion.identity;
            buttonForeground.transform.localScale = Vector3.one;
            m_ForegroundTransform = buttonForeground.transform;
            // Runs only after m_ForegroundTransform is assigned, because ChangePadding writes to
            // it directly.
            ChangePadding(m_Padding);

            GameObject buttonBackground = new GameObject();
            buttonBackground.name = BACKGROUND_GAME_OBJECT_NAME;
            buttonBackground.transform.parent = buttonBase.transform;
            buttonBackground.transform.localPosition = Vector3.zero;
            buttonBackground.transform.localRotation = Quaternion.identity;
            buttonBackground.transform.localScale = Vector3.one;

            GameObject buttonIconObject = new GameObject();
            buttonIconObject.name = BUTTON_ICON_GAME_OBJECT_NAME;
            buttonIconObject.transform.parent = buttonForeground.transform;
            buttonIconObject.transform.localPosition = Vector3.zero;
            buttonIconObject.transform.localRotation = Quaternion.identity;
            buttonIconObject.transform.localScale = Vector3.one;

            GameObject buttonTextObject = new GameObject();
            buttonTextObject.name = TEXT_GAME_OBJECT_NAME;
            buttonTextObject.transform.parent = buttonForeground.transform;
            buttonTextObject.transform.localPosition = Vector3.zero;
            buttonTextObject.transform.localRotation = Quaternion.identity;
            buttonTextObject.transform.localScale = Vector3.one;

            m_IconSpriteRenderer = buttonIconObject.AddComponent<SpriteRenderer>();
            m_IconSpriteRenderer.sortingLayerName = FOREGROUND_SORTING_LAYER_NAME;
            // Each setter here reapplies a stored value now that its target component exists.
            ChangeIconColor(m_IconColor);

            m_BackgroundSpriteRenderer = buttonBackground.AddComponent<SpriteRenderer>();
            m_BackgroundSpriteRenderer.sortingLayerName = BACKGROUND_SORTING_LAYER_NAME;
            SetButtonBackgroundColor(m_ButtonBackgroundColor);

            m_TextMeshPro = buttonTextObject.AddComponent<TextMeshPro>();
            // Auto-sizing with a minimum font size of 0 lets the text shrink to fit whatever rect
            // SetTextPlacement gives it.
            m_TextMeshPro.enableAutoSizing = true;
            m_TextMeshPro.fontSizeMin = 0;
            m_TextMeshPro.sortingLayerID = SortingLayer.NameToID(FOREGROUND_SORTING_LAYER_NAME);

            ChangeTextAligmentHorizontal(m_HorizontalTextAlignment);
            ChangeTextAligmentVertical(m_VerticalTextAlignment);
            ChangeTextColor(m_TextColor);

            // This starting size is replaced by SetTextPlacement whenever text or an image is set.
            RectTransform rectTransform = buttonTextObject.GetComponent<RectTransform>();
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_ButtonDimensions.x / 1.5f);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_ButtonDimensions.y / 1.5f);

            GameObject buttonBottom = new GameObject();
            buttonBottom.name = BOTTOM_GAME_OBJECT_NAME;
            buttonBottom.transform.parent = buttonObject.transform;
            // One local unit forward. Under the Button's z scale of 0.05, that places the plate
            // 0.05 behind the face.
            buttonBottom.transform.localPosition = Vector3.zero + Vector3.forward;
            buttonBottom.transform.localRotation = Quaternion.identity;
            m_BottomTransform = buttonBottom.transform;
            ChangeBorderWidth(m_BorderWidth);

            // ButtonPhysics is given callbacks into this class: the click handlers, the indicating
            // colour and the two transforms it moves or measures. Setup runs after the transforms
            // are set.
            m_ButtonPhysics = buttonObject.AddComponent<ButtonPhysics>();
            m_ButtonPhysics.RegisterClickedCallback(() => Debug.Log("Click"));
            // Pulses the clicked signal for exactly one frame per click.
            m_ButtonPhysics.RegisterClickedCallback(() => SetConnectedSignalsToTrueForXFrames(1));
            m_ButtonPhysics.RegisterClickedCallback(PlayClickedSound);
            m_ButtonPhysics.SetChangeIndicatingColor(ChangeIndicatingColor);
            m_ButtonPhysics.SetTouchBaseTransform(buttonBase.transform);
            m_ButtonPhysics.SetBottomTransform(m_BottomTransform);
            m_ButtonPhysics.Setup();
            m_ButtonPhysics.SetIsActive(m_IsActive);

            // The bottom renderer is created last, so the plate is only coloured by the
            // ChangeIndicatingColor call that follows. SetButtonBottomColor returns early while
            // the renderer is null.
            m_BottomSpriteRenderer = buttonBottom.AddComponent<SpriteRenderer>();
            ChangeIndicatingColor(m_IsActive ? IndicatingColor.Normal : IndicatingColor.Deactivated);
        }

        /// <summary>
        /// Fills every pixel with one colour. Apply uploads the pixels so the texture can be drawn.
        /// </summary>
        private Texture2D CreateTexture(Color color, int width, int height)
        {
            Texture2D texture = new Texture2D(width, height);

            for (int y = 0; y < texture.height; ++y)
            {
                for (int x = 0; x < texture.width; ++x)
                {
                    texture.SetPixel(x, y, color);
                }
            }
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// Pivot values outside 0 to 1 move the sprite off its origin. Example: Left with an icon
        /// size of 0.9 gives x = 1 + (1.111 - 1)/2 ≈ 1.056, so the sprite sits entirely left of
        /// centre with a small gap. An icon size of 1 gives exactly 1.
        /// </summary>
        private Vector2 GetSpritePivotForIconPlacement(IconPlacement iconPlacement)
        {
            Vector2 pivot;
            switch (iconPlacement)
            {
                case IconPlacement.Center:
                    pivot = new Vector2(0.5f, 0.5f);
                    break;

                case IconPlacement.Left:
                    pivot = new Vector2(1.0f + (1.0f / m_IconSize - 1.0f) / 2.0f, 0.5f);
                    break;

                case IconPlacement.Right:
                    pivot = new Vector2(0.0f - (1.0f / m_IconSize - 1.0f) / 2.0f, 0.5f);
                    break;

                case IconPlacement.Top:
                    pivot = new Vector2(0.5f, 0.0f - (1.0f / m_IconSize - 1.0f) / 2.0f);
                    break;

                case IconPlacement.Bottom:
                    pivot = new Vector2(0.5f, 1.0f + (1.0f / m_IconSize - 1.0f) / 2.0f);
                    break;

                default:
                    pivot = new Vector2(0.5f, 0.5f);
                    break;
            }

            return pivot;
        }

        /// <summary>
        /// Chooses pixels per unit so the texture fits its area; the larger ratio wins so neither
        /// side overflows. For Center, the longer texture side spans one unit. For Left or Right,
        /// the width fits half the button width, and for Top or Bottom the height fits half the
        /// button height.
        /// </summary>
        private float GetSpritePixelsPerUnitForIconPlacement(IconPlacement iconPlacement, int width, int height)
        {
            float pixelsPerUnitWidth = width;
            float pixelsPerUnitHeight = height;
            if (iconPlacement == IconPlacement.Left || iconPlacement == IconPlacement.Right)
            {
                pixelsPerUnitWidth = width / m_ButtonDimensions.x * 2; 
                pixelsPerUnitHeight = height / m_ButtonDimensions.y;
            }
            else if (iconPlacement == IconPlacement.Bottom || iconPlacement == IconPlacement.Top)
            {
                pixelsPerUnitWidth = width / m_ButtonDimensions.x;
                pixelsPerUnitHeight = height / m_ButtonDimensions.y * 2;
            }

            return Mathf.Max(pixelsPerUnitWidth, pixelsPerUnitHeight);
        }

        /// <summary>
        /// Lays out the text rect relative to the icon. The rect lives under the scaled Button, so
        /// its own scale is inverted first.
        /// </summary>
        private void SetTextPlacement(IconPlacement iconPlacement)
        {
            if (m_TextMeshPro == null)
                return;

            RectTransform rectTransform = m_TextMeshPro.gameObject.GetComponent<RectTransform>();
            if (rectTransform == null)
                return;

            rectTransform.localScale = new Vector3(1.0f / m_ButtonDimensions.x, 1.0f / m_ButtonDimensions.y, 1.0f);

            // Without a real icon, the text fills the whole face scaled by the text size and is
            // centred. For example, dimensions (2, 1) with a size of 0.9 give a 1.8×0.9 rect.
            if (string.IsNullOrEmpty(m_ImageAssetGuid) || Guid.Parse(m_ImageAssetGuid) == Guid.Empty)
            {
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_ButtonDimensions.x * m_TextSize);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_ButtonDimensions.y * m_TextSize);
                rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
                return;
            }

            switch (iconPlacement)
            {
                // For a centred icon, only the position is reset. The size stays as it was, since
                // the text is hidden in that case.
                case IconPlacement.Center:
                    rectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
                    break;

                case IconPlacement.Left:
                    // The parent's local space spans -0.5 to 0.5 across the button, so +0.25
                    // centres the text in the half opposite a left icon. Top, Right and Bottom
                    // mirror this.
                    rectTransform.anchoredPosition = new Vector2(0.25f, 0.0f);
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (m_ButtonDimensions.x / 2) * m_TextSize);
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_ButtonDimensions.y * m_TextSize);
                    break;

                case IconPlacement.Right:
                    rectTransform.anchoredPosition = new Vector2(-0.25f, 0.0f);
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (m_ButtonDimensions.x / 2) * m_TextSize);
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_ButtonDimensions.y * m_TextSize);
                    break;

                case IconPlacement.Top:
                    rectTransform.anchoredPosition = new Vector2(0.0f, -0.25f);
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_ButtonDimensions.x * m_TextSize);
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (m_ButtonDimensions.y / 2) * m_TextSize);
                    break;

                case IconPlacement.Bottom:
                    rectTransform.anchoredPosition = new Vector2(0.0f, 0.25f);
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_ButtonDimensions.x * m_TextSize);
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (m_ButtonDimensions.y / 2) * m_TextSize);
                    break;
            }
        }

        /// <summary>
        /// Toggles only the MeshRenderer, so the text content and layout are kept while hidden.
        /// </summary>
        private void SetTextVisibility(bool value)
        {
            if (m_TextMeshPro == null)
                return;

            MeshRenderer meshRenderer = m_TextMeshPro.gameObject.GetComponent<MeshRenderer>();
            if (meshRenderer == null)
                return;

            meshRenderer.enabled = value;
        }

        /// <summary>
        /// Sets the signal to true now, and the coroutine sets it back to false after nrFrames
        /// frames.
        /// </summary>
        private void SetConnectedSignalsToTrueForXFrames(int nrFrames)
        {
            m_ClickedSignalConnector.SetBool(true, true);
            StartCoroutine(SetConnectedSignalsToFalseAfterXFrames(nrFrames));
        }

        /// <summary>
        /// Plays only when a clip is assigned and the guid is still set. SetNoClickedSound clears
        /// the guid but leaves the old clip on the source, so the guid check is what silences it.
        /// </summary>
        private void PlayClickedSound()
        {
            if (m_AudioSource == null || m_AudioAssetGuid == null)
                return;

            if (m_AudioSource.clip == null)
                return;

            // A click while the sound is still playing is ignored instead of restarting it.
            if (m_AudioSource.isPlaying)
                return;

            m_AudioSource.volume = m_ClickedSoundVolume;
            m_AudioSource.Play();
        }

        /// <summary>
        /// Clearing the guid makes SetTextPlacement and SetText treat the button as text-only from
        /// now on.
        /// </summary>
        private void SetNoIcon()
        {
            m_IconSpriteRenderer.sprite = null;
            m_ImageAssetGuid = null;
            m_IconSpriteRenderer.enabled = false;
            SetTextPlacement(IconPlacement.Center);
            SetTextVisibility(true);
        }

        private void SetNoClickedSound()
        {
            m_AudioAssetGuid = null;
        }

        /// <summary>
        /// Creates a tiny trigger sphere and instantiates a copy of it 2 units along world -z from
        /// this object. Both spheres remain in the scene.
        /// </summary>
        private void CreateTestSphere()
        {
            GameObject test = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Collider col = test.GetComponent<Collider>();
            if (col != null)
                col.isTrigger = true;
            test.transform.localScale = 0.005f * Vector3.one;
            GameObject.Instantiate(test, gameObject.transform.position - 2.0f * Vector3.forward, Quaternion.identity);
        }

        /// <summary>
        /// Yields null once per frame. With nrFrames = 1, the signal is set to false on the next
        /// frame.
        /// </summary>
        private IEnumerator SetConnectedSignalsToFalseAfterXFrames(int nrFrames)
        {
            for (int i = 0; i < nrFrames; ++i)
            {
                yield return null;
            }
            m_ClickedSignalConnector.SetBool(false, true);
        }

        #endregion
    }
}
