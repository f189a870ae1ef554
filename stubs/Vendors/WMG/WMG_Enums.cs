// Stand-in for Graph Maker (WMG), a UI graph widget: its enum of axis label types, as the first commit had it.
public static class WMG_Enums {
	public enum labelTypes {
		None,
		Labels_Only,
		Labels_Percents,
		Labels_Values,
		Labels_Values_Percents,
		Values_Only,
		Percents_Only,
		Values_Percents
	}
}
