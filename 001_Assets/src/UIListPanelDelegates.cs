/*
 * Static callbacks for list panels. The word extractors return the strings a text filter searches,
 * and the comparers order entries. Each comparer casts both arguments and orders an object of the
 * wrong type after one of the right type. It then compares by name.
 */
using System.Collections.Generic;

public abstract class UIListPanelDelegates {
	protected UIListPanelDelegates() {
		// Cannot instantiate, use static methods.
	}

	#region FilterWords Methods

	public static IEnumerable<string> FilterWordsSerializedMonoBehaviour(object obj) {
		yield return (obj as SerializedMonoBehaviour).getName();
	}

	/// <summary>
	/// Yields both the default and the customised name, so a filter matches either one.
	/// </summary>
	public static IEnumerable<string> FilterWordsCustomizableNameObject(object obj) {
		yield return (obj as ICustomizableName).getName();
		yield return (obj as ICustomizableName).getCustomizedName();
	}

	public static IEnumerable<string> FilterWordsBlueprintFile(object obj) {
		yield return (obj as BlueprintFile).getName();
	}

	#endregion

	#region Sorting Methods

	public static int SortPeople(object x, object y) {
		Person personX = x as Person;
		if (personX == null) {
			return 1;
		}
		
		Person personY = y as Person;
		if (personY == null) {
			return -1;
		}

		// Favorites first, applies to visitors and their groups.
		if (personX.isFavorite && !personY.isFavorite) {
			return -1;
		} else if (!personX.isFavorite && personY.isFavorite) {
			return 1;
		}

		// String.CompareTo uses the current culture's ordering rather than ordinal ordering.
		return personX.getJobAndName().CompareTo(personY.getJobAndName());
	}

	public static int SortAttractions(object x, object y) {
		Attraction attractionX = x as Attraction;
		if (attractionX == null) {
			return 1;
		}

		Attraction attractionY = y as Attraction;
		if (attractionY == null) {
			return -1;
		}

		return attractionX.getCustomizedName().CompareTo(attractionY.getCustomizedName());
	}

	public static int SortShops(object x, object y) {
		Shop shopX = x as Shop;
		if (shopX == null) {
			return 1;
		}

		Shop shopY = y as Shop;
		if (shopY == null) {
			return -1;
		}

		return shopX.getCustomizedName().CompareTo(shopY.getCustomizedName());
	}

	public static int SortBuildableObjects(object x, object y) {
		BuildableObject buildableObjectX = x as BuildableObject;
		if (buildableObjectX == null) {
			return 1;
		}
		
		BuildableObject buildableObjectY = y as BuildableObject;
		if (buildableObjectY == null) {
			return -1;
		}

		// Don't mix line PIPE and FENCE
		if (buildableObjectX.themeTag != null || buildableObjectY.themeTag != null) {
			int compareLineTags = buildableObjectX.themeTag == null ? -1 : buildableObjectX.themeTag.CompareTo(buildableObjectY.themeTag);
			if (compareLineTags != 0) {
				return compareLineTags;
			}
		}

		// Normal compare.
		return buildableObjectX.getName().CompareTo(buildableObjectY.getName());
	}

	#endregion
}
