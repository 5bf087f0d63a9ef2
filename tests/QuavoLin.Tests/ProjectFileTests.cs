/*
 * Checks that macro actions come back unchanged through the project save-and-load path. Each
 * action is wrapped in TGProjecAction, serialized with the shared JavaScriptSerializer, and
 * cleaned of nulls by IOHelper.RemoveNulls while in dictionary form. It is then read back and
 * converted with IOHelper.IOToAction. AssertSameAction compares every settable property and
 * recurses into nested action arrays.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using QuavoLin.Core;
using QuavoLin.Core.Abstracts;
using QuavoLin.Core.Core.Helpers;
using QuavoLin.Core.Enums;
using QuavoLin.Core.MacroActions;
using QuavoLin.CSInputs.Enums;
using QuavoLin.UI.Helpers;
using QuavoLin.UI.Models.IOModels;
using Xunit;

namespace QuavoLin.Tests
{
    public class ProjectFileTests
    {
        // IOHelper.SaveProject's JSON step, then LoadProject's conversion.
        private static IMacroAction SaveAndLoad(IMacroAction action)
        {
            var serializer = AppSettings.JavaScriptSerializer;
            string json = serializer.Serialize(new TGProjecAction(action));
            // The detour through Dictionary lets RemoveNulls drop null entries before the JSON is
            // read back as a TGProjecAction.
            json = serializer.Serialize(IOHelper.RemoveNulls(serializer.Deserialize<Dictionary<string, object>>(json)));
            return IOHelper.IOToAction(serializer.Deserialize<TGProjecAction>(json));
        }

        // Compares every property the editor can set, groups action by action.
        private static void AssertSameAction(IMacroAction expected, IMacroAction actual)
        {
            Assert.IsType(expected.GetType(), actual);
            // GetSetMethod() returns only a public setter, so read-only members such as ActionName
            // are skipped.
            foreach (var property in expected.GetType().GetProperties().Where(t => t.GetSetMethod() != null))
            {
                object expectedValue = property.GetValue(expected), value = property.GetValue(actual);
                // Loaded nested actions are new objects, so arrays are walked and each element is
                // compared field by field instead of as a value.
                if (expectedValue is IMacroAction[] actions)
                {
                    var loaded = (IMacroAction[])value;
                    Assert.Equal(actions.Length, loaded.Length);
                    for (int i = 0; i < actions.Length; i++) AssertSameAction(actions[i], loaded[i]);
                }
                else Assert.Equal(expectedValue, value);
            }
        }

        [Fact]
        public void EveryActionKindComesBackFieldByField()
        {
            var image = new Bitmap(3, 2);
            // One coloured pixel makes the bitmap's Base64 text depend on pixel data, which must
            // survive the round trip as an identical string.
            image.SetPixel(1, 1, Color.FromArgb(10, 200, 30));
            var actions = new IMacroAction[]
            {
                new MouseMoveAction { MouseMoveMethod = MousePositioning.Relative, MousePos = new Point(-4, 9) },
                new MouseKeyAction { MouseKey = MouseKeys.MouseWheelUp, KeyMethod = EKeyPressMethods.Press, ScrollAmount = 120, MousePos = new Point(3, 4) },
                new TextAction { Text = "hi" },
                new WaitAction { SleepAmount = 20, SleepAmount2 = 80, UseRange = true },
                new ActionGroupAction
                {
                    GroupName = "Combo",
                    LoopCount = 3,
                    Actions = new IMacroAction[] { new KeyboardKeyAction { KeyboardKey = KeyboardKeys.F5, KeyMethod = EKeyPressMethods.Down, ModifierKeys = new[] { EModifierKeys.Ctrl } } }
                },
                new WaitForColorAction
                {
                    Color = Color.FromArgb(250, 0, 7),
                    Pos = new Point(640, 360),
                    UseCursorPosition = true,
                    ColorTolerance = 12,
                    ColorMatchMethod = EColorTriggerMethods.ColorNotMatches
                },
                new FindImageAction
                {
                    ImageBase64 = ImageHelper.BitmapToBase64(image),
                    SearchAreaPosition = new Point(100, 50),
                    SearchAreaSize = new Point(300, 200),
                    MatchThreshold = 0.7,
                    MatchTolerance = 40,
                    ImageFoundOption = 1,
                    ImageNotFoundOption = 1
                }
            };

            foreach (var action in actions)
                AssertSameAction(action, SaveAndLoad(action));
        }

        [Fact]
        public void NullActionsAreSkippedOnSave()
        {
            var group = new ActionGroupAction { Actions = new IMacroAction[] { null, new TextAction { Text = "a" }, null } };
            // Two nulls among three entries leave one action after loading. A group holding only a
            // null comes back with an empty, non-null Actions array, since Assert.Empty needs a
            // collection.
            Assert.Single(((ActionGroupAction)SaveAndLoad(group)).Actions);
            Assert.Empty(((ActionGroupAction)SaveAndLoad(new ActionGroupAction { Actions = new IMacroAction[] { null } })).Actions);
        }
    }
}
