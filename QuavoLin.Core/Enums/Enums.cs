namespace QuavoLin.Core.Enums
{
    public enum EActionTypes
    {
        MoveMouse,
        MouseButton,
        KeyboardKey,
        Wait,
        Text,
        ActionGroup,
        WaitForColor,
        FindImage
    }

    public enum ETriggerTypes
    {
        Keyboard,
        Mouse,
        Pixel
    }

    /// <summary>
    /// MacroEditorViewModel swaps 0 and 2, so the editor lists Press, Hold, Toggle, Release.
    /// </summary>
    public enum EKeyTriggerMethod
    {
        Toggle = 0,
        Hold = 1,
        Press = 2,
        Release = 3
    }

    public enum EKeyPressMethods
    {
        Press = 0,
        Down = 1,
        Up = 2
    }

    public enum EColorTriggerMethods
    {
        ColorMatches = 0,
        ColorNotMatches = 1
    }

    public enum EModifierKeys
    {
        Alt,
        Ctrl,
        Shift,
        Win
    }

    public enum ETriggerRunState
    {
        NotRunning,
        Running,
        RunOnce
    }
}
