/// <summary>
/// Actions the menus can request, from starting a game to quitting.
/// </summary>
public enum MenuAction
{
    NewGame,
    Continue,
    About,
    Settings,
    Quit,
    Resume,
    ExitToMenu
}
