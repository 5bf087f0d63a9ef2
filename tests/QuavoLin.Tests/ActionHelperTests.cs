using QuavoLin.Core.Abstracts;
using QuavoLin.Core.Enums;
using QuavoLin.Core.MacroActions;
using QuavoLin.CSInputs.Enums;
using QuavoLin.UI.Helpers;
using Xunit;

namespace QuavoLin.Tests
{
    public class ActionHelperTests
    {
        // A key or mouse button action; key 1 and key 2 are two different keys of the same kind.
        private static IMacroAction Key(bool mouse, int key, EKeyPressMethods method) => mouse
            ? new MouseKeyAction { MouseKey = key == 1 ? MouseKeys.MouseLeft : MouseKeys.MouseRight, KeyMethod = method }
            : new KeyboardKeyAction { KeyboardKey = key == 1 ? KeyboardKeys.A : KeyboardKeys.B, KeyMethod = method };

        private static bool HasError(IMacroAction action) =>
            !string.IsNullOrEmpty((action as MouseKeyAction)?.Error ?? (action as KeyboardKeyAction)?.Error);

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PairedDownAndUpAndPressesHaveNoError(bool mouse)
        {
            var down = Key(mouse, 1, EKeyPressMethods.Down);
            // Errors left from an earlier check are cleared once the pair is complete.
            if (down is MouseKeyAction m) m.Error = "stale"; else ((KeyboardKeyAction)down).Error = "stale";
            var press = Key(mouse, 2, EKeyPressMethods.Press);
            var up = Key(mouse, 1, EKeyPressMethods.Up);
            if (up is MouseKeyAction mu) mu.Error = "stale"; else ((KeyboardKeyAction)up).Error = "stale";

            ActionHelper.GetInvalidActions(new[] { down, new WaitAction { SleepAmount = 10 }, press, up });

            Assert.False(HasError(down));
            Assert.False(HasError(press));
            Assert.False(HasError(up));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReleaseWithoutPressAndKeyLeftHeldAreMarked(bool mouse)
        {
            var lonelyUp = Key(mouse, 1, EKeyPressMethods.Up);
            var down = Key(mouse, 1, EKeyPressMethods.Down);
            var up = Key(mouse, 1, EKeyPressMethods.Up);
            var heldDown = Key(mouse, 2, EKeyPressMethods.Down);
            // A release of the other kind does not end the held key.
            var otherKindUp = Key(!mouse, 2, EKeyPressMethods.Up);

            ActionHelper.GetInvalidActions(new[] { lonelyUp, down, up, heldDown, otherKindUp });

            Assert.True(HasError(lonelyUp));
            Assert.False(HasError(down));
            Assert.False(HasError(up));
            Assert.True(HasError(heldDown));
            Assert.True(HasError(otherKindUp));
        }
    }
}
