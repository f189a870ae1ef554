// Where SupportSteel offsets a support from the track: along the track normal or straight down.
public static class SupportOffsetOrientation {
	public const SupportSteel.SupportPartOrientation NORMAL = SupportSteel.SupportPartOrientation.NORMAL;
}
