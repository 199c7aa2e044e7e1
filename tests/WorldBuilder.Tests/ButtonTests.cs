/*
 * Checks the pressable button against the test host. A test builds or loads a ButtonData, moves a
 * small sphere through the child named Button by sending trigger messages between engine frames,
 * and reads the result from several places: the console log, the outgoing clicked signal, the
 * bottom part's texture colour, the base's depth and the AudioSource. The editing tests call the
 * Change and Set methods directly and read the child renderers and text back.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Signals;
using Xunit;

namespace WorldBuilder.Tests
{
    public class ButtonTests : SceneTest
    {
        /// <summary>
        /// Matches on the exact name among the button and its descendants. Single throws when none
        /// or several match, so a renamed or duplicated part fails the test at once.
        /// </summary>
        private static Transform Part(ButtonData button, string name)
        {
            return button.GetComponentsInChildren<Transform>().Single(t => t.name == name);
        }

        private static void AssertBottomColor(Color expected, ButtonData button)
        {
            // The state colour is read from pixel (0,0) of the bottom sprite's texture, so the
            // test expects that texture itself to carry the colour.
            Color actual = Part(button, "ButtonBottom").GetComponent<SpriteRenderer>().sprite.texture.GetPixel(0, 0);
            // Alpha is ignored and the three channel gaps are summed. For example, red 0.5 against
            // 0.51 with equal green and blue sums to 0.01 and passes, while a total of 0.02 or
            // more fails.
            Assert.True(Math.Abs(expected.r - actual.r) + Math.Abs(expected.g - actual.g) + Math.Abs(expected.b - actual.b) < 0.02f, $"bottom colour {actual.r} {actual.g} {actual.b}");
        }

        // A fingertip that the host moves through the button's trigger, a frame between each message; gives what was logged
        private static string Press(ButtonData button, float enterZ, params float[] stayZ)
        {
            // CreatePrimitive gives the sphere a collider, which is what the trigger messages
            // carry as their argument.
            GameObject fingertip = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            fingertip.transform.localScale = 0.01f * Vector3.one;
            // Only z changes, with x and y at 0, so each value is the fingertip's depth at the
            // button object placed at the origin.
            fingertip.transform.position = new Vector3(0, 0, enterZ);
            Collider collider = fingertip.GetComponent<Collider>();
            GameObject trigger = Part(button, "Button").gameObject;
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            // The button's "Click" output goes into this writer, which is how a click shows up in
            // the returned text.
            Console.SetOut(log);
            try
            {
                // SendMessage calls the trigger handlers on the Button child directly, so no
                // physics contact is needed.
                trigger.SendMessage("OnTriggerEnter", collider);
                foreach (float z in stayZ)
                {
                    // A frame runs before each move, so frame-driven code acts between the entry
                    // and every stay.
                    Engine.Step(FRAME);
                    fingertip.transform.position = new Vector3(0, 0, z);
                    trigger.SendMessage("OnTriggerStay", collider);
                }
            }
            finally
            {
                // Restoring in finally keeps a throwing handler from leaving later tests writing
                // into this log.
                Console.SetOut(console);
            }
            return log.ToString();
        }

        [Fact]
        public void AFingertipPressedThroughTheButtonClicksItOnce()
        {
            BoolSignal clicked = NewSignal<BoolSignal>();
            Guid sound = AddAsset(AssetTypes.Audio, AudioClip.Create("Click", 1000, 1, 1000, false));
            ButtonData button = Load<ButtonData>(new GameObject("Button"), "{\"ClickedSignalConnector\":" + Connector("Outgoing", clicked) + "}");
            button.SetClickedSound(sound);
            var changes = new System.Collections.Generic.List<bool>();
            clicked.OnValueChanged += (oldValue, newValue) => changes.Add(newValue);
            // Skip(1) drops the root, and GetComponentsInChildren lists in hierarchy order, so
            // this pins both the part names and their order.
            Assert.Equal(new[] { "Button", "ButtonBase", "ButtonForeground", "ButtonIcon", "ButtonText", "ButtonBackground", "ButtonBottom" },
                button.GetComponentsInChildren<Transform>().Skip(1).Select(t => t.name));
            AssertBottomColor(button.NormalColor, button);

            // Entering at -0.1 and moving through -0.05 to 0.02 pushes without clicking: the base
            // reaches local z 0.5, the bottom shows PushedColor and the signal has not changed.
            string log = Press(button, -0.1f, -0.05f, 0.02f);
            Assert.Equal(0.5f, Part(button, "ButtonBase").localPosition.z, 3);
            AssertBottomColor(button.PushedColor, button);
            Assert.Empty(changes);

            // A new entry at 0.02 that goes on to 0.06 clicks: the signal turns true, the bottom
            // shows ClickedColor and the set sound plays.
            log += Press(button, 0.02f, 0.06f);
            Assert.True(clicked.Value);
            AssertBottomColor(button.ClickedColor, button);
            Assert.True(button.GetComponent<AudioSource>().isPlaying);

            // Entering at 0.07, already past the click depth, must not click again. Across all
            // three strokes only one Click line appears, and the signal went true and then false.
            log += Press(button, 0.07f, 0.08f, 0.09f);
            Assert.Equal(1, log.Split(Environment.NewLine).Count(line => line == "Click"));
            Assert.Equal(new[] { true, false }, changes);
            // No collider is passed to the exit handler. After 70 frames (about 1.17 s at 1/60 s)
            // the colour is back to NormalColor and the base is at depth 0.
            Part(button, "Button").gameObject.SendMessage("OnTriggerExit", (Collider)null);
            Steps(70);
            AssertBottomColor(button.NormalColor, button);
            Assert.Equal(0f, Part(button, "ButtonBase").localPosition.z);
        }

        [Fact]
        public void AFingertipEnteringInsideTheDeadZoneOrAnInactiveButtonClicksNothing()
        {
            BoolSignal clicked = NewSignal<BoolSignal>();
            bool everClicked = false;
            clicked.OnValueChanged += (oldValue, newValue) => everClicked |= newValue;
            ButtonData button = Load<ButtonData>(new GameObject("Button"), "{\"ClickedSignalConnector\":" + Connector("Outgoing", clicked) + "}");

            // Entering at 0.046, already inside the dead zone, and going on to 0.06 must not
            // click, although 0.06 clicks when the stroke starts outside.
            string log = Press(button, 0.046f, 0.05f, 0.06f);
            Part(button, "Button").gameObject.SendMessage("OnTriggerExit", (Collider)null);
            // A deactivated button shows DeactivatedColor, and a full stroke from -0.1 to 0.06
            // stays silent.
            button.ChangeIsActive(false);
            AssertBottomColor(button.DeactivatedColor, button);
            log += Press(button, -0.1f, 0f, 0.06f);

            Assert.DoesNotContain("Click", log);
            Assert.False(everClicked);
        }

        [Fact]
        public void EditingReachesTheButtonsObjectsAndRefusesValuesOutOfRange()
        {
            // The button is added without loading, and its parts are expected to exist straight
            // after AddComponent.
            ButtonData button = new GameObject("Button").AddComponent<ButtonData>();
            TextMeshPro text = Part(button, "ButtonText").GetComponent<TextMeshPro>();
            SpriteRenderer icon = Part(button, "ButtonIcon").GetComponent<SpriteRenderer>();
            MeshRenderer textRenderer = text.GetComponent<MeshRenderer>();

            button.SetText("Go");
            button.SetImage(AddAsset(AssetTypes.Image, Texture(8, 4)));
            // With an 8 by 4 image and the default placement, the sprite is 8 wide and the text
            // renderer is off even though text was set.
            Assert.Equal(("Go", 8f, false), (text.text, icon.sprite.rect.width, textRenderer.enabled));

            button.ChangeIconPlacement(ButtonData.IconPlacement.Left);
            // Placing the icon on the left turns the text back on and anchors it at x 0.25.
            Assert.Equal((0.25f, true), (text.GetComponent<RectTransform>().anchoredPosition.x, textRenderer.enabled));

            TextureFrame frame = new TextureFrame { Texture = Texture(2, 2) };
            // A Texture asset arrives as a TextureFrame, and the icon uses that frame's own
            // Texture object.
            button.SetImage(AddAsset(AssetTypes.Texture, frame));
            Assert.Same(frame.Texture, icon.sprite.texture);

            // A guid not in the database clears the sprite, hides the icon and sets ImageAssetGuid
            // to null.
            button.SetImage(Guid.NewGuid());
            Assert.Equal((null, false, null), (icon.sprite, icon.enabled, button.ImageAssetGuid));

            // After these out-of-range calls the values read 0.9, 0.9, 0.1, 0.05 and 1. For
            // example, icon sizes of 0 and then 1.5 both leave 0.9.
            button.ChangeIconSize(0f);
            button.ChangeIconSize(1.5f);
            button.ChangeTextSize(0f);
            button.ChangePadding(0.6f);
            button.ChangeBorderWidth(-0.1f);
            button.ChangeClickedSoundVolume(2f);
            Assert.Equal((0.9f, 0.9f, 0.1f, 0.05f, 1f), (button.IconSize, button.TextSize, button.Padding, button.BorderWidth, button.ClickedSoundVolume));

            button.ChangeIconSize(0.5f);
            button.ChangeTextSize(0.5f);
            button.ChangePadding(0.2f);
            button.ChangeBorderWidth(0.1f);
            button.ChangeClickedSoundVolume(0.3f);
            // Width 2 goes to the trigger's x scale. With padding 0.2 and border 0.1, the
            // foreground's x scale is 0.8 and the bottom's is 1.1.
            button.ChangeButtonDimensions(button.ButtonDimensions, new Vector3(2f, 1f, 0.05f));
            Assert.Equal((0.5f, 0.5f, 0.3f), (button.IconSize, button.TextSize, button.ClickedSoundVolume));
            Assert.Equal(0.8f, Part(button, "ButtonForeground").localScale.x, 4);
            Assert.Equal(1.1f, Part(button, "ButtonBottom").localScale.x, 4);
            Assert.Equal(2f, Part(button, "Button").localScale.x);

            button.ChangeIconColor(Color.green);
            button.ChangeTextColor(Color.red);
            button.ChangeTextAligmentHorizontal(HorizontalAlignmentOptions.Left);
            button.ChangeTextAligmentVertical(VerticalAlignmentOptions.Top);
            button.SetButtonBackgroundColor(Color.red);
            button.ChangeNormalColor(Color.gray);
            Assert.Equal((Color.green, Color.red, HorizontalAlignmentOptions.Left, VerticalAlignmentOptions.Top), (icon.color, text.color, text.horizontalAlignment, text.verticalAlignment));
            // The background colour is also painted into its sprite texture, read here at pixel
            // (1,1).
            Assert.Equal(1f, Part(button, "ButtonBackground").GetComponent<SpriteRenderer>().sprite.texture.GetPixel(1, 1).r);
            AssertBottomColor(Color.gray, button);

            Guid image = AddAsset(AssetTypes.Image, Texture(2, 2));
            // After an image asset and then a text asset go to SetTextAsset, only the text's guid
            // is referenced; the unknown guid above had already cleared the image.
            button.SetTextAsset(AssetDatabase.Instance.Search(image));
            Guid textAsset = AddAsset(AssetTypes.Text, "Hello");
            button.SetTextAsset(AssetDatabase.Instance.Search(textAsset));
            Assert.Equal(new[] { textAsset.ToString() }, button.GetAssetReferences());
        }

        [Fact]
        public void ASavedButtonIsRebuiltWithItsImageTextSoundAndConnector()
        {
            BoolSignal clicked = NewSignal<BoolSignal>();
            Guid image = AddAsset(AssetTypes.Image, Texture(4, 4));
            Guid sound = AddAsset(AssetTypes.Audio, AudioClip.Create("Ding", 1000, 1, 1000, false));

            ButtonData button = Load<ButtonData>(new GameObject("Button"), "{\"Text\":\"Hi\",\"IconPlacement\":\"Top\",\"ImageAssetGuid\":\"" + image
                + "\",\"AudioAssetGuid\":\"" + sound + "\",\"ClickedSignalConnector\":" + Connector("Outgoing", clicked) + "}");
            // A single stroke from -0.1 to 0.06 also clicks a button loaded with all its saved
            // parts.
            Press(button, -0.1f, 0.06f);

            Assert.Equal("Hi", Part(button, "ButtonText").GetComponent<TextMeshPro>().text);
            Assert.Equal(4f, Part(button, "ButtonIcon").GetComponent<SpriteRenderer>().sprite.rect.width);
            Assert.Equal("Ding", button.GetComponent<AudioSource>().clip.name);
            Assert.True(clicked.Value);
        }
    }
}
