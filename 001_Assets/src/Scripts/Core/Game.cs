// The running game's version, as written into savegames and blueprints.
public static class Game
{
	public const int VERSION = GameController.gameVersion;
	public const string VERSION_NAME = GameController.versionName;
}
