/*
 * Tests Utilities helpers: reading AMC scripts into macro actions, reporting which script line
 * cannot be read, building the modifier list for a key, and writing colours as hex. Scripts are
 * written to uniquely named temporary .amc files and deleted after parsing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using QuavoLin.Core;
using QuavoLin.Core.Enums;
using QuavoLin.Core.MacroActions;
using QuavoLin.CSInputs.Enums;
using QuavoLin.CSInputs.ReadInput;
using Xunit;

namespace QuavoLin.Tests
{
    public class UtilitiesTests
    {
        private static string WriteScript(params string[] lines)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".amc");
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void AmcScriptMapsEveryCommand()
        {
            // The 14 actions come from KeyDown 65 2 (two actions), one each for KeyUp and the
            // eight mouse lines, then MoveR, MoveTo and Delay. The [General] section and Name line
            // produce none. Code 65 maps to KeyboardKeys.A.
            string path = WriteScript("[General]", "Name=Test", "KeyDown 65 2", "KeyUp 65 1",
                "LeftDown 1", "LeftUp 1", "RightDown 1", "RightUp 1", "MiddleDown 1", "MiddleUp 1",
                "WheelUp 1", "WheelDown 1", "MoveR -5 7", "MoveTo 100 200", "Delay 150 ms");
            var actions = Utilities.AMCToMacroAction(path);
            File.Delete(path);

            Assert.Equal(14, actions.Length);
            var keys = actions.Take(3).Cast<KeyboardKeyAction>().ToArray();
            Assert.All(keys, k => Assert.Equal(KeyboardKeys.A, k.KeyboardKey));
            Assert.Equal(new[] { EKeyPressMethods.Down, EKeyPressMethods.Down, EKeyPressMethods.Up }, keys.Select(k => k.KeyMethod).ToArray());
            // A repeat count makes separate action instances, not the same object added twice.
            Assert.NotSame(keys[0], keys[1]);

            var buttons = actions.Skip(3).Take(8).Cast<MouseKeyAction>().ToArray();
            Assert.Equal(new[] { MouseKeys.MouseLeft, MouseKeys.MouseLeft, MouseKeys.MouseRight, MouseKeys.MouseRight,
                MouseKeys.MouseMiddle, MouseKeys.MouseMiddle, MouseKeys.MouseWheelUp, MouseKeys.MouseWheelDown },
                buttons.Select(b => b.MouseKey).ToArray());
            Assert.Equal(new[] { EKeyPressMethods.Down, EKeyPressMethods.Up }, buttons.Take(2).Select(b => b.KeyMethod).ToArray());
            // Wheel commands map to Press, not Down or Up.
            Assert.Equal(EKeyPressMethods.Press, buttons[6].KeyMethod);

            var moveR = (MouseMoveAction)actions[11];
            var moveTo = (MouseMoveAction)actions[12];
            Assert.Equal((MousePositioning.Relative, new Point(-5, 7)), (moveR.MouseMoveMethod, moveR.MousePos));
            Assert.Equal((MousePositioning.Absolute, new Point(100, 200)), (moveTo.MouseMoveMethod, moveTo.MousePos));
            Assert.Equal(150, ((WaitAction)actions[13]).SleepAmount);
        }

        [Theory]
        [InlineData("Jump 5")]
        [InlineData("KeyDown A 1")]
        [InlineData("Delay 100")]
        [InlineData("MoveTo 1")]
        public void AmcScriptReportsTheUnreadableLine(string bad)
        {
            string path = WriteScript("[General]", "LeftDown 1", bad);
            var error = Assert.Throws<FormatException>(() => Utilities.AMCToMacroAction(path));
            File.Delete(path);
            Assert.Contains("Line 3", error.Message);
        }

        [Fact]
        public void ModifiersLeaveOutTheKeyItself()
        {
            // With all four held, the list comes out in the order Alt, Ctrl, Shift, Win. A key
            // that is a modifier itself is left out: LShiftKey drops Shift and RMenu drops Alt.
            var held = new ModifierKey { Alt = true, Ctrl = true, Shift = true, Win = true };
            Assert.Equal(new[] { EModifierKeys.Alt, EModifierKeys.Ctrl, EModifierKeys.Shift, EModifierKeys.Win },
                Utilities.GetEModifierKeys(ref held, KeyboardKeys.A));
            Assert.Equal(new[] { EModifierKeys.Alt, EModifierKeys.Ctrl, EModifierKeys.Win },
                Utilities.GetEModifierKeys(ref held, KeyboardKeys.LShiftKey));
            Assert.Equal(new[] { EModifierKeys.Ctrl, EModifierKeys.Shift, EModifierKeys.Win },
                Utilities.GetEModifierKeys(ref held, KeyboardKeys.RMenu));

            var none = new ModifierKey();
            // With nothing held, the list is empty.
            Assert.Empty(Utilities.GetEModifierKeys(ref none, KeyboardKeys.A));
        }

        [Fact]
        public void ColorToHexWritesTwoDigitsAChannel()
        {
            // Alpha 128 is dropped, and each channel is written as two uppercase hex digits, so 10
            // becomes 0A and 0 becomes 00.
            Assert.Equal("#0A00FF", Utilities.ColorToHex(Color.FromArgb(128, 10, 0, 255)));
        }
    }
}
